using System.Collections.Generic;
using SOLNOTEC.SDK.Definitions;
using SOLNOTEC.SDK.Platform;

namespace SOLNOTEC.SDK.Extension
{
    /// <summary>
    /// What a core works through: the extension's settings, its host values and live values, its
    /// actions (SOLNOTECAction.Do registers them here) and its events.
    /// </summary>
    public interface ICPLLCOwner
    {
        IDictionary<string, SOLNOTECAction> actions { get; }
        CPLLCSDKExtensionSettings Settings { get; }
        CPLLCSDKExtensionData nd { get; }
        void raiseEvent(string name);
    }
}
