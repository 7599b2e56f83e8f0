using System;
using SOLNOTEC.BaseClass;
using SOLNOTEC.Support;

namespace SOLNOTEC.SDK.Definitions
{
    /// <summary>
    /// Times at which a relay is switched on or off, run on SOLNOTECScheduler while enabled.
    /// </summary>
    public class SOLNOTECSchedule : IDisposable
    {
        private readonly SOLNOTECRelayDevice relay;
        private readonly SOLNOTECScheduler scheduler = new SOLNOTECScheduler();
        private bool enabled;

        public SOLNOTECSchedule(SOLNOTECRelayDevice relay)
        {
            this.relay = relay;
            this.scheduler.onEventFired = this.fired;
        }

        public void addEvent(DateTime when, bool on)
        {
            this.scheduler.scheduleEvent(on ? "on" : "off", when);
        }

        public void Link(Action<string> console, Action<string, Exception> exception)
        {
            this.scheduler.onConsole = console;
            this.scheduler.onException = exception;
        }

        /// <summary>
        /// Enabling arms the events still ahead; while disabled, events switch nothing.
        /// </summary>
        public void vEnableSchedule(bool enable)
        {
            this.enabled = enable;
            if (enable) { this.scheduler.scheduleStart(); }
        }

        /// <summary>
        /// Re-arms an enabled schedule from the current clock.
        /// </summary>
        public void update()
        {
            if (this.enabled) { this.scheduler.scheduleStart(); }
        }

        public void Dispose() { this.scheduler.Dispose(); }

        private void fired(SOLNOTECScheduleEvent e)
        {
            if (!this.enabled) { return; }
            if (e.name == "on") { this.relay.setOpen(); }
            else { this.relay.setClose(); }
        }
    }
}
