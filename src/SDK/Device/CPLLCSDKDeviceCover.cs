using SOLNOTEC.BaseClass;
using SOLNOTEC.SDK.Extension;

namespace SOLNOTEC.SDK.Device
{
    /// <summary>
    /// The core of a cover presented as an entry (door lock): its open and close actions and its
    /// state, as a tri-state core.
    /// </summary>
    public class CPLLCSDKDeviceCover : CPLLCSDKDeviceTriState
    {
        public CPLLCSDKDeviceCover(ICPLLCOwner owner, SOLNOTECCoverDevice device) : base(owner, device)
        {
        }
    }
}
