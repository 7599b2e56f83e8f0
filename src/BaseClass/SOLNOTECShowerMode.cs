/*
 * Shower modes numbered from unknown = 0 to paused = 5.
 */
namespace SOLNOTEC.BaseClass
{
    public enum SOLNOTECShowerMode
    {
        unknown,
        off,
        adjusting,
        almostReady,
        ready,
        paused,
    }
}
