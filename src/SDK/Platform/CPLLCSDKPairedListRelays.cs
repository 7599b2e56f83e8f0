using System.Collections.Generic;
using Crestron.DeviceDrivers.EntityModel.Data;
using Crestron.DeviceDrivers.SDK.EntityModel;
using SOLNOTEC.BaseClass;
using SOLNOTEC.SDK.Definitions;

namespace SOLNOTEC.SDK.Platform
{
    /// <summary>
    /// A device paired as a list of relays in numbered slots. Each relay set in a slot gets on and
    /// off actions ("on-N", "off-N") and publishes "{item} N" (On, Off or Unavailable) and
    /// "{item} N Name"; "Online" is the device's availability.
    /// </summary>
    public class CPLLCSDKPairedListRelays : CPLLCSDKPlatformExtension
    {
        private readonly string item;
        private readonly SOLNOTECRelayDevice[] relays;
        private readonly string[] names;

        public CPLLCSDKPairedListRelays(CPLLCSDKPlatform owner, SOLNOTECBaseDevice device, string item, int count, bool hasNative, string ui, bool hasNames)
            : base(owner, device.ID)
        {
            this.Device = device;
            this.item = item;
            this.relays = new SOLNOTECRelayDevice[count];
            this.names = new string[count];
        }

        /// <summary>
        /// Puts relay in slot index; the first relay of a slot registers the slot's actions.
        /// </summary>
        public void setRelay(int index, SOLNOTECRelayDevice relay)
        {
            bool added;
            lock (this.relays)
            {
                added = this.relays[index] == null;
                this.relays[index] = relay;
            }
            if (!added) { return; }
            int n = index + 1;
            SOLNOTECAction.Do(this, $"on-{n}", $"{this.item} {n} On").onExecuted = (id, values) => this.relays[index].setOpen();
            SOLNOTECAction.Do(this, $"off-{n}", $"{this.item} {n} Off").onExecuted = (id, values) => this.relays[index].setClose();
        }

        /// <summary>
        /// True when the name of slot index changed.
        /// </summary>
        public bool setDeviceName(int index, string name)
        {
            lock (this.names)
            {
                if (this.names[index] == name) { return false; }
                this.names[index] = name;
                return true;
            }
        }

        public void refreshNames()
        {
            lock (this.names)
            {
                for (int i = 0; i < this.names.Length; ++i)
                {
                    if (this.names[i] != null) { this.nd.setLive($"{this.item} {i + 1} Name", this.names[i]); }
                }
            }
        }

        public override void Update()
        {
            lock (this.relays)
            {
                for (int i = 0; i < this.relays.Length; ++i)
                {
                    var relay = this.relays[i];
                    if (relay != null) { this.nd.setLive($"{this.item} {i + 1}", stateText(relay.isAvailable, relay.isOn)); }
                }
            }
            this.nd.setLive("Online", this.Device.isAvailable.ToString());
        }

        protected override ConfigurationItemErrors ApplyConfigurationItems(DataDrivenConfigurationController.ApplyConfigurationAction action, string stepId, IDictionary<string, DriverEntityValue?> values)
        {
            this.onConsole?.Invoke($"[CPLLCSDKPairedListRelays-{this.Device.Name}] Configuration - {action} for Id {stepId}");
            base.ApplyConfigurationItems(action, stepId, values);
            if (this.eDict.Count == 0)
            {
                this.refreshNames();
                this.Update();
            }
            return this.handleApplyConfigurationItemsReturn();
        }
    }
}
