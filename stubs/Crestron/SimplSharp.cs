// Stand-in for the host's Crestron.SimplSharp console, error log and file enums: writes to the
// process console.
using System;

namespace Crestron.SimplSharp
{
    public static class CrestronConsole
    {
        public static void PrintLine(string text) { Console.WriteLine(text); }
    }

    public static class ErrorLog
    {
        public static void Warn(string message) { Console.WriteLine("Warning: " + message); }
        public static void Exception(string message, System.Exception ex) { Console.WriteLine("Exception: " + message + " " + ex); }
    }
}

namespace Crestron.SimplSharp.CrestronIO
{
    // Values as System.IO's, so the SFTP wrapper can cast them.
    public enum FileMode { Create = 2 }
    public enum FileAccess { Write = 2 }
}
