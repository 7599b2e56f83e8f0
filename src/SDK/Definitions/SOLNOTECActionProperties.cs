using SOLNOTEC.SDK.Platform;

namespace SOLNOTEC.SDK.Definitions
{
    public static class SOLNOTECActionProperties
    {
        /// <summary>
        /// The configuration step that extensions skip.
        /// </summary>
        public const string SDKConfigData = CPLLCSDKPlatformExtension.cBeginStepId;
    }
}
