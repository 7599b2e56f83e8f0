namespace SOLNOTEC.BaseClass
{
    using System;
    /// <summary>
    /// A device of the model: identity, availability and optional polling. The host reads it
    /// through the extension that it is paired with.
    /// </summary>
    public class SOLNOTECBaseDevice
    {
        public Action<string> onConsole;
        public SOLNOTECBaseDevice() { }
        public string ID { get; set; }
        public string Name { get; set; }
        public string URL { get; set; }
        public string Manufacturer { get; set; }
        public string Model { get; set; }
        public bool isAvailable { get; set; } = true;
        /// <summary>
        /// True for a device that must be asked for its state; pollingUpdate asks.
        /// </summary>
        public virtual bool hasPolling => false;
        public virtual void pollingUpdate() { }
    }
}
