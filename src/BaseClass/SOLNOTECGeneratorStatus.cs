/*
 * Generator statuses in which unknown is 0 and offline is 6.
 */
namespace SOLNOTEC.BaseClass
{
    public enum SOLNOTECGeneratorStatus
    {
        unknown,
        ready,
        running,
        exercising,
        warning,
        stopped,
        offline,
    }
}
