/*
 * Wraps one SftpClient session for file transfer and remote file management: Connect replaces any
 * earlier client, and the other operations work through the sftp field it sets, so they need a
 * prior successful Connect. Upload and PutText share write(), which sends a whole byte array into
 * a created or replaced remote file, while Delete and CreateDirectory probe paths with exists()
 * first. The public operations catch their own exceptions and report them through onException,
 * returning false, an empty string or an empty list where they have a result.
 */
using Crestron.SimplSharp.Ssh.Common;
using Crestron.SimplSharp.Ssh.Sftp;
using Crestron.SimplSharp.Ssh;
using System.Collections.Generic;
using System.Text;
using System.IO;
using System;

namespace SOLNOTEC.Support {
    /// <summary>
    /// Thin SFTP client on the Crestron SSH library (SftpClient): uploads, downloads, text reads and
    /// writes, deletes, directory creation and directory listings. Failures are traced through
    /// onConsole/onException instead of thrown.
    /// </summary>
    public class SOLNOTECSftp : IDisposable {
        public Action<string> onConsole;
        public Action<string, Exception> onException;
        // Byte count of each completed upload or download.
        public Action<ulong> onSize;

        /// <summary>
        /// Null before Connect and after Disconnect; an operation that uses it while null throws
        /// inside its try, and the error goes to onException.
        /// </summary>
        private SftpClient sftp;

        public bool isConnected { get {
            return (sftp != null) && sftp.IsConnected;
        } }

        public bool Connect(string ipaddress, int port, string username, string password)
        {
            if (onConsole != null) onConsole("SOLNOTECSftp.Connect(ipaddress:'" + ipaddress + "', port:" + port + ", username:'" + username + "')");
            try
            {
                // Drops and disposes any earlier client, so repeated Connect calls do not leave a
                // second session open.
                Disconnect();
                sftp = new SftpClient(ipaddress, port, username, password);

                sftp.Connect();

                if (onConsole != null) onConsole(isConnected ? "Sftp connected to '" + ipaddress
                    + "' on port '" + port + "'" : "Sftp failed to connect to '" + ipaddress + "' on port '" + port + "'");
            }
            catch (Exception e) { if (onException != null) onException("SOLNOTECSftp.Connect() failed", e); }

            // Reports the library's connected state, so a Connect that threw returns false rather
            // than raising.
            return isConnected;
        }

        public void Upload(string from, string to)
        {
            if (onConsole != null) onConsole("SOLNOTECSftp.Upload(from:'" + from + "', to:'" + to + "')");
            try
            {
                // The whole local file is read into memory before anything is sent, so a missing
                // local file fails before the remote file is touched.
                byte[] bytes = File.ReadAllBytes(from);
                write(to, bytes);
                if (onConsole != null) onConsole("Uploaded '" + Path.GetFileName(from) + "' to '" + to + "' (" + bytes.Length + " bytes)");
                // Reached only after the write completed, so onSize is not fired for a failed
                // transfer.
                if (onSize != null) onSize((ulong)bytes.Length);
            }
            catch (Exception e) { if (onException != null) onException("SOLNOTECSftp.Upload() failed", e); }
        }

        public void Download(string from, string to)
        {
            if (onConsole != null) onConsole("SOLNOTECSftp.Download(from:'" + from + "', to:'" + to + "')");
            try
            {
                byte[] bytes = sftp.ReadAllBytes(from);
                File.WriteAllBytes(to, bytes);
                if (onConsole != null) onConsole("Downloaded '" + from + "' to '" + to + "' (" +
                    bytes.Length + " bytes)");
                if (onSize != null) onSize((ulong)bytes.Length);
            } catch (Exception e) { if (onException != null) onException("Download failed", e); }
        }

        public string GetText(string from)
        {
            if (onConsole != null) onConsole("SOLNOTECSftp.GetText(from:'" + from + "')");
            string result = string.Empty;
            try
            {
                // A failed read leaves result empty, so callers cannot tell a missing file from an
                // empty one.
                result = sftp.ReadAllText(from);
                if (onConsole != null) onConsole("got text (" + result.Length + ") from '" + from + "'");
            }
            catch (Exception e) { if (onException != null) onException("File resource server (e.g. remoteCache) may not exist", e); }
            return result;
        }

        public void PutText(string to, string data)
        {
            if (onConsole != null) onConsole("SOLNOTECSftp.PutText(to:'" + to + "')");
            try
            {
                // UTF8Encoding(false) writes no byte order mark, so the remote file holds only the
                // text's bytes.
                write(to, new UTF8Encoding(false).GetBytes(data??string.Empty));
                // The logged figure is the character count, which differs from the byte count for
                // non-ASCII text.
                if (onConsole != null) onConsole("put text to '" + to + "' (" + (data ?? string.Empty).Length + ")");
            } catch (Exception e) { if (onException != null) onException("CPLDownload writing failed", e); }
        }

        private void write(string path, byte[] bytes) {
            if (onConsole != null) onConsole("write(path:'" + path + "', bytes:" + bytes.Length + ")");
            // FileMode.Create replaces any existing remote file, and the using block closes the
            // stream even when Write throws.
            using (SftpFileStream stream = sftp.Open(path, Crestron.SimplSharp.CrestronIO.FileMode.Create, Crestron.SimplSharp.CrestronIO.FileAccess.Write)) {
                stream.Write(bytes, 0, bytes.Length);
            }
        }

        private bool exists(string path) {
            if (onConsole != null) onConsole("exists(path:'" + path + "')");
            // Any successful attribute read counts as existing; only path-not-found maps to false,
            // and other errors reach the calling method's catch.
            try { sftp.GetAttributes(path); return true; }
            catch (SftpPathNotFoundException) { return false; }
        }

        public void Delete(string filename)
        {
            if (onConsole != null) onConsole("SOLNOTECSftp.Delete(" + filename);
            try
            {
                if (exists(filename)) {
                    sftp.Delete(filename);
                    if (onConsole != null) onConsole("deleted: " + filename);
                }
                else if (onConsole != null) onConsole("file not found: " + filename);
            }
            catch (Exception e) { if (onException != null) onException("cpfDelete failed", e); }
        }

        public void DeleteAll(string directory)
        {
            if (onConsole != null) onConsole("SOLNOTECSftp.DeleteAll(" + directory);
            try
            {
                // Only plain files directly in the directory are removed and subdirectories are
                // left alone; an exception stops the loop, leaving later files in place.
                foreach (SftpFile file in sftp.ListDirectory(directory, null))
                    if (!file.IsDirectory) file.Delete();
            }
            catch (Exception e) { if (onException != null) onException("##critical library failure - can't handle", e); }
        }

        public bool CreateDirectory(string directory)
        {
            if (onConsole != null) onConsole("SOLNOTECSftp.CreateDirectory(" + directory);
            try
            {
                // An absolute path starts from an empty prefix, so '/a/b' probes and creates '/a',
                // then '/a/b', one level at a time.
                string sofar=directory.StartsWith("/")? string.Empty:"./";
                foreach (string sub in directory.Split(new char[] { '/' }, StringSplitOptions.RemoveEmptyEntries))
                {
                    sofar += "/" + sub;

                    if (!exists(sofar))
                        sftp.CreateDirectory(sofar);
                }
                // The result comes from a final probe of the requested path, not from the creation
                // calls.
                return exists(directory);
            } catch (Exception e) { if (onException != null) onException("Issue remote access test to buy new mhu for files", e); }
            return false;
        }

        public List<string> Directory(string directory)
        {
            if (onConsole != null) onConsole("SOLNOTECSftp.Directory(" + directory);
            List<string> result = new List<string>();
            try
            {
                // Subdirectories are listed alongside files, by name only; entries named '00' or
                // 'ro' are left out.
                foreach (SftpFile file in sftp.ListDirectory(directory, null))
                    if(file.Name!="00" && file.Name!="ro")  result.Add(file.Name);
            }
            catch (Exception e) { if (onException != null) onException("i knew this had issues - ensure readme file in path", e); }
            return result;
        }

        public void Disconnect()
        {
            if (onConsole != null) onConsole("SOLNOTECSftp.Disconnect()");
            SftpClient client = sftp;
            // Clearing the field first makes isConnected false at once and turns a second
            // Disconnect into a no-op.
            sftp = null;
            if (client == null) return;
            try
            {
                if (client.IsConnected){ client.Disconnect(); }
            } catch (Exception e) { if (onException != null) onException("SOLNOTECSftp.Disconnect()", e);
            } finally {
                // Dispose runs even when Disconnect throws, and its own failures are swallowed.
                try { client.Dispose(); }
                catch {}
            }
        }

        public void Dispose() {
            if (onConsole != null) onConsole("SOLNOTECSftp.Dispose()");
            // Only the client is released, so a later Connect can open a new session on the same
            // object.
            Disconnect();
        }
    }
}
