namespace SOLNOTEC.BaseClass.EntityModel
{
    using global::SOLNOTEC.Support;
    /// <summary>
    /// AnyOffline is 0, so an unassigned mode reads as AnyOffline.
    /// </summary>
    [SOLNOTECApi("pingDeviceMonitoring:PingTargetRebootMode")]
    public enum SOLNOTECPingDeviceMonitoringPingTargetRebootMode
    {
        AnyOffline,
        AllOffline,
    }
}
