namespace SOLNOTEC.SDK.Definitions
{
    /// <summary>
    /// Module names of the paired extensions.
    /// </summary>
    public static class CPLLCSDKModules
    {
        public const string UX_SWITCH = "CPLLCSDKPairedSwitch";
    }
}
