namespace SOLNOTEC.Support
{
    using System;
    using System.IO;
    /// <summary>
    /// Calls onTimedout every Start(seconds). Failed() backs off, doubling the wait up to
    /// backoffMaximum seconds; Succeeded() returns to the interval; PollNow() polls at once. Calls
    /// never overlap.
    /// </summary>
    public class SOLNOTECPolling : IDisposable
    {
        /// <summary>
        /// The data folder, ending in a separator: the SOLNOTEC_FILE_DIRECTORY setting, else the
        /// program's own folder.
        /// </summary>
        public static string FILE_DIRECTORY = withSeparator(Environment.GetEnvironmentVariable("SOLNOTEC_FILE_DIRECTORY") ?? AppContext.BaseDirectory);
        /// <summary>
        /// A value of the current thread that timers and queues carry to their callbacks.
        /// </summary>
        [ThreadStatic]
        public static object ambient;
        public Action<string> onConsole;
        public Action<string, Exception> onException;
        public Action onTimedout;
        /// <summary>Longest wait after failures, in seconds; zero or less sets no cap.</summary>
        public int backoffMaximum;
        public bool lowPriority;
        private readonly object lockTimer = new object();
        private readonly object lockPoll = new object();
        private SOLNOTECTimer timer;
        private int interval;
        private int delay;
        private bool disposed;
        private static string withSeparator(string directory)
        {
            return directory.EndsWith(Path.DirectorySeparatorChar.ToString()) ? directory : directory + Path.DirectorySeparatorChar;
        }
        public void Start(int seconds)
        {
            this.onConsole?.Invoke($"SOLNOTECPolling Start({seconds})");
            this.interval = Math.Max(1, seconds);
            this.delay = this.interval;
            this.arm(this.delay);
        }
        public void Failed()
        {
            int cap = this.backoffMaximum > 0 ? this.backoffMaximum : int.MaxValue;
            this.delay = (int)Math.Min((long)this.delay * 2, cap);
            this.onConsole?.Invoke($"SOLNOTECPolling Failed() next in {this.delay}");
            this.arm(this.delay);
        }
        public void Succeeded()
        {
            if (this.delay == this.interval) { return; }
            this.delay = this.interval;
            this.arm(this.delay);
        }
        public void PollNow()
        {
            this.onConsole?.Invoke("SOLNOTECPolling PollNow()");
            this.arm(0);
        }
        public void Dispose()
        {
            lock (this.lockTimer)
            {
                this.disposed = true;
                this.timer?.Dispose();
                this.timer = null;
            }
        }
        /// <summary>
        /// Replaces the pending wait. Zero seconds polls at once (one millisecond).
        /// </summary>
        private void arm(int seconds)
        {
            lock (this.lockTimer)
            {
                if (this.disposed) { return; }
                this.timer?.Dispose();
                this.timer = seconds > 0 ? new SOLNOTECTimer(this.tick, seconds) : new SOLNOTECTimer(this.tick, 1, false, true);
                this.timer.onException = this.onException;
            }
        }
        private void tick()
        {
            // The next poll is armed first, so a Failed() or Succeeded() inside onTimedout
            // replaces it with the new wait.
            this.arm(this.delay);
            lock (this.lockPoll)
            {
                if (this.disposed) { return; }
                try { this.onTimedout?.Invoke(); }
                catch (Exception ex) { this.onException?.Invoke("SOLNOTECPolling onTimedout", ex); }
            }
        }
    }
}
