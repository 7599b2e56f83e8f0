namespace SOLNOTEC.BaseClass
{
    using System;
    /// <summary>
    /// The base of a device driver: the callbacks through which it reports to its platform and the
    /// state it shares with it.
    /// </summary>
    public class SOLNOTECBaseActions : IDisposable
    {
        public Action<string> onConsole;
        public Action<string, Exception> onException;
        public Action<string> onError;
        public Action onInvalidIP;
        public Action onInvalidLogin;
        /// <summary>
        /// Raised before and after the first contact of a link.
        /// </summary>
        public Action onBegin;
        public Action onEnd;
        /// <summary>
        /// A device that the driver found, and one whose state changed.
        /// </summary>
        public Action<SOLNOTECBaseDevice> onAdd;
        public Action<SOLNOTECBaseDevice> onUpdate;
        public SOLNOTECBaseActions() { }
        public int pollingSeconds { get; set; } = 30;
        public string Address { get; protected set; } = string.Empty;
        public bool isLinked { get; protected set; }
        public bool isOnline { get; protected set; }
        public string Model { get; protected set; } = string.Empty;
        public string FirmwareVersion { get; protected set; } = string.Empty;
        public virtual void Dispose() { }
    }
}
