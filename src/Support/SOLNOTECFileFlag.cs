namespace SOLNOTEC.Support
{
    using System;
    using System.IO;
    /// <summary>
    /// A flag that is set while the file name exists in directory. Checked at Start and then every
    /// second; onChanged receives each change.
    /// </summary>
    public class SOLNOTECFileFlag : IDisposable
    {
        public Action<string, Exception> onException;
        public Action<bool> onChanged;
        private readonly string path;
        private SOLNOTECPolling polling;
        private volatile bool set;
        public SOLNOTECFileFlag(string directory, string name)
        {
            this.path = Path.Combine(directory, name);
        }
        public bool isSet => this.set;
        public void Start()
        {
            this.check();
            this.polling = new SOLNOTECPolling { onException = this.onException, onTimedout = this.check };
            this.polling.Start(1);
        }
        public void Dispose() { this.polling?.Dispose(); }
        private void check()
        {
            bool now = File.Exists(this.path);
            if (now == this.set) { return; }
            this.set = now;
            this.onChanged?.Invoke(now);
        }
    }
}
