/*
 * Wraps an SSH client for one-off commands through Command and for an interactive shell through
 * OpenShell, Write, Expect and Read. Connect must succeed before either, and it first tears down
 * any previous session. Shell output is kept in a private buffer shared by Expect and Read, and
 * text past an Expect match stays there for the next call. Errors go to onException instead of
 * being thrown, so callers must check for false, an empty string or null.
 */
namespace SOLNOTEC.Support
{
    using Crestron.SimplSharp.CrestronIO;
    using Crestron.SimplSharp.Ssh;
    using Crestron.SimplSharp.Ssh.Common;
    using System;
    using System.Text.RegularExpressions;
    using System.Threading;
    public class SOLNOTECSsh : IDisposable
    {
        public Action<string> onConsole;
        public Action<string, Exception> onException;
        private SshClient client;
        private ConnectionInfo info;
        private ShellStream shell;
        /// <summary>
        /// Seconds; 0 or less uses the client constructor without a ConnectionInfo, leaving its
        /// timeout at the library default.
        /// </summary>
        private int connectTimeout;
        /// <summary>
        /// Shell output already read but not yet returned, such as the text after the last Expect
        /// match.
        /// </summary>
        private string buffer = string.Empty;
        /// <summary>
        /// Seconds, defaulting to 120; 0 or less leaves the command's own timeout unchanged.
        /// </summary>
        private int commandTimeout = 120;
        public SOLNOTECSsh() { }
        public bool isConnected => this.client != null && this.client.IsConnected;
        public bool isShellOpen => this.shell != null;
        public int CommandTimeout
        {
            get => this.commandTimeout;
            set => this.commandTimeout = value;
        }
        public int ConnectTimeout
        {
            get => this.connectTimeout;
            set => this.connectTimeout = value;
        }
        public bool Connect(string ipaddress, int port, string username, string password)
        {
            this.onConsole?.Invoke($"SOLNOTECSsh Connect({ipaddress}, {port}, {username})");
            try
            {
                // Dropping the old session first means a failed Connect leaves the object
                // disconnected instead of still attached to the previous host.
                this.Disconnect();
                if (this.ConnectTimeout > 0)
                {
                    // Only this branch keeps info, which Disconnect disposes together with the
                    // client.
                    this.info = new ConnectionInfo(ipaddress, port, username, new PasswordAuthenticationMethod(username, password)) { Timeout = TimeSpan.FromSeconds(this.ConnectTimeout) };
                    this.client = new SshClient(this.info);
                }
                else
                {
                    this.client = new SshClient(ipaddress, port, username, password);
                }
                this.client.Connect();
                this.onConsole?.Invoke(this.isConnected ? $"SOLNOTECSsh Connected to {ipaddress}:{port}" : $"SOLNOTECSsh Failed to connect to {ipaddress}:{port}");
            }
            catch (Exception ex)
            {
                this.onException?.Invoke("SOLNOTECSsh Connect()", ex);
            }
            // Returns the live state after the attempt, so any exception yields false.
            return this.isConnected;
        }
        public string Command(string command)
        {
            this.onConsole?.Invoke("SOLNOTECSsh Command(): " + command);
            string responseBuffer = string.Empty;
            try
            {
                // Requires a prior Connect: a null client throws here, the error is reported, and
                // an empty string is returned.
                using (SshCommand sshCommand = this.client.CreateCommand(command))
                {
                    if (this.CommandTimeout > 0)
                    {
                        sshCommand.CommandTimeout = TimeSpan.FromSeconds(this.CommandTimeout);
                    }
                    // Only standard output is returned; error output is logged but left out of the
                    // result, so a failing command can return an empty string.
                    responseBuffer = sshCommand.Execute() ?? string.Empty;
                    this.onConsole?.Invoke(responseBuffer);
                    if (!string.IsNullOrEmpty(sshCommand.Error))
                    {
                        this.onConsole?.Invoke("SOLNOTECSsh Command(): error=" + sshCommand.Error);
                    }
                }
            }
            catch (Exception ex)
            {
                this.onException?.Invoke("SOLNOTECSsh Command()", ex);
            }
            return responseBuffer;
        }
        public bool OpenShell()
        {
            this.onConsole?.Invoke("SOLNOTECSsh OpenShell()");
            try
            {
                this.CloseShell();
                // Terminal of 200 columns by 50 rows, 800 by 600 pixels, with a 4096-byte buffer.
                this.shell = this.client.CreateShellStream("solnotec-shell", 200, 50, 800, 600, (1024 * 4));
            }
            catch (Exception ex)
            {
                this.onException?.Invoke("SOLNOTECSsh OpenShell()", ex);
            }
            return this.isShellOpen;
        }
        public void Write(string line)
        {
            this.onConsole?.Invoke("SOLNOTECSsh Write(): " + line);
            try
            {
                this.shell.WriteLine(line);
                this.shell.Flush();
            }
            catch (Exception ex)
            {
                this.onException?.Invoke("SOLNOTECSsh Write()", ex);
            }
        }
        /// <summary>
        /// pattern is a .NET regular expression, not literal text, so prompt characters such as '$'
        /// or '.' need escaping.
        /// </summary>
        public string Expect(string pattern, int timeoutMs)
        {
            this.onConsole?.Invoke($"SOLNOTECSsh Expect(\"{pattern}\", {timeoutMs})");
            try
            {
                Regex regex = new Regex(pattern);
                DateTime deadline = DateTime.UtcNow.AddMilliseconds(timeoutMs);
                while (true)
                {
                    // Read returns whatever is available, so output accumulates until the pattern
                    // matches anywhere in the buffer.
                    this.buffer += this.shell.Read();
                    Match match = regex.Match(this.buffer);
                    if (match.Success)
                    {
                        // Returns everything up to and including the match and keeps the rest:
                        // with buffer "abc> def" and pattern "> ", it returns "abc> " and leaves
                        // "def".
                        string snapshot = this.buffer.Substring(0, (match.Index + match.Length));
                        this.buffer = this.buffer.Substring(match.Index + match.Length);
                        this.onConsole?.Invoke(snapshot);
                        return snapshot;
                    }
                    // The deadline is checked after each match attempt, so a timeout of 0 still
                    // tries once; otherwise polling runs every 100 ms.
                    if (DateTime.UtcNow >= deadline) { break; }
                    Thread.Sleep(100);
                }
                this.onConsole?.Invoke("SOLNOTECSsh Expect TIMEOUT");
            }
            catch (Exception ex)
            {
                this.onException?.Invoke("SOLNOTECSsh Expect()", ex);
            }
            // null marks a timeout or error, unlike an empty string, which a pattern matching
            // empty text can return.
            return null;
        }
        public string Read()
        {
            this.onConsole?.Invoke("SOLNOTECSsh Read()");
            try
            {
                // Leftover text from Expect comes first, and the buffer is then cleared so nothing
                // is returned twice.
                string result = this.buffer + this.shell.Read();
                this.buffer = string.Empty;
                return result;
            }
            catch (Exception ex)
            {
                this.onException?.Invoke("SOLNOTECSsh Read()", ex);
            }
            return string.Empty;
        }
        public void CloseShell()
        {
            this.onConsole?.Invoke("SOLNOTECSsh CloseShell()");
            try
            {
                // Cleared even when no shell is open, so stale text never carries into a new
                // shell.
                this.buffer = string.Empty;
                if (this.shell == null) { return; }
                this.shell.Dispose();
                this.shell = null;
            }
            catch (Exception ex)
            {
                this.onException?.Invoke("SOLNOTECSsh CloseShell()", ex);
            }
        }
        public void Disconnect()
        {
            this.onConsole?.Invoke("SOLNOTECSsh Disconnect()");
            this.CloseShell();
            // The fields are nulled before teardown, so isConnected reads false even if
            // disconnecting below fails.
            SshClient sshClient = this.client;
            ConnectionInfo connectionInfo = this.info;
            this.client = null;
            this.info = null;
            if (sshClient == null)
            {
                try { connectionInfo?.Dispose(); } catch { }
                return;
            }
            try
            {
                if (sshClient.IsConnected) { sshClient.Disconnect(); }
            }
            catch (Exception ex)
            {
                this.onException?.Invoke("SOLNOTECSsh Disconnect()", ex);
            }
            finally
            {
                try { sshClient.Dispose(); } catch { }
                try { connectionInfo?.Dispose(); } catch { }
            }
        }
        public void Dispose()
        {
            this.onConsole?.Invoke("SOLNOTECSsh Dispose()");
            this.Disconnect();
        }
    }
}
