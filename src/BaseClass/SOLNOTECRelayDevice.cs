namespace SOLNOTEC.BaseClass
{
    /// <summary>
    /// A numbered relay: open switches it on, close switches it off.
    /// </summary>
    public abstract class SOLNOTECRelayDevice : SOLNOTECTriStateDevice
    {
        public int Number { get; set; }
        public bool isOn { get; set; }
    }
}
