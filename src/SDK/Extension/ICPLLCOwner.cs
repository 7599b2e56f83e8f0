using System.Collections.Generic;
using SOLNOTEC.SDK.Definitions;

namespace SOLNOTEC.SDK.Extension
{
    /// <summary>
    /// What owns actions: SOLNOTECAction.Do registers them here, and the host runs them by id.
    /// </summary>
    public interface ICPLLCOwner
    {
        IDictionary<string, SOLNOTECAction> actions { get; }
    }
}
