// Stand-in for the host's SSH library (Crestron.SimplSharp.Ssh): thin wrappers that hand every
// call on to SSH.NET.
using System;
using System.Collections.Generic;
using System.Linq;
using Crestron.SimplSharp.Ssh.Common;
using Crestron.SimplSharp.Ssh.Sftp;

namespace Crestron.SimplSharp.Ssh
{
    /// <summary>A rejected password at Connect.</summary>
    public class SshAuthenticationException : Exception
    {
        public SshAuthenticationException(string message, Exception inner) : base(message, inner) { }
    }

    public class PasswordAuthenticationMethod : IDisposable
    {
        internal readonly Renci.SshNet.PasswordAuthenticationMethod inner;
        public PasswordAuthenticationMethod(string username, string password) { inner = new Renci.SshNet.PasswordAuthenticationMethod(username, password); }
        public void Dispose() { inner.Dispose(); }
    }

    public class ConnectionInfo : IDisposable
    {
        internal readonly Renci.SshNet.ConnectionInfo inner;
        private readonly PasswordAuthenticationMethod[] methods;
        public ConnectionInfo(string host, int port, string username, params PasswordAuthenticationMethod[] methods)
        {
            this.methods = methods;
            inner = new Renci.SshNet.ConnectionInfo(host, port, username, methods.Select(m => (Renci.SshNet.AuthenticationMethod)m.inner).ToArray());
        }
        public TimeSpan Timeout { get => inner.Timeout; set => inner.Timeout = value; }
        public void Dispose() { foreach (var m in methods) { m.Dispose(); } }
    }

    internal static class Connecting
    {
        /// <summary>Connects, turning SSH.NET's authentication failure into the host's.</summary>
        internal static void Connect(Renci.SshNet.BaseClient client)
        {
            try { client.Connect(); }
            catch (Renci.SshNet.Common.SshAuthenticationException e) { throw new SshAuthenticationException(e.Message, e); }
        }
    }

    public class SshClient : IDisposable
    {
        private readonly Renci.SshNet.SshClient inner;
        public SshClient(ConnectionInfo info) { inner = new Renci.SshNet.SshClient(info.inner); }
        public SshClient(string host, int port, string username, string password) { inner = new Renci.SshNet.SshClient(host, port, username, password); }
        public bool IsConnected => inner.IsConnected;
        public void Connect() { Connecting.Connect(inner); }
        public void Disconnect() { inner.Disconnect(); }
        public SshCommand CreateCommand(string commandText) { return new SshCommand(inner.CreateCommand(commandText)); }
        public ShellStream CreateShellStream(string terminalName, uint columns, uint rows, uint width, uint height, int bufferSize)
        {
            return new ShellStream(inner.CreateShellStream(terminalName, columns, rows, width, height, bufferSize));
        }
        public void Dispose() { inner.Dispose(); }
    }

    public class SshCommand : IDisposable
    {
        private readonly Renci.SshNet.SshCommand inner;
        internal SshCommand(Renci.SshNet.SshCommand inner) { this.inner = inner; }
        public TimeSpan CommandTimeout { get => inner.CommandTimeout; set => inner.CommandTimeout = value; }
        public string Execute() { return inner.Execute(); }
        public string Error => inner.Error;
        public void Dispose() { inner.Dispose(); }
    }

    public class ShellStream : IDisposable
    {
        private readonly Renci.SshNet.ShellStream inner;
        internal ShellStream(Renci.SshNet.ShellStream inner) { this.inner = inner; }
        public void WriteLine(string line) { inner.WriteLine(line); }
        public void Flush() { inner.Flush(); }
        /// <summary>The text that has arrived so far; empty when none has.</summary>
        public string Read() { return inner.Read(); }
        public void Dispose() { inner.Dispose(); }
    }

    public class SftpClient : IDisposable
    {
        private readonly Renci.SshNet.SftpClient inner;
        public SftpClient(string host, int port, string username, string password) { inner = new Renci.SshNet.SftpClient(host, port, username, password); }
        public bool IsConnected => inner.IsConnected;
        public void Connect() { Connecting.Connect(inner); }
        public void Disconnect() { inner.Disconnect(); }
        public byte[] ReadAllBytes(string path) { return inner.ReadAllBytes(path); }
        public string ReadAllText(string path) { return inner.ReadAllText(path); }
        public SftpFileStream Open(string path, CrestronIO.FileMode mode, CrestronIO.FileAccess access)
        {
            return new SftpFileStream(inner.Open(path, (System.IO.FileMode)mode, (System.IO.FileAccess)access));
        }
        public void GetAttributes(string path)
        {
            try { inner.GetAttributes(path); }
            catch (Renci.SshNet.Common.SftpPathNotFoundException e) { throw new SftpPathNotFoundException(e.Message, e); }
        }
        public void Delete(string path) { inner.Delete(path); }
        public void CreateDirectory(string path) { inner.CreateDirectory(path); }
        public IEnumerable<SftpFile> ListDirectory(string path, Action<int> listCallback)
        {
            return inner.ListDirectory(path, listCallback).Select(f => new SftpFile(f)).ToList();
        }
        public void Dispose() { inner.Dispose(); }
    }
}

namespace Crestron.SimplSharp.Ssh.Common
{
    public class SftpPathNotFoundException : Exception
    {
        public SftpPathNotFoundException(string message, Exception inner) : base(message, inner) { }
    }
}

namespace Crestron.SimplSharp.Ssh.Sftp
{
    public class SftpFile
    {
        private readonly Renci.SshNet.Sftp.ISftpFile inner;
        internal SftpFile(Renci.SshNet.Sftp.ISftpFile inner) { this.inner = inner; }
        public string Name => inner.Name;
        public bool IsDirectory => inner.IsDirectory;
        public void Delete() { inner.Delete(); }
    }

    public class SftpFileStream : IDisposable
    {
        private readonly Renci.SshNet.Sftp.SftpFileStream inner;
        internal SftpFileStream(Renci.SshNet.Sftp.SftpFileStream inner) { this.inner = inner; }
        public void Write(byte[] buffer, int offset, int count) { inner.Write(buffer, offset, count); }
        public void Dispose() { inner.Dispose(); }
    }
}
