namespace SOLNOTEC.BaseClass
{
    /// <summary>
    /// A button whose presses the host receives as events.
    /// </summary>
    public class SOLNOTECButtonDevice : SOLNOTECBaseDevice
    {
        public SOLNOTECButtonDevice() { }
    }
}
