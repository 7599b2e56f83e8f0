using SOLNOTEC.BaseClass;
using SOLNOTEC.SDK.Extension;

namespace SOLNOTEC.SDK.Device
{
    /// <summary>
    /// The core of a shade paired natively over a cover device: it publishes the cover's state;
    /// a granted licence publishes it at once.
    /// </summary>
    public class CPLLCSDKDeviceShade : CPLLCSDKDeviceTriState
    {
        public CPLLCSDKDeviceShade(ICPLLCOwner owner, SOLNOTECCoverDevice device) : base(owner, device)
        {
        }

        /// <summary>
        /// The shade has a position setting.
        /// </summary>
        public bool hasPosition { get; set; }

        public void licenseStateChanged(bool licensed)
        {
            this.onConsole?.Invoke($"CPLLCSDKDeviceShade licensed {licensed}");
            if (licensed) { this.update(); }
        }
    }
}
