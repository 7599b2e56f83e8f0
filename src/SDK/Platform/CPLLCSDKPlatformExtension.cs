using System;
using System.Collections.Generic;
using System.Linq;
using Crestron.DeviceDrivers.EntityModel.Data;
using Crestron.DeviceDrivers.SDK.EntityModel;
using SOLNOTEC.BaseClass;
using SOLNOTEC.SDK.Definitions;
using SOLNOTEC.SDK.Extension;
using SOLNOTEC.SDK.Platform.Interfaces;

namespace SOLNOTEC.SDK.Platform
{
    /// <summary>
    /// The base every paired extension shares: its device, the values the host applied (nd) and
    /// the live values it publishes, its actions, and the configuration pass.
    /// </summary>
    public class CPLLCSDKPlatformExtension : IPlatformExtension, ICPLLCOwner
    {
        /// <summary>
        /// The configuration step that extensions skip.
        /// </summary>
        public const string cBeginStepId = "SDKConfigData";

        /// <summary>
        /// Runs on Dispose.
        /// </summary>
        protected Action disposeWrapper;

        public CPLLCSDKPlatformExtension(CPLLCSDKPlatform owner, string id)
        {
            this.Owner = owner;
            this.Id = id;
        }

        public string Id { get; }
        public CPLLCSDKPlatform Owner { get; }
        public SOLNOTECBaseDevice Device { get; set; }
        public DeviceUxCategory UxCategory { get; set; }
        public CPLLCSDKExtensionData nd { get; } = new CPLLCSDKExtensionData();
        public IDictionary<string, SOLNOTECAction> actions { get; } = new Dictionary<string, SOLNOTECAction>();
        /// <summary>
        /// Item id to message, from the configuration pass under way.
        /// </summary>
        public Dictionary<string, string> eDict { get; } = new Dictionary<string, string>();
        public IReadOnlyDictionary<string, string> liveValues => this.nd.liveValues;
        public IEnumerable<string> actionIds { get { lock (this.actions) { return this.actions.Keys.ToList(); } } }
        public Action<string> onConsole => this.Owner.onConsole;

        public bool execute(string actionId)
        {
            SOLNOTECAction action;
            lock (this.actions) { this.actions.TryGetValue(actionId, out action); }
            action?.onExecuted?.Invoke(actionId, null);
            return action != null;
        }

        public ConfigurationItemErrors applyConfiguration(DataDrivenConfigurationController.ApplyConfigurationAction action, string stepId, IDictionary<string, DriverEntityValue?> values)
        {
            return this.ApplyConfigurationItems(action, stepId, values);
        }

        public void toConsole(string message) { this.Owner.toConsole(message); }

        public void onException(string message, Exception ex) { this.Owner.onException(message, ex); }

        public virtual void updateDevice(SOLNOTECBaseDevice device) { this.Device = device; }

        public virtual void Link() { }

        public virtual void Update() { }

        public void Dispose() { this.disposeWrapper?.Invoke(); }

        /// <summary>
        /// Records the host's values; eDict starts empty.
        /// </summary>
        protected virtual ConfigurationItemErrors ApplyConfigurationItems(DataDrivenConfigurationController.ApplyConfigurationAction action, string stepId, IDictionary<string, DriverEntityValue?> values)
        {
            this.eDict.Clear();
            this.nd.apply(values);
            return this.handleApplyConfigurationItemsReturn();
        }

        protected ConfigurationItemErrors handleApplyConfigurationItemsReturn()
        {
            return this.eDict.Count == 0 ? null : new ConfigurationItemErrors(this.eDict);
        }

        protected void onEnd() { this.Owner.onEnd(); }

        /// <summary>
        /// The live text of a switched output.
        /// </summary>
        protected static string stateText(bool isAvailable, bool isOn)
        {
            return !isAvailable ? "Unavailable" : isOn ? "On" : "Off";
        }
    }
}
