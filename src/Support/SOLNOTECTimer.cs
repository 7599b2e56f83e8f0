/*
 * Wraps System.Timers.Timer. Both constructors call Start, which converts the interval to
 * milliseconds and enables the timer. TimerElapsed runs on a thread-pool thread for each tick and
 * restores the thread's previous ambient value afterwards. Dispose stops the timer only once and
 * makes later ticks return early.
 */
namespace SOLNOTEC.Support
{
    using System;
    using System.Timers;
    /// <summary>
    /// One-shot or repeating timer. A tick runs callback if one was given, otherwise onTimedout,
    /// with SOLNOTECPolling.ambient set to the value captured at construction.
    /// </summary>
    public class SOLNOTECTimer : IDisposable
    {
        public Action onTimedout;
        public Action<string> onConsole;
        public Action<string, Exception> onException;
        private System.Timers.Timer timer;
        private SOLNOTECTimer.onElapsed callback;
        private volatile bool disposed;
        /// <summary>
        /// Field initialisers run before the constructor body, so this value is captured before
        /// Start enables the timer.
        /// </summary>
        private readonly object ambient = SOLNOTECPolling.ambient;
        public SOLNOTECTimer(SOLNOTECTimer.onElapsed callback, double seconds, bool autoReset = false, bool ms = false)
        {
            this.callback = callback;
            this.Start(seconds, autoReset, ms);
        }
        public SOLNOTECTimer(double seconds, bool autoReset = false, bool ms = false)
        {
            this.Start(seconds, autoReset, ms);
        }
        public void Dispose()
        {
            if (this.disposed) { return; }
            this.disposed = true;
            this.onConsole?.Invoke("SOLNOTECTimer Dispose()");
            System.Timers.Timer t = this.timer;
            this.timer = null;
            if (t == null) { return; }
            t.Enabled = false;
            t.Dispose();
        }
        private void Start(double seconds, bool autoReset, bool ms)
        {
            double intervalMs = ms ? seconds : seconds * 1000.0;
            // The negated test also rejects NaN; a zero, negative or NaN interval leaves timer
            // null, so nothing fires and Dispose has nothing to stop.
            if (!(intervalMs > 0)) { return; }
            // Timer rejects intervals above int.MaxValue milliseconds, about 24.8 days, so longer
            // requests are capped there.
            if (intervalMs > int.MaxValue) { intervalMs = int.MaxValue; }
            this.timer = new System.Timers.Timer(intervalMs) { AutoReset = autoReset };
            this.timer.Elapsed += new ElapsedEventHandler(this.TimerElapsed);
            this.timer.Enabled = true;
        }
        private void TimerElapsed(object sender, ElapsedEventArgs e)
        {
            // A tick already queued when Dispose runs can still arrive, and this flag turns it
            // into a no-op.
            if (this.disposed) { return; }
            object prior = SOLNOTECPolling.ambient;
            SOLNOTECPolling.ambient = this.ambient;
            try
            {
                if (this.callback != null) { this.callback(); }
                else { this.onTimedout?.Invoke(); }
            }
            catch (Exception ex)
            {
                this.onException?.Invoke("SOLNOTECTimer Elapsed", ex);
            }
            finally
            {
                // Restoring prior keeps a pooled thread from carrying this timer's ambient value
                // into unrelated work.
                SOLNOTECPolling.ambient = prior;
            }
        }
        public delegate void onElapsed();
    }
}
