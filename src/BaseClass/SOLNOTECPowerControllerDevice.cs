namespace SOLNOTEC.BaseClass
{
    using System.Collections.Generic;
    /// <summary>
    /// A power controller: a container of power banks, as the host's native power model has it.
    /// </summary>
    public class SOLNOTECPowerControllerDevice : SOLNOTECBaseDevice
    {
        public SOLNOTECPowerControllerDevice() { }
        public PowerControllerCapabilities Capabilities { get; } = new PowerControllerCapabilities();
        public class PowerControllerCapabilities
        {
            public PowerBankContainer powerBankContainer { get; } = new PowerBankContainer();
        }
        public class PowerBankContainer
        {
            public bool hasPowerOnSequence { get; set; }
            public bool hasSetPowerOnSequence { get; set; }
            public List<SOLNOTECPowerBankDevice> banks { get; } = new List<SOLNOTECPowerBankDevice>();
        }
    }
}
