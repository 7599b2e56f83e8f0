namespace SOLNOTEC.BaseClass.EntityModel
{
    /// <summary>
    /// Same member order as SOLNOTECPowerState, so the numeric values line up.
    /// </summary>
    [SOLNOTECApi("devicePower:State")]
    public enum SOLNOTECDevicePowerState
    {
        Off,
        PoweringOn,
        On,
        PoweringOff,
    }
}
