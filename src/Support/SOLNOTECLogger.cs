/*
 * Forwards each message to displayMessage only between Start and Stop; a new logger starts
 * stopped, so it drops messages until Start, and also drops them while no handler is set.
 */
namespace SOLNOTEC.Support
{
    using System;
    /// <summary>
    /// Hands each logged message to displayMessage while started.
    /// </summary>
    public class SOLNOTECLogger
    {
        public Action<string> displayMessage;
        private volatile bool started;
        public SOLNOTECLogger() { }
        public void Start() { this.started = true; }
        public void Stop() { this.started = false; }
        public void Log(string message)
        {
            if (this.started) { this.displayMessage?.Invoke(message); }
        }
    }
}
