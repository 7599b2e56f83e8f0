/*
 * Appliance statuses with lowercase names and no SOLNOTECApi tag, where unknown is 0.
 */
namespace SOLNOTEC.BaseClass
{
    public enum SOLNOTECApplianceStatus
    {
        unknown,
        off,
        idle,
        running,
        paused,
        delayed,
        finished,
        offline,
    }
}
