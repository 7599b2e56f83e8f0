namespace SOLNOTEC.BaseClass
{
    /// <summary>
    /// A shower: its mode and water temperature (Celsius). The driver supplies on and off.
    /// </summary>
    public abstract class SOLNOTECShowerDevice : SOLNOTECBaseDevice
    {
        public SOLNOTECShowerMode mode { get; set; }
        public double temperature { get; set; }
        public abstract void setOn();
        public abstract void setOff();
    }
}
