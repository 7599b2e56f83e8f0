using System;
using System.Collections.Generic;
using Crestron.DeviceDrivers.EntityModel.Data;
using Crestron.DeviceDrivers.SDK.EntityModel;
using SOLNOTEC.SDK.Definitions;
using SOLNOTEC.SDK.Extension;

namespace SOLNOTEC.SDK.Device
{
    /// <summary>
    /// The base of the cores that carry a paired extension's device: actions that call the
    /// device, the state published as a live value ("State") with the Settings texts, and events
    /// raised on state changes and through deviceEvent.
    /// </summary>
    public class CPLLCSDKDeviceCore
    {
        public const string StateKey = "State";
        public Action<string> onConsole;
        public Action<string, Exception> onException;
        protected readonly ICPLLCOwner owner;
        private readonly List<string> events = new List<string>();
        private readonly HashSet<string> actionIds = new HashSet<string>();
        private string state;

        public CPLLCSDKDeviceCore(ICPLLCOwner owner)
        {
            this.owner = owner;
        }

        /// <summary>
        /// Hooks of the configuration pass, in the order the extensions call them.
        /// </summary>
        public void establishAttributes(Func<DataDrivenConfigurationController.ApplyConfigurationAction, string, IDictionary<string, DriverEntityValue?>, ConfigurationItemErrors> apply)
        {
            this.onConsole?.Invoke($"{this.GetType().Name} establishAttributes");
        }

        public void establishProperties() { this.onConsole?.Invoke($"{this.GetType().Name} establishProperties"); }

        public void Link() { this.onConsole?.Invoke($"{this.GetType().Name} Link"); }

        public virtual void RetrieveAttributes() { this.onConsole?.Invoke($"{this.GetType().Name} RetrieveAttributes"); }

        public void handleInitialization() { this.onConsole?.Invoke($"{this.GetType().Name} handleInitialization"); }

        public virtual void establishActions() { }

        /// <summary>
        /// With Settings.hasEvents, the core's events are its state texts.
        /// </summary>
        public void establishEvents()
        {
            if (!this.owner.Settings.hasEvents) { return; }
            lock (this.events)
            {
                this.events.Clear();
                this.events.AddRange(this.eventNames());
            }
        }

        /// <summary>
        /// Raises the named event of this core; false when it has none of that name.
        /// </summary>
        public bool deviceEvent(string name)
        {
            lock (this.events) { if (!this.events.Contains(name)) { return false; } }
            this.owner.raiseEvent(name);
            return true;
        }

        public virtual void update() { }

        public void Update() { this.update(); }

        public void updateUI() { this.update(); }

        public void updateUIInitialize() { this.update(); }

        /// <summary>
        /// Withdraws the core's actions.
        /// </summary>
        public void Dispose()
        {
            foreach (var id in this.actionIds) { SOLNOTECAction.Remove(this.owner, id); }
        }

        protected virtual IEnumerable<string> eventNames() { return new string[0]; }

        protected void addAction(string id, string label, Action run)
        {
            this.actionIds.Add(id);
            SOLNOTECAction.Do(this.owner, id, label).onExecuted = (actionId, values) =>
            {
                try { run(); }
                catch (Exception ex) { this.onException?.Invoke($"{this.GetType().Name} {actionId}", ex); }
            };
        }

        /// <summary>
        /// With Settings.hasActions, the actions "on" and "off".
        /// </summary>
        protected void addOnOff(Action on, Action off)
        {
            if (!this.owner.Settings.hasActions) { return; }
            this.addAction("on", "On", on);
            this.addAction("off", "Off", off);
        }

        /// <summary>
        /// Publishes the state text; a change from an earlier one raises its event.
        /// </summary>
        protected void publish(string text)
        {
            this.owner.nd.setLive(StateKey, text);
            string before = this.state;
            this.state = text;
            if (before != null && before != text) { this.deviceEvent(text); }
        }
    }
}
