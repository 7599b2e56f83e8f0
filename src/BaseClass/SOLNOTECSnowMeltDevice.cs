namespace SOLNOTEC.BaseClass
{
    /// <summary>
    /// A snow melt system and its mode. The driver supplies on and off.
    /// </summary>
    public abstract class SOLNOTECSnowMeltDevice : SOLNOTECBaseDevice
    {
        public SOLNOTECSnowMeltMode mode { get; set; }
        public abstract void setOn();
        public abstract void setOff();
    }
}
