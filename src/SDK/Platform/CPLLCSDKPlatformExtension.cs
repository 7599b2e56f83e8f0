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

        /// <summary>
        /// The host's event sink: extension id and event name.
        /// </summary>
        public Action<string, string> onEvent { get; set; }
        /// <summary>
        /// Raised when the extension's definition (actions, events) has been set up.
        /// </summary>
        public Action<IPlatformExtension> onDefinitionChanged;
        protected string _module;
        protected string _name;

        public string Id { get; }
        public CPLLCSDKPlatform Owner { get; }
        public SOLNOTECBaseDevice Device { get; set; }
        public DeviceUxCategory UxCategory { get; set; }
        public CPLLCSDKExtensionSettings Settings { get; } = new CPLLCSDKExtensionSettings();
        /// <summary>
        /// The owner the cores work through, and the entity the host sees: this extension.
        /// </summary>
        public ICPLLCOwner Base { get; protected set; }
        public IPlatformExtension Entity { get; protected set; }
        public bool isTesting { get; protected set; }
        /// <summary>
        /// Actions that report the state they set.
        /// </summary>
        public bool asFeedback { get; protected set; }
        /// <summary>
        /// False until the host grants the licence (onIsLicensed).
        /// </summary>
        public bool isLicensed { get; private set; }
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

        /// <summary>
        /// The host's UI became ready, and its interactive UI asks for an update.
        /// </summary>
        public virtual void onInitialize() { }

        public virtual void onUpdate() { }

        /// <summary>
        /// The host's trigger, by user.
        /// </summary>
        public virtual void Trigger(string user) { }

        public virtual void onIsLicensed() { this.isLicensed = true; }

        public virtual void onLicenseExpired() { this.isLicensed = false; }

        public void raiseEvent(string name) { this.onEvent?.Invoke(this.Id, name); }

        public void RaiseDefinitionChangedEvent() { this.onDefinitionChanged?.Invoke(this); }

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
        /// Withdraws the properties published so far.
        /// </summary>
        protected void removePropertiesUI() { this.nd.clearLive(); }

        /// <summary>
        /// The live text of a switched output.
        /// </summary>
        protected static string stateText(bool isAvailable, bool isOn)
        {
            return !isAvailable ? "Unavailable" : isOn ? "On" : "Off";
        }
    }
}
