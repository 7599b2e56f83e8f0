namespace SOLNOTEC.BaseClass.EntityModel
{
    using System;
    /// <summary>
    /// The state and commands of one power bank. The host's on, off, toggle and cycle reach the
    /// driver through onOn, onOff, onToggle and onCyclePower.
    /// </summary>
    [SOLNOTECApi("powerBank")]
    public class SOLNOTECPowerBank
    {
        public bool isOn { get; set; }
        public int numberOfLoads { get; set; }
        public SOLNOTECPowerBankControlMode controlMode { get; set; }
        public bool hasSetControlMode { get; set; }
        /// <summary>
        /// Seconds between off and on in a power cycle.
        /// </summary>
        public int cyclePowerDelay { get; set; }
        public SOLNOTECRange cyclePowerDelayRange { get; set; }
        public Action onOn { get; set; }
        public Action onOff { get; set; }
        public Action onToggle { get; set; }
        public Action onCyclePower { get; set; }
    }
}
