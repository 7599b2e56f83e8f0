/*
 * Reboot statuses numbered Unknown = 0, Idle = 1 and Rebooting = 2.
 */
namespace SOLNOTEC.BaseClass.EntityModel
{
    [SOLNOTECApi("rebootController:RebootStatus")]
    public enum SOLNOTECRebootControllerRebootStatus
    {
        Unknown,
        Idle,
        Rebooting,
    }
}
