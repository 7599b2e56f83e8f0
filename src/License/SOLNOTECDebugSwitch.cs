/*
 * Switches a module's debug output on or off from several sources: the start flag, two file flags
 * in the debug directory, one named after the assembly and one with the shared base name, and an
 * optional alsoOn callback checked by a polling loop. Start must be called after construction to
 * create the flags and the poller. Each change in a source calls flagChange, which ORs all the
 * sources under a lock, prints ON or OFF, starts the logger when turning on and raises onChanged.
 * Turning off only raises onChanged; the logger is stopped only by Dispose.
 */
using Crestron.SimplSharp;
using SOLNOTEC.Support;
using System;
using System.Reflection;

namespace SOLNOTEC.License
{
    /// <summary>
    /// Provides a PRINT switch based upon a file flag.
    /// </summary>
    public class SOLNOTECDebugSwitch : IDisposable
    {
        public Action<bool> onChanged;
        public Action<string, Exception> onException;
        public Action<string> onConsole;
        /// <summary>
        /// Must be set before Start; if it is null at that point no polling loop is created.
        /// </summary>
        public Func<bool> alsoOn;

        //==========================================================================
        #region Constructors

        public SOLNOTECDebugSwitch(Assembly assembly, string module, bool atStart)
        {
            this.assembly = assembly;
            this.module = module;
            this.startOn = atStart;
            isOn = atStart;
            // Starting on starts the logger at once, before Start runs.
            if (isOn) { turnOn(); }
        }

        #endregion Constructors

        //==========================================================================
        #region Locals

        private SOLNOTECLogger _logger = new SOLNOTECLogger();

        private bool _isOn = false;

        private Assembly assembly;

        private string module;

        private bool startOn;

        private string _driverVersion = "Unknown";

        private SOLNOTECFileFlag _file1;

        private SOLNOTECFileFlag _file2;

        private SOLNOTECPolling _polling;

        private bool _alsoOnState = false;

        private bool _isDisposed = false;

        private object lockObject = new object();

        #endregion Locals

        //==========================================================================
        #region Accessors

        public SOLNOTECLogger Logger { get { return _logger; } private set { _logger = value; } }

        /// <summary>
        /// Make a true/false indicator.
        /// </summary>
        public bool isOn { get { return _isOn; } private set { _isOn = value; } }

        public string driverVersion { get { return _driverVersion; } private set { _driverVersion = value; } }

        #endregion Accessors

        //==========================================================================
        #region Behavior

        public void Dispose()
        {
            onConsole?.Invoke($"Destructor");
            _isDisposed = true;
            _polling?.Dispose();
            _file1?.Dispose();
            _file2?.Dispose();
            Logger?.Stop();
        }

        public void Start()
        {
            string driver = assembly.GetName().Name;

            driverVersion = SOLNOTECLicenseFiles.driverVersion(assembly);
            // An empty version string is shown as "Unknown" in the console lines.
            if (driverVersion == String.Empty) { driverVersion = "Unknown"; }

            onConsole?.Invoke($"Driver: {driver}");

            if (startOn)
            {
                CrestronConsole.PrintLine($"{module} {driverVersion}: ON AT START");
            }

            _file1 = new SOLNOTECFileFlag(SOLNOTECDebugFiles.debugDir, driver);
            _file2 = new SOLNOTECFileFlag(SOLNOTECDebugFiles.debugDir, SOLNOTECDebugFiles.debugBaseFilename);

            foreach (var f in new[] { _file1, _file2 })
            {
                f.onException = this.flagException;
                f.onChanged = this.flagChange;
                f.Start();
            }

            if (alsoOn != null)
            {
                _polling = new SOLNOTECPolling();
                _polling.lowPriority = false;
                _polling.onException = this.pollingException;
                _polling.onTimedout = this.PollingTimeout;
                _polling.Start(30);
                // Checks alsoOn once right away rather than waiting for the first loop timeout.
                PollingTimeout();
            }
        }

        private void PollingTimeout()
        {
            if (_isDisposed) { return; }
            bool q = false;
            try
            {
                // A callback that throws counts as false.
                q = alsoOn?.Invoke() ?? false;
            }
            catch (Exception e)
            {
                onException?.Invoke($"Polling", e);
            }
            // Only a change in the callback's answer leads to a recompute.
            if (q == _alsoOnState) { return; }
            _alsoOnState = q;
            flagChange();
        }

        public void Log(string message)
        {
            Logger.Log(message);
        }

        #endregion Behavior

        //==========================================================================
        #region Support

        private void flagChange()
        {
            onConsole?.Invoke($"flagChange");
            if (_isDisposed) { return; }
            bool state;
            lock (lockObject)
            {
                // When startOn is set the result is always true, so the switch never turns off.
                state = (startOn || _alsoOnState || (_file1?.isSet ?? false) || (_file2?.isSet ?? false));
                // No change means no console line and no onChanged.
                if (state == isOn) { return; }
                CrestronConsole.PrintLine($"{module} {driverVersion}: {(state ? "ON" : "OFF")}");
                isOn = state;
                if (state) { turnOn(); }
            }
            onChanged?.Invoke(state);
        }

        private void turnOn()
        {
            Logger.Start();
            // A display handler already assigned to the logger is kept.
            if (Logger.displayMessage == null)
            {
                Logger.displayMessage = displayMessage;
            }
        }
        private void flagException(string name, Exception e)
        {
            onException?.Invoke(name, e);
        }

        private void flagChange(bool q)
        {
            // The file flag's own value is ignored; the state is worked out again from every
            // source.
            flagChange();
        }

        private void pollingException(string m, Exception e)
        {
            onException?.Invoke(m, e);
        }

        private void displayMessage(string m)
        {
            CrestronConsole.PrintLine($"{module} {m}");
        }

        #endregion Support
    }
}
