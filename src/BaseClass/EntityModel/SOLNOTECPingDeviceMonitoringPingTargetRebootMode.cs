/*
 * Ping reboot modes AnyOffline = 0 and AllOffline = 1.
 */
namespace SOLNOTEC.BaseClass.EntityModel
{
    [SOLNOTECApi("pingDeviceMonitoring:PingTargetRebootMode")]
    public enum SOLNOTECPingDeviceMonitoringPingTargetRebootMode
    {
        AnyOffline,
        AllOffline,
    }
}
