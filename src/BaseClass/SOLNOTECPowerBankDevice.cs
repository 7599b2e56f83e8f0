namespace SOLNOTEC.BaseClass
{
    using SOLNOTEC.BaseClass.EntityModel;
    /// <summary>
    /// One power bank of a power controller, with its numbered label.
    /// </summary>
    public class SOLNOTECPowerBankDevice : SOLNOTECBaseDevice
    {
        public SOLNOTECPowerBankDevice() { }
        public PowerBankCapabilities Capabilities { get; } = new PowerBankCapabilities();
        public class PowerBankCapabilities
        {
            public SOLNOTECPowerBank powerBank { get; } = new SOLNOTECPowerBank();
            public ComponentLabel deviceComponentLabel { get; } = new ComponentLabel();
        }
        public class ComponentLabel
        {
            public int number { get; set; }
            public string text { get; set; }
        }
    }
}
