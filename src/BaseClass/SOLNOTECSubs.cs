namespace SOLNOTEC.BaseClass
{
    /// <summary>
    /// unknown and off are 0; SOLNOTECPowerState matches SOLNOTECDevicePowerState's order.
    /// </summary>
    public enum SOLNOTECMoveState
    {
        unknown,
        closed,
        opening,
        opened,
        closing,
        stopped,
    }
    public enum SOLNOTECPowerState
    {
        off,
        poweringOn,
        on,
        poweringOff,
    }
}
