using SOLNOTEC.Support;
using System;

namespace SOLNOTEC.License
{
    /// <summary>
    /// Where the debug flag files are looked for: the SOLNOTEC_DEBUG_DIRECTORY setting, else the
    /// data folder.
    /// </summary>
    public static class SOLNOTECDebugFiles
    {
        public static string debugDir = Environment.GetEnvironmentVariable("SOLNOTEC_DEBUG_DIRECTORY") ?? SOLNOTECPolling.FILE_DIRECTORY;

        /// <summary>
        /// The flag file shared by every driver.
        /// </summary>
        public static string debugBaseFilename = "SOLNOTECDebug";
    }
}
