/*
 * Exercises the SSH and SFTP wrappers against an in-process PduServer, started with Start(0) and
 * reached through its Port. Each test class builds a fresh server in its constructor and disposes
 * it afterwards, so tests share no connection state. Errors reach the tests only through the
 * onException callbacks, which record them in lists that the asserts then count or inspect. The
 * wrappers return false, null or empty values rather than throwing, and the tests check both the
 * return value and the recorded error.
 */
using System;
using System.Collections.Generic;
using System.IO;
using ApcPdu;
using SOLNOTEC.Support;
using Xunit;

namespace Tests
{
    public class SshTests : IDisposable
    {
        private readonly PduServer pdu = new PduServer(4);
        private readonly List<Exception> errors = new List<Exception>();

        public SshTests() { pdu.Start(0); }

        public void Dispose() { pdu.Dispose(); }

        /// <summary>
        /// Connects as user apc. A wrong password leaves the wrapper disconnected instead of
        /// throwing, so callers must check isConnected and the errors list.
        /// </summary>
        private SOLNOTECSsh Connected(string password = "apc")
        {
            var ssh = new SOLNOTECSsh { ConnectTimeout = 5, onException = (m, e) => errors.Add(e) };
            ssh.Connect("127.0.0.1", pdu.Port, "apc", password);
            return ssh;
        }

        [Fact]
        public void WrongPasswordGivesFalseAndReportsTheAuthenticationException()
        {
            using var ssh = Connected("wrong");
            Assert.False(ssh.isConnected);
            Assert.IsType<Crestron.SimplSharp.Ssh.SshAuthenticationException>(Assert.Single(errors));
        }

        [Fact]
        public void CommandRunsOneCommand()
        {
            using var ssh = Connected();
            // The recorded errors are joined into the failure message, so a failed connect shows
            // its cause.
            Assert.True(ssh.isConnected, string.Join("\n", errors));
            Assert.Equal("OK E000\n", ssh.Command("olon 2"));
            Assert.True(pdu.IsOn(2));
        }

        [Fact]
        public void ShellExpectKeepsTheRestForRead()
        {
            using var ssh = Connected();
            Assert.True(ssh.OpenShell());
            // Expect returns the text consumed from the start of the buffered output through the
            // match, so the returned prompt ends with the pattern.
            Assert.EndsWith("User Name :", ssh.Expect("User Name :", 5000));
            Assert.EndsWith("Command", ssh.Expect("Command", 5000));
            ssh.Write("bogus");
            // The pattern is a regular expression. Only the text through E101 is consumed, and the
            // rest of the reply stays buffered.
            Assert.Equal("OK E101", ssh.Expect("E\\d+", 5000));
            // Gives the rest of the reply time to arrive before Read drains whatever is still
            // buffered.
            System.Threading.Thread.Sleep(300);
            Assert.Equal(" Command not found\napc>", ssh.Read());
            // When nothing matches within 200 ms, Expect yields null.
            Assert.Null(ssh.Expect("never", 200));
        }

        [Fact]
        public void CallsBeforeConnectReportAndReturnDefaults()
        {
            // No Connect here. Each call made before connecting reports one exception and returns
            // its default: an empty string or false.
            var ssh = new SOLNOTECSsh { onException = (m, e) => errors.Add(e) };
            Assert.Equal(string.Empty, ssh.Command("ostatus"));
            Assert.False(ssh.OpenShell());
            Assert.Equal(2, errors.Count);
        }
    }
}

namespace Tests
{
    public class SftpTests : IDisposable
    {
        private readonly PduServer pdu = new PduServer(1);
        private readonly string root = Path.Combine(Path.GetTempPath(), "sftp-" + Guid.NewGuid().ToString("N"));
        private readonly SOLNOTECSftp sftp = new SOLNOTECSftp();
        private readonly List<string> failures = new List<string>();

        /// <summary>
        /// Connects once per test, so a failed connect fails every test in the class.
        /// </summary>
        public SftpTests()
        {
            pdu.Start(0);
            Directory.CreateDirectory(root);
            sftp.onException = (m, e) => failures.Add(m);
            Assert.True(sftp.Connect("127.0.0.1", pdu.Port, "apc", "apc"));
        }

        public void Dispose()
        {
            sftp.Dispose();
            pdu.Dispose();
            // The recursive delete removes whatever the SFTP calls left behind, after the server
            // has been disposed.
            Directory.Delete(root, true);
        }

        [Fact]
        public void FilesGoUpAndComeBack()
        {
            string local = Path.Combine(root, "local.bin");
            File.WriteAllBytes(local, new byte[] { 1, 2, 3 });
            // Remote paths name files in the local temp directory, so the server side and the File
            // APIs see the same files.
            sftp.Upload(local, root + "/remote.bin");
            sftp.Download(root + "/remote.bin", root + "/back.bin");
            Assert.Equal(new byte[] { 1, 2, 3 }, File.ReadAllBytes(root + "/back.bin"));
            sftp.PutText(root + "/a.txt", "text");
            Assert.Equal("text", sftp.GetText(root + "/a.txt"));
            Assert.Empty(failures);
        }

        [Fact]
        public void DirectoriesAreMadeListedAndEmptied()
        {
            Assert.True(sftp.CreateDirectory(root + "/x/y"));
            foreach (var name in new[] { "00", "ro", "keep" }) { sftp.PutText(root + "/x/" + name, name); }
            var listed = sftp.Directory(root + "/x");
            listed.Sort();
            Assert.Equal(new[] { ".", "..", "keep", "y" }, listed);
            sftp.Delete(root + "/x/keep");
            // Deleting a missing file records no failure, as the Assert.Empty below shows.
            sftp.Delete(root + "/x/missing");
            Assert.False(File.Exists(root + "/x/keep"));
            // DeleteAll removes the files in x but keeps the subdirectory y.
            sftp.DeleteAll(root + "/x");
            // GetFileSystemEntries returns full paths, so PathNameComparer matches entries by file
            // name only.
            Assert.Equal(new[] { "y" }, Directory.GetFileSystemEntries(root + "/x"), new PathNameComparer());
            Assert.Empty(failures);
        }

        [Fact]
        public void FailuresAreReportedNotThrown()
        {
            // Each failing call reports one message and returns an empty result instead of
            // throwing.
            Assert.Equal(string.Empty, sftp.GetText(root + "/missing.txt"));
            Assert.Empty(sftp.Directory(root + "/missing"));
            Assert.Equal(2, failures.Count);
            // A fresh instance with no onException handler still returns false on a bad password.
            Assert.False(new SOLNOTECSftp().Connect("127.0.0.1", pdu.Port, "apc", "wrong"));
        }

        private sealed class PathNameComparer : IEqualityComparer<string>
        {
            public bool Equals(string a, string b) { return Path.GetFileName(a) == Path.GetFileName(b); }
            public int GetHashCode(string s) { return Path.GetFileName(s).GetHashCode(); }
        }
    }
}
