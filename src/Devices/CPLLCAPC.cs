/*
 * Drives an APC power strip over SSH, opening a new session for each exchange, answering the login
 * prompt, running one or more commands and sending quit. Link stores the host and credentials,
 * runs a first poll that also fetches identity, and starts a polling loop whose timeouts call
 * pollingUpdate. Each poll parses the outlet status lines into APCOutlet objects kept in a
 * dictionary; once a poll succeeds the outlets are announced through onAdd, and later changes go
 * out through onUpdate. setOutlet sends olon or oloff, pins the commanded state for a short time
 * so polls do not flip it back, and schedules an early poll. An instance counter raised by Link
 * and Dispose lets any work started before a relink or dispose drop its results.
 */
using SOLNOTEC.BaseClass;
using SOLNOTEC.BaseClass.EntityModel;
using SOLNOTEC.Support;
using Crestron.SimplSharp;
using Crestron.SimplSharp.Ssh;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace SOLNOTEC.Devices
{
    public class CPLLCAPC : SOLNOTECBaseActions
    {
        //======================================================================
        #region Constructors

        public CPLLCAPC()
        { }

        #endregion Constructors

        //======================================================================
        #region String Support

        public override string ToString()
        {
            // Name is only set from a non-empty Name field in the identity output, so the address
            // is used until a poll has read it.
            if (!string.IsNullOrEmpty(Name)) { return Name; }
            return $"The outlet driver {Address}";
        }

        #endregion String Support

        //======================================================================
        #region DecendantProperties

        /// <summary>
        /// Called after each successful poll.
        /// </summary>
        public Action<CPLLCAPC> onStatus;

        private int _sshPort = 22;

        /// <summary>
        /// Define ssh port.  Defaults to 22.
        /// </summary>
        public int SshPort
        {
            get { return _sshPort; }
            set { _sshPort = value; }
        }

        private int _timeoutSeconds = 15;

        /// <summary>
        /// Time, in seconds, to allow for connect and command timeouts.  Defaults to 15.
        /// </summary>
        public int timeoutSeconds
        {
            get { return _timeoutSeconds; }
            set { _timeoutSeconds = value; }
        }

        /// <summary>
        /// Only checkLogin uses this value; polls, commands and setOutlet use timeoutSeconds.
        /// </summary>
        private int _checkSeconds = 8;

        /// <summary>
        /// Time, in seconds, to allow for connect and command timeouts during a login check.
        /// Defaults to 8.
        /// </summary>
        public int checkSeconds
        {
            get { return _checkSeconds; }
            set { _checkSeconds = value; }
        }

        private string _Name = string.Empty;

        /// <summary>
        /// Outlet Name
        /// </summary>
        public string Name { get { return _Name; } private set { _Name = value; } }

        private int _OutletCount = 0;

        /// <summary>
        /// Number of Outlets
        /// </summary>
        public int OutletCount { get { return _OutletCount; } private set { _OutletCount = value; } }

        /// <summary>
        /// Serializes SSH sessions: sendCommand takes it for each exchange, and setOutlet holds it
        /// across its command and dictionary update. Monitor locks are re-entrant, so sendCommand
        /// can take it again inside setOutlet.
        /// </summary>
        private readonly object syncSetOutletObject = new object();
        /// <summary>
        /// Guards the three outlet dictionaries and the refresh timer, and is held when Link and
        /// Dispose raise instanceCounter.
        /// </summary>
        private readonly object syncOutletDictionaryObject = new object();

        /// <summary>
        /// Link replaces this with an empty dictionary, so outlets from an earlier link are never
        /// reused.
        /// </summary>
        private Dictionary<int, APCOutlet> _OutletDictionary = new Dictionary<int, APCOutlet>();

        /// <summary>
        /// Outlets in case some external feature needs them.  Will return a copy of the dictionary.
        /// </summary>
        public Dictionary<int, APCOutlet> Outlets
        { get { lock (syncOutletDictionaryObject) { return new Dictionary<int, APCOutlet>(_OutletDictionary); } } }

        /// <summary>
        /// Dictionary for virtualized results - to let power control feel instantaneous
        /// </summary>
        private Dictionary<int, bool> _OutletCommandDictionary = new Dictionary<int, bool>();

        /// <summary>
        /// Dictionary for virtualized results timeout
        /// </summary>
        private Dictionary<int, DateTime> _OutletCommandTimeoutDictionary = new Dictionary<int, DateTime>();

        private string _username = string.Empty;

        private string _password = string.Empty;

        /// <summary>
        /// The last error reported by pollingFailure, used to report a repeated failure only once;
        /// a successful poll clears it.
        /// </summary>
        private volatile string _lastError = string.Empty;

        /// <summary>
        /// Starts true, so pollingUpdate and setOutlet do nothing until Link clears it.
        /// </summary>
        private volatile bool _isDisposed = true;

        /// <summary>
        /// Generation number. Work records it at the start and drops its results if Link or Dispose
        /// has raised it in the meantime.
        /// </summary>
        private volatile int instanceCounter;

        /// <summary>
        /// Delay before the early poll after an accepted command: 12000 / 1000.0 gives 12 seconds.
        /// </summary>
        private int _refreshDelayMs = 12000;

        private SOLNOTECTimer _refreshTimer;

        private SOLNOTECPolling _pollingLoop;

        /// <summary>
        /// Matches one outlet line per row: the outlet number, whitespace, a 16-character name
        /// column, one space, then ON or OFF in any case followed by whitespace. Groups 1 to 3 hold
        /// the number, the padded name and the state.
        /// </summary>
        private static readonly Regex _outletRegex =
            new Regex(@"^(\d+)\s+(.{16})\s(ON|OFF)\s+", RegexOptions.IgnoreCase | RegexOptions.Multiline);

        /// <summary>
        /// Without Multiline the match can only start at the very beginning of the text, and group
        /// 1 takes the rest of that line; callers count a group 1 of exactly E000 as success.
        /// </summary>
        private static readonly Regex _resultRegex =
            new Regex(@"^OK\s+(.*)");

        /// <summary>
        /// The maker of the strips this driver reaches.
        /// </summary>
        public const string Manufacturer = "APC";

        /// <summary>
        /// Internal codes passed through the out error parameters; parseError turns them into
        /// readable text. eNotReachable is also searched for directly in the prompt output.
        /// </summary>
        private const string eHostEmpty = "HostEmpty";
        private const string eInvalidLogin = "InvalidLogin";
        private const string eInvalidResponse = "InvalidResponse";
        private const string eNotReachable = "Sorry";
        private const string eCommUnknown = "CommUnknown";
        private const string eInvalidOutlets = "no outlets found";
        private const string eUnexpected = "unexpected response";

        #endregion DecendantProperties

        //======================================================================
        #region Commands

        public string Command(string command)
        {
            onConsole?.Invoke($"Command {command}");

            string e;
            // Runs a single command with the linked settings and returns its output, or an empty
            // string when the session fails; the error code is discarded.
            var lines = sendCommand(Address, SshPort, _username, _password, timeoutSeconds, new[] { command }, out e);
            return lines == null ? string.Empty : lines[0];
        }

        #endregion Commands

        //======================================================================
        #region Behaviors

        /// <summary>
        /// Set the console handler.
        /// </summary>
        /// <param name="console"></param>
        public void setConsole(Action<string> console)
        {
            onConsole = console;
            onConsole?.Invoke($"Setting console");
            // The new handler is passed on to the polling loop, the refresh timer and every
            // current outlet; the outlets are reached through the Outlets copy.
            if (_pollingLoop != null) { _pollingLoop.onConsole = console; }
            lock (syncOutletDictionaryObject) { if (_refreshTimer != null) { _refreshTimer.onConsole = console; } }
            foreach (var o in Outlets.Values) { o.onConsole = console; }
        }

        public bool Link(string host, string username, string password, int port = 0)
        {
            onConsole?.Invoke($"Link {host}:{port} {username}");

            try
            {
                // Disposing first stops any earlier loop and timer and raises the generation, so
                // polls still running from a previous link throw away their results.
                Dispose();
                Address = (host ?? string.Empty).Trim();
                _username = (username ?? string.Empty).Trim();
                _password = password ?? string.Empty;
                _lastError = string.Empty;
                // Cleared after Dispose, which set it to true.
                _isDisposed = false;
                // A port of 0 or less keeps the current SshPort, which defaults to 22.
                if (port > 0) { SshPort = port; }
                int instance;
                lock (syncOutletDictionaryObject)
                {
                    // Starts a new generation; instance is the value this link's first poll will
                    // carry.
                    ++instanceCounter;
                    instance = instanceCounter;
                    _OutletDictionary = new Dictionary<int, APCOutlet>();
                }
                // An empty host or username returns false without starting a polling loop, so
                // nothing is retried until Link is called again.
                if (Address == string.Empty)
                {
                    onInvalidIP?.Invoke();

                    return false;
                }
                if (_username == string.Empty)
                {
                    onInvalidLogin?.Invoke();

                    return false;
                }
                onBegin?.Invoke();

                string e;
                bool b;
                try
                {
                    // The first poll always asks for identity as well; onEnd is raised even when
                    // the poll throws.
                    b = pollOutlets(instance, true, out e);
                }
                finally
                {
                    onEnd?.Invoke();
                }

                // A failed first poll is reported, but the loop is still created so that polling
                // goes on after the failure.
                if (!b) { pollingFailure(instance, e); }

                _pollingLoop = new SOLNOTECPolling
                {
                    onConsole = this.onConsole,
                    onException = this.onException,
                    onTimedout = this.pollingUpdate,
                    backoffMaximum = 60
                };
                _pollingLoop.Start(pollingSeconds);
                // Tells the new loop that its first poll already failed.
                if (!b) { _pollingLoop.Failed(); }
                return b;
            }
            catch (Exception e)
            {
                onException?.Invoke($"APC link:", e);
            }
            // Reached only when an exception was caught.
            return false;
        }

        /// <summary>
        /// Just try to log in to see if the settings work.
        /// </summary>
        /// <param name="host"></param>
        /// <param name="username"></param>
        /// <param name="password"></param>
        /// <param name="port"></param>
        /// <returns>
        /// true for success, false if the username is empty or the username/password pair is rejected, null otherwise.
        /// </returns>
        public bool? checkLogin(string host, string username, string password, int port = 0)
        {
            onConsole?.Invoke($"LoginCheck {host}:{port} {username}");
            try
            {
                string h = (host ?? string.Empty).Trim();
                string u = (username ?? string.Empty).Trim();
                // An empty host gives null (result unknown), while an empty username gives false,
                // the same as a rejected login.
                if (h == string.Empty)
                {
                    return null;
                }
                if (u == string.Empty)
                {
                    return false;
                }
                string e;
                // With no commands, the session only logs in, waits for the prompt and quits,
                // which is enough to test the settings.
                var r = sendCommand(h, port > 0 ? port : SshPort, u, password ?? string.Empty, checkSeconds, new string[0], out e);
                onConsole?.Invoke($"LoginCheck result {(r != null ? "success" : parseError(e))}");
                if (r != null)
                {
                    return true;
                }
                else if (e == eInvalidLogin)
                {
                    // eInvalidLogin is set only when the SSH layer raised an authentication
                    // exception; other failures give null.
                    return false;
                }
                else
                {
                    return null;
                }
            }
            catch (Exception e)
            {
                onException?.Invoke("Login check", e);
            }
            return null;
        }

        /// <summary>
        /// Called by the polling loop to update the relay state.
        /// </summary>
        public void pollingUpdate()
        {
            onConsole?.Invoke($"polling");
            if (_isDisposed) { return; }
            string e;
            // The generation and loop are captured before the SSH exchange; if a relink happens
            // during it, the check below drops the result without touching the new loop.
            int instance = instanceCounter;
            SOLNOTECPolling pl = _pollingLoop;
            // Identity is fetched again on each poll until the first successful poll has linked
            // the device.
            bool b = pollOutlets(instance, !isLinked, out e);
            if (instance != instanceCounter) { return; }
            if (b)
            {
                pl?.Succeeded();
            }
            else
            {
                pollingFailure(instance, e);
                pl?.Failed();
            }
        }

        /// <summary>
        /// Force the relay state refresh poll.
        /// </summary>
        public void Refresh()
        {
            onConsole?.Invoke($"Refresh");
            // Runs a poll straight away on the calling thread, outside the loop's own timing, with
            // the same success and failure reporting.
            pollingUpdate();
        }

        /// <summary>
        /// Close all resources.
        /// </summary>
        public override void Dispose()
        {
            onConsole?.Invoke($"Destructor");
            try
            {
                // Set first so pollingUpdate and setOutlet calls that start from now on return at
                // once.
                _isDisposed = true;
                bool d = isLinked;
                // Only a linked device is marked offline, which marks its outlets unavailable and
                // reports them.
                if (d) { updateIsOnline(false); }
                _pollingLoop?.Dispose();
                _pollingLoop = null;
                lock (syncOutletDictionaryObject)
                {
                    // Raising the generation makes polls and commands already in progress drop
                    // their results.
                    ++instanceCounter;
                    _refreshTimer?.Dispose();
                    _refreshTimer = null;
                    // Clears the pinned commanded states so none carry over to the next link.
                    _OutletCommandDictionary.Clear();
                    _OutletCommandTimeoutDictionary.Clear();
                }
                // Cleared last, so the next successful poll announces all outlets again through
                // updateCloud.
                isLinked = false;
            }
            catch (Exception e)
            {
                onException?.Invoke($"Destructor", e);
            }
        }

        #endregion Behaviors

        //======================================================================
        #region Relay Behaviors

        /// <summary>
        /// Command outlet state change.
        /// </summary>
        /// <param name="outlet"></param>
        /// <param name="on"></param>
        public void setOutlet(int outlet, bool on)
        {
            onConsole?.Invoke($"setOutlet {outlet} {on}");
            try
            {
                if (_isDisposed) { return; }

                APCOutlet d = null;
                bool b = false;
                // Captured before the command so results can be dropped if Link or Dispose runs
                // during the exchange.
                int instance = instanceCounter;
                string[] e;
                Match m;
                string r;

                // Holding the session lock across the command and the dictionary update keeps a
                // poll from running in between.
                lock (syncSetOutletObject)
                {
                    e = sendCommand(
                        Address,
                        SshPort,
                        _username,
                        _password,
                        timeoutSeconds,
                        new string[] { $"{(on ? "olon" : "oloff")} {outlet}" },
                        out r);

                    // Only one command was sent, so its output is the first entry.
                    m = e == null ? null : _resultRegex.Match(e[0]);

                    if (m != null && m.Success && m.Groups[1].Value == "E000")
                    {
                        lock (syncOutletDictionaryObject)
                        {
                            if (instance != instanceCounter) { return; }
                            _OutletCommandDictionary[outlet] = on;
                            // Pins the commanded state for 10 seconds; until then parseOutlets
                            // reports this state even if a poll reads the other one.
                            _OutletCommandTimeoutDictionary[outlet] = DateTime.UtcNow.AddSeconds(10);
                            if (_OutletDictionary.TryGetValue(outlet, out d))
                            {
                                // Passing the outlet's own name changes only its state; b is true
                                // only if that state really changed.
                                b = d.updateStatus(on, d.Name);
                            }
                        }
                    }
                }

                if (instance != instanceCounter) { return; }

                if (m == null || !m.Success || m.Groups[1].Value != "E000")
                {
                    // A null e means the session failed, so the error code is turned into text;
                    // otherwise the message uses the result groups, or "unexpected response" when
                    // the text did not start with OK.
                    string s = e == null ? parseError(r) : (m.Success ? $"Error {m.Groups[1].Value} {m.Groups[2].Value.Trim()}" : eUnexpected);
                    onError?.Invoke($"{Address} outlet {outlet} set to '{(on ? "ON" : "OFF")}' failed {s}");
                    // When the session worked but the command was refused, a poll restores the
                    // real outlet states; no poll is run after a connection failure.
                    if (e != null) { pollOutlets(instance, false, out r); }
                    return;
                }

                // Listeners hear only about a real change, and only once the device is linked.
                if (b) { sendUpdates(new List<APCOutlet> { d }); }

                lock (syncOutletDictionaryObject)
                {
                    if (_isDisposed || instance != instanceCounter) { return; }
                    _refreshTimer?.Dispose();
                    // Replaces any pending refresh timer with a 12-second timer, so a burst of
                    // commands gives a single early poll after the last one.
                    _refreshTimer = new SOLNOTECTimer(refreshTimerExpired, _refreshDelayMs / 1000.0, false, false);
                    _refreshTimer.onConsole = onConsole;
                    _refreshTimer.onException = onException;
                }

            }
            catch (Exception e)
            {
                onException?.Invoke("Set outlet", e);
            }
        }

        private void refreshTimerExpired()
        {
            onConsole?.Invoke($"Refresh timer elapsed");
            // Asks the polling loop to poll now, if a loop exists.
            _pollingLoop?.PollNow();
        }

        /// <summary>
        /// Returns one output string per command, in the order sent, or null with an error code in
        /// error when any step fails.
        /// </summary>
        private string[] sendCommand(
            string host,
            int port,
            string username,
            string password,
            int connectTimeoutSeconds,
            string[] commands,
            out string error)
        {
            onConsole?.Invoke($"sendCommand {host} {port} {username} {string.Join(", ", commands)}");

            error = string.Empty;
            if (string.IsNullOrEmpty(host))
            {
                error = eHostEmpty;
                return null;
            }

            // Only one SSH session runs at a time for this driver.
            lock (syncSetOutletObject)
            {
                string[] r = null;
                bool authFailed = false;

                var ssh = new SOLNOTECSsh();
                try
                {
                    ssh.onConsole = onConsole;
                    // Timeouts below 1 second are raised to 1.
                    ssh.ConnectTimeout = Math.Max(1, connectTimeoutSeconds);
                    ssh.onException = (source, ex) =>
                    {
                        // Records an authentication failure so it can be told apart from other
                        // connect failures.
                        if (ex is SshAuthenticationException) { authFailed = true; }
                    };

                    if (!ssh.Connect(host, port, username, password ?? string.Empty))
                    {
                        // Any connect failure other than a rejected login is reported with the
                        // host-empty code.
                        error = authFailed ? eInvalidLogin : eHostEmpty;
                        return null;
                    }

                    if (!ssh.OpenShell())
                    {
                        error = eCommUnknown;
                        return null;
                    }

                    int tmo = Math.Max(1, connectTimeoutSeconds) * 1000;
                    // A null result from waiting for the login prompt is treated as a
                    // communication failure.
                    var s = ssh.Expect("User Name :", tmo);
                    if (s == null)
                    {
                        error = eCommUnknown;
                        return null;
                    }

                    MatchCollection m;
                    // Looks for Password or Command in the text that arrived before going on.
                    m = Regex.Matches(s, "(Password|Command)");
                    if (m == null || m.Count == 0)
                    {
                        // Try again for the change prompt.
                        var e = ssh.Expect("(Password|Command)", 2000);
                        if (e != null)
                        {
                            s += e;
                        }
                    }
                    m = Regex.Matches(s, "(Password|Command)");
                    if (m == null || m.Count == 0)
                    {
                        // If the not-reachable marker text is in the output, that code is
                        // returned; otherwise the response counts as invalid.
                        error = s.IndexOf(eNotReachable, StringComparison.OrdinalIgnoreCase) >= 0 ? eNotReachable : eInvalidResponse;
                        return null;
                    }

                    var o = new string[commands.Length];
                    // Each command is written and its output read up to the next ">" prompt; one
                    // missing prompt fails the whole exchange and drops any outputs gathered.
                    for (int i = 0; i < commands.Length; ++i)
                    {
                        ssh.Write(commands[i]);
                        var t = ssh.Expect(">", tmo);
                        if (t == null)
                        {
                            error = eCommUnknown;
                            return null;
                        }
                        o[i] = t;
                    }
                    // Ends the device session before the connection is disposed.
                    ssh.Write("quit");

                    r = o;
                }
                finally
                {
                    // The connection is disposed on every path, including early returns and
                    // exceptions.
                    ssh.Dispose();
                }

                return r;
            }
        }

        /// <summary>
        /// Parse the error string
        /// </summary>
        /// <param name="e"></param>
        /// <returns></returns>
        private static string parseError(string e)
        {
            // Maps the internal codes to text; any other string, such as a "Bad result" message or
            // "no outlets found", is returned as it is.
            if (e == eHostEmpty)
            {
                return "host is empty";
            }
            else if (e == eInvalidLogin)
            {
                return "the username/password pair is incorrect";
            }
            else if (e == eInvalidResponse)
            {
                return "invalid response from host";
            }
            else if (e == eNotReachable)
            {
                return "host did not respond to the connection request";
            }
            else if (e == eCommUnknown)
            {
                return "communications not available";
            }
            return e;
        }

        /// <summary>
        /// Deal with a poll failure.
        /// </summary>
        /// <param name="instance"></param>
        /// <param name="e"></param>
        private void pollingFailure(int instance, string e)
        {
            onConsole?.Invoke($"pollingFailure {e} : {_lastError}");
            // Reports only for the current generation, and only a non-empty error that differs
            // from the last one, so a failure repeated poll after poll is reported once until a
            // success clears _lastError.
            if (instance == instanceCounter && !string.IsNullOrEmpty(e) && e != _lastError)
            {
                _lastError = e;
                if (e == eInvalidLogin)
                {
                    onInvalidLogin?.Invoke();
                }
                else if (e != eHostEmpty)
                {
                    onError?.Invoke($"The outlet driver {Address} {parseError(e)}");
                }
                else if (!isLinked)
                {
                    onInvalidIP?.Invoke();
                }
            }
        }

        /// <summary>
        /// Poll the outlets
        /// </summary>
        private bool pollOutlets(int instance, bool fetchIdentity, out string error)
        {
            onConsole?.Invoke($"pollOutlets {instance} {fetchIdentity}");
            error = string.Empty;
            try
            {
                // With identity requested the status command runs last, so the final output is
                // always the outlet status.
                string[] l = fetchIdentity || !isLinked ? new[] { "detstatus -state", "ostatus -o all -b" } : new[] { "ostatus -o all -b" };
                var r = sendCommand(Address, SshPort, _username, _password, timeoutSeconds, l, out error);
                // A result from an older generation is dropped without touching state.
                if (instance != instanceCounter) { return false; }
                if (r == null)
                {
                    // Marking offline sets every outlet unavailable and reports each one whose
                    // availability changed.
                    updateIsOnline(false);
                    return false;
                }
                string p = r[r.Length - 1];
                var m = _resultRegex.Match(p);
                if (!m.Success || m.Groups[1].Value != "E000")
                {
                    error = m.Success ? $"Bad result from driver {m.Groups[1].Value} {m.Groups[2].Value.Trim()}" : eInvalidResponse;
                    updateIsOnline(false);
                    return false;
                }
                // More than one output means identity was requested, and the first output is the
                // detstatus text.
                if (r.Length > 1 && instance == instanceCounter)
                {
                    updateIdentity(r[0]);
                }
                // No matching outlet line counts as a failure, reported as "no outlets found" for
                // the current generation.
                if (!parseOutlets(instance, p))
                {
                    if (instance == instanceCounter) { error = eInvalidOutlets; }
                    updateIsOnline(false);
                    return false;
                }
                if (_isDisposed || instance != instanceCounter)
                {
                    return false;
                }
                _lastError = string.Empty;
                updateIsOnline(true);
                // The first successful poll links the device and announces all outlets.
                if (!isLinked) { updateCloud(instance); }
                // onStatus fires only after a successful poll of the current generation.
                onStatus?.Invoke(this);
                return true;
            }
            catch (Exception e)
            {
                onException?.Invoke($"pollOutlets", e);
            }
            return false;
        }

        /// <summary>
        /// Update the identity fields.
        /// </summary>
        /// <param name="p"></param>
        private void updateIdentity(string p)
        {
            onConsole?.Invoke($"updateIdentity");
            // Each field below is overwritten only when its pattern matches, so a partial response
            // keeps the earlier values.
            var ma = Regex.Match(p, @"Model Number\s+:\s*(.*)", RegexOptions.IgnoreCase);
            var mb = Regex.Match(p, @"^Name\s+:\s*(.*)?$", RegexOptions.IgnoreCase | RegexOptions.Multiline);
            var mc = Regex.Match(p, @"NumOutlets\s+:\s*(\d+)", RegexOptions.IgnoreCase);
            var md = Regex.Match(p, @"Rev\.\s*([^\s]+)", RegexOptions.IgnoreCase);
            var me = Regex.Match(p, @"User Interface\s+([^\r\n]+)", RegexOptions.IgnoreCase);
            List<string> v = new List<string>();
            if (ma.Success) { Model = ma.Groups[1].Value; }
            if (mb.Success && mb.Groups[1].Value != string.Empty) { Name = mb.Groups[1].Value; }
            int oc;
            if (mc.Success && int.TryParse(mc.Groups[1].Value, out oc)) { OutletCount = oc; }
            if (md.Success) { v.Add($"AOS v{md.Groups[1].Value}"); }
            if (me.Success) { v.Add($"UI v{me.Groups[1].Value}"); }
            // With both found the firmware becomes "AOS v" plus the revision, then ", UI v" plus
            // the interface text; with neither, FirmwareVersion is unchanged.
            if (v.Count > 0) { FirmwareVersion = string.Join(", ", v); }
            onConsole?.Invoke($"model '{Model}' name {Name} outlets {OutletCount} firmware {FirmwareVersion}");
        }

        /// <summary>
        /// Parse the Outlet out of an status set.
        /// </summary>
        /// <param name="p"></param>
        /// <returns></returns>
        private bool parseOutlets(int instance, string p)
        {
            onConsole?.Invoke($"parseOutlets");
            List<APCOutlet> changed = new List<APCOutlet>();
            List<APCOutlet> news = new List<APCOutlet>();
            bool found = false;

            // All parsing runs under the dictionary lock; callbacks are raised only after it is
            // released.
            lock (syncOutletDictionaryObject)
            {
                if (instance != instanceCounter) { return false; }

                foreach (Match m in _outletRegex.Matches(p ?? string.Empty))
                {
                    int o;
                    // Lines whose number does not parse or is below 1 are skipped.
                    if (int.TryParse(m.Groups[1].Value, out o) && o >= 1)
                    {
                        found = true;
                        APCOutlet e;
                        if (!_OutletDictionary.TryGetValue(o, out e))
                        {
                            // A new outlet starts available and is kept in news so it is announced
                            // instead of updated.
                            e = new APCOutlet(this, o);
                            e.onConsole = this.onConsole;
                            e.isAvailable = true;
                            _OutletDictionary[o] = e;
                            news.Add(e);
                        }
                        bool b = m.Groups[3].Value.Equals("ON", StringComparison.OrdinalIgnoreCase);
                        DateTime r;
                        // Pinned state: until the deadline the commanded state wins over what is
                        // read; after it the entries are removed and the reading is used. For
                        // example, after olon, a poll 4 seconds later that reads OFF still reports
                        // ON, while one 11 seconds later uses the reading.
                        if (_OutletCommandTimeoutDictionary.TryGetValue(o, out r))
                        {
                            bool q = _OutletCommandDictionary[o];
                            if (DateTime.UtcNow >= r)
                            {
                                _OutletCommandDictionary.Remove(o);
                                _OutletCommandTimeoutDictionary.Remove(o);
                            }
                            else if (b != q)
                            {
                                onConsole?.Invoke($"Locking outlet {o} to commanded state of {b}: index {m.Groups[4].Value} is {q}");
                                b = q;
                            }
                        }
                        // The name column is trimmed of its padding before being compared with the
                        // current name.
                        if (e.updateStatus(b, m.Groups[2].Value.Trim()))
                        {
                            changed.Add(e);
                        }
                    }
                }
            }

            // Before linking, new outlets are not announced here, because updateCloud announces
            // every outlet once the link succeeds.
            if (isLinked)
            {
                foreach (var o in news) { onAdd?.Invoke(o); }
            }

            // New outlets are left out so none gets both an add and an update in the same poll.
            sendUpdates(changed.Except(news).ToList());

            // False only when no outlet line matched at all.
            return found;
        }

        /// <summary>
        /// Update the cloud device.
        /// </summary>
        /// <param name="instance"></param>
        private void updateCloud(int instance)
        {
            onConsole?.Invoke($"{Name} {Model} {_OutletDictionary.Count} outlets");

            List<APCOutlet> news;

            lock (syncOutletDictionaryObject)
            {
                // Runs once per link; if isLinked is already set or the generation has changed,
                // nothing is announced.
                if (isLinked || instance != instanceCounter) { return; }
                isLinked = true;
                // Outlets are announced in ascending outlet number.
                news = _OutletDictionary
                    .OrderBy(x => x.Key)
                    .Select(x => x.Value)
                    .ToList();
            }
            foreach (var o in news) { onAdd?.Invoke(o); }
        }

        /// <summary>
        /// Send updates for the listed outlets - set status indicators
        /// </summary>
        private void sendUpdates(List<APCOutlet> outlets)
        {
            onConsole?.Invoke($"onUpdate {outlets.Count} {isLinked}");
            // Nothing is reported before the device is linked.
            if (!isLinked) { return; }
            foreach (var u in outlets) { onUpdate?.Invoke(u); }
        }

        /// <summary>
        /// Update the status of all outlets/
        /// </summary>
        /// <param name="state"></param>
        private void updateIsOnline(bool state)
        {
            onConsole?.Invoke($"updateIsOnline {state}");
            isOnline = state;
            List<APCOutlet> outlets;
            lock (syncOutletDictionaryObject)
            {
                // Only outlets whose availability differs are changed and reported, so repeated
                // calls with the same state send nothing.
                outlets = _OutletDictionary.Values
                    .Where(x => x.isAvailable != state)
                    .ToList();
            }
            foreach (var o in outlets) { o.isAvailable = state; }
            sendUpdates(outlets);
        }

        #endregion Relay Behaviors
    }
}
