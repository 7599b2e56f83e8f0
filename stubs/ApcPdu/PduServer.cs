// Stand-in for a networked power strip: an SSH server on 127.0.0.1 with the strip's command line
// (shell and exec, outlets held in memory) and an sftp subsystem piped to Debian's sftp-server.
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Security.Claims;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.DevTunnels.Ssh;
using Microsoft.DevTunnels.Ssh.Events;
using Microsoft.DevTunnels.Ssh.Messages;
using Microsoft.DevTunnels.Ssh.Tcp;

namespace ApcPdu
{
    public class PduServer : IDisposable
    {
        public const string SftpServerPath = "/usr/lib/openssh/sftp-server";
        public string User = "apc", Password = "apc", Name = "PDU-1", Model = "AP7900", Aos = "3.9.2", Ui = "3.9.2";
        private readonly object sync = new object();
        private readonly string[] labels;
        private readonly bool[] states;
        private SshServer server;

        public PduServer(int outlets = 8)
        {
            labels = Enumerable.Range(1, outlets).Select(n => $"Outlet {n}").ToArray();
            states = new bool[outlets];
        }

        /// <summary>The bound port, once Start has returned.</summary>
        public int Port { get; private set; }

        public bool IsOn(int outlet) { lock (sync) { return states[outlet - 1]; } }

        /// <summary>A change made at the strip.</summary>
        public void SetOutlet(int outlet, bool on) { lock (sync) { states[outlet - 1] = on; } }

        /// <summary>Labels hold at most 16 characters.</summary>
        public void SetLabel(int outlet, string label) { lock (sync) { labels[outlet - 1] = label.Length > 16 ? label.Substring(0, 16) : label; } }

        /// <summary>Listens on 127.0.0.1; port 0 takes a free one.</summary>
        public void Start(int port)
        {
            var config = new SshSessionConfiguration();
            config.KeyExchangeAlgorithms.Clear();
            config.KeyExchangeAlgorithms.Add(SshAlgorithms.KeyExchange.DHGroup14Sha256);
            config.PublicKeyAlgorithms.Clear();
            config.PublicKeyAlgorithms.Add(SshAlgorithms.PublicKey.ECDsaSha2Nistp256);
            var listeners = new Listeners();
            server = new SshServer(config, new TraceSource(nameof(ApcPdu)))
            {
                Credentials = new SshServerCredentials(SshAlgorithms.PublicKey.ECDsaSha2Nistp256.GenerateKeyPair()),
                TcpListenerFactory = listeners,
            };
            server.SessionAuthenticating += OnAuthenticating;
            server.ChannelOpening += OnChannelOpening;
            var accepting = server.AcceptSessionsAsync(port, IPAddress.Loopback);
            Task.WaitAny(accepting, listeners.Bound.Task);
            if (accepting.IsFaulted) { throw accepting.Exception.InnerException; }
            Port = listeners.Bound.Task.Result;
        }

        public void Dispose() { server?.Dispose(); }

        /// <summary>One command line; the reply ends in a line feed.</summary>
        public string Execute(string line)
        {
            var parts = line.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            var sb = new StringBuilder("OK E000\n");
            lock (sync)
            {
                switch (parts.Length == 0 ? string.Empty : parts[0])
                {
                    case "ostatus":
                        for (int i = 0; i < states.Length; ++i) { sb.Append($"{i + 1} {labels[i],-16} {(states[i] ? "ON" : "OFF")}\n"); }
                        return sb.ToString();
                    case "detstatus":
                        return sb.Append($"Name          : {Name}\nModel Number  : {Model}\nNumOutlets    : {states.Length}\nRev. {Aos}\nUser Interface {Ui}\n").ToString();
                    case "olon":
                    case "oloff":
                        if (parts.Length != 2 || !int.TryParse(parts[1], out int n) || n < 1 || n > states.Length)
                        {
                            return "OK E102 Invalid outlet number\n";
                        }
                        states[n - 1] = parts[0] == "olon";
                        return sb.ToString();
                    default:
                        return "OK E101 Command not found\n";
                }
            }
        }

        private void OnAuthenticating(object sender, SshAuthenticatingEventArgs e)
        {
            // Left without a task, the attempt is refused.
            if (e.AuthenticationType == SshAuthenticationType.ClientPassword && e.Username == User && e.Password == Password)
            {
                e.AuthenticationTask = Task.FromResult(new ClaimsPrincipal(new ClaimsIdentity("password")));
            }
        }

        private void OnChannelOpening(object sender, SshChannelOpeningEventArgs e)
        {
            var channel = e.Channel;
            var stream = new SshStream(channel);
            channel.Request += (s, r) => OnRequest(channel, stream, r);
        }

        private void OnRequest(SshChannel channel, SshStream stream, SshRequestEventArgs<ChannelRequestMessage> r)
        {
            switch (r.RequestType)
            {
                case "pty-req":
                    r.IsAuthorized = true;
                    break;
                case "shell":
                    r.IsAuthorized = true;
                    r.ResponseContinuation = m => { Task.Run(() => Shell(channel, stream)); return Task.CompletedTask; };
                    break;
                case "exec":
                    string command = r.Request.ConvertTo<CommandRequestMessage>().Command;
                    r.IsAuthorized = true;
                    r.ResponseContinuation = async m =>
                    {
                        await Send(stream, Execute(command));
                        await channel.CloseAsync(0u, CancellationToken.None);
                    };
                    break;
                case "subsystem":
                    r.IsAuthorized = true;
                    r.ResponseContinuation = m => { Task.Run(() => Sftp(channel, stream)); return Task.CompletedTask; };
                    break;
            }
        }

        private static async Task Send(Stream stream, string text)
        {
            var bytes = Encoding.UTF8.GetBytes(text);
            await stream.WriteAsync(bytes, 0, bytes.Length);
            await stream.FlushAsync();
        }

        private async Task Shell(SshChannel channel, SshStream stream)
        {
            try
            {
                await Send(stream, $"\nPower strip stand-in\n\nUser Name : {User}\nType ? for Command");
                var line = new StringBuilder();
                var buffer = new byte[4096];
                int count;
                bool quit = false;
                // Lines end in \r (a pty client) or \n; after quit nothing is answered, and EOF closes
                // the channel (closing at once races the client's dispose).
                while ((count = await stream.ReadAsync(buffer, 0, buffer.Length)) > 0)
                {
                    foreach (char c in Encoding.UTF8.GetString(buffer, 0, count))
                    {
                        if (c != '\r' && c != '\n') { line.Append(c); continue; }
                        string text = line.ToString().Trim();
                        line.Clear();
                        if (text == string.Empty || quit) { continue; }
                        if (text == "quit") { quit = true; continue; }
                        await Send(stream, Execute(text) + "apc>");
                    }
                }
                await channel.CloseAsync(CancellationToken.None);
            }
            catch (Exception) { /* the client went away */ }
        }

        private static async Task Sftp(SshChannel channel, SshStream stream)
        {
            try
            {
                using var process = Process.Start(new ProcessStartInfo(SftpServerPath)
                {
                    RedirectStandardInput = true,
                    RedirectStandardOutput = true,
                    RedirectStandardError = true,
                    UseShellExecute = false,
                });
                // A client that goes away without EOF still ends the sftp-server.
                channel.Closed += (s, e) => { try { process.Kill(); } catch (Exception) { } };
                var input = Task.Run(async () =>
                {
                    await Pipe(stream, process.StandardInput.BaseStream);
                    process.StandardInput.Close();
                });
                await Pipe(process.StandardOutput.BaseStream, stream);
                await channel.CloseAsync(CancellationToken.None);
            }
            catch (Exception) { /* the client went away */ }
        }

        private static async Task Pipe(Stream from, Stream to)
        {
            var buffer = new byte[32768];
            int count;
            while ((count = await from.ReadAsync(buffer, 0, buffer.Length)) > 0)
            {
                await to.WriteAsync(buffer, 0, count);
                await to.FlushAsync();
            }
        }

        /// <summary>Records the port that the listener bound.</summary>
        private sealed class Listeners : ITcpListenerFactory
        {
            public readonly TaskCompletionSource<int> Bound = new TaskCompletionSource<int>(TaskCreationOptions.RunContinuationsAsynchronously);

            public Task<TcpListener> CreateTcpListenerAsync(IPAddress localIPAddress, int localPort, bool canChangePort, TraceSource trace, CancellationToken cancellation)
            {
                var listener = new TcpListener(localIPAddress, localPort);
                listener.Start();
                Bound.TrySetResult(((IPEndPoint)listener.LocalEndpoint).Port);
                return Task.FromResult(listener);
            }
        }
    }
}
