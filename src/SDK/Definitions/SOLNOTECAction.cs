using System;
using System.Collections.Generic;
using Crestron.DeviceDrivers.EntityModel.Data;
using SOLNOTEC.SDK.Extension;

namespace SOLNOTEC.SDK.Definitions
{
    /// <summary>
    /// An action the host can run on an extension, by id. onExecuted receives the id and the
    /// host's values, if any.
    /// </summary>
    public class SOLNOTECAction
    {
        public Action<string, IDictionary<string, DriverEntityValue?>> onExecuted;
        private SOLNOTECAction() { }
        /// <summary>
        /// Registers an action with owner, replacing one of the same id.
        /// </summary>
        public static SOLNOTECAction Do(ICPLLCOwner owner, string id, string label)
        {
            var action = new SOLNOTECAction();
            lock (owner.actions) { owner.actions[id] = action; }
            return action;
        }
        public static void Remove(ICPLLCOwner owner, string id)
        {
            lock (owner.actions) { owner.actions.Remove(id); }
        }
    }
}
