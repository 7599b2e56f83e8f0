/*
 * Presents a power controller to the host as its native model. At Link the model callback supplies
 * the device, and Update and the bank actions read its banks through controller. Each
 * configuration pass that ends with eDict empty registers four actions per bank and publishes the
 * bank states.
 */
using System;
using System.Collections.Generic;
using Crestron.DeviceDrivers.EntityModel.Data;
using Crestron.DeviceDrivers.SDK.EntityModel;
using SOLNOTEC.BaseClass;
using SOLNOTEC.SDK.Definitions;

namespace SOLNOTEC.SDK.Platform
{
    /// <summary>
    /// A power controller paired as the host's native model. Each power bank N gets the actions
    /// "on-N", "off-N", "toggle-N" and "cycle-N" and publishes "Bank N" (On, Off or Unavailable)
    /// and "Bank N Name"; "Online" is the controller's availability.
    /// </summary>
    public class CPLLCSDKPairedModel : CPLLCSDKPlatformExtension
    {
        /// <summary>
        /// Called at each Link with this extension; its result replaces Device.
        /// </summary>
        private readonly Func<CPLLCSDKPairedModel, SOLNOTECPowerControllerDevice> model;

        /// <param name="model">Gives the device model this extension presents, at each Link.</param>
        public CPLLCSDKPairedModel(CPLLCSDKPlatform owner, SOLNOTECPowerControllerDevice device, DeviceUxCategory category, Func<CPLLCSDKPairedModel, SOLNOTECPowerControllerDevice> model, bool hasNative)
            : base(owner, device.ID)
        {
            this.Device = device;
            this.UxCategory = category;
            this.model = model;
        }

        private SOLNOTECPowerControllerDevice controller => (SOLNOTECPowerControllerDevice)this.Device;

        public override void Link()
        {
            // Runs before the first configuration pass, as the platform's setUp calls Link and
            // then applies a Load pass. Banks and actions therefore come from the model's device.
            this.Device = this.model(this);
        }

        public override void Update()
        {
            foreach (var bank in this.controller.Capabilities.powerBankContainer.banks)
            {
                var label = bank.Capabilities.deviceComponentLabel;
                // Keys come from the bank's label number, so a bank labelled 3 publishes "Bank 3"
                // and "Bank 3 Name".
                this.nd.setLive($"Bank {label.number}", stateText(bank.isAvailable, bank.Capabilities.powerBank.isOn));
                this.nd.setLive($"Bank {label.number} Name", label.text);
            }
            this.nd.setLive("Online", this.controller.isAvailable.ToString());
        }

        protected override ConfigurationItemErrors ApplyConfigurationItems(DataDrivenConfigurationController.ApplyConfigurationAction action, string stepId, IDictionary<string, DriverEntityValue?> values)
        {
            this.onConsole?.Invoke($"[CPLLCSDKPairedModel-{this.Device.Name}] Configuration - {action} for Id {stepId}");
            base.ApplyConfigurationItems(action, stepId, values);
            // Actions and values are set up only when the configuration pass left eDict empty;
            // otherwise only the error return follows.
            if (this.eDict.Count == 0)
            {
                foreach (var bank in this.controller.Capabilities.powerBankContainer.banks)
                {
                    // power is taken once for each bank inside the loop, so each action calls its
                    // own bank. A bank without the matching handler, such as a null onToggle, does
                    // nothing.
                    var power = bank.Capabilities.powerBank;
                    int n = bank.Capabilities.deviceComponentLabel.number;
                    SOLNOTECAction.Do(this, $"on-{n}", $"Bank {n} On").onExecuted = (id, v) => power.onOn?.Invoke();
                    SOLNOTECAction.Do(this, $"off-{n}", $"Bank {n} Off").onExecuted = (id, v) => power.onOff?.Invoke();
                    SOLNOTECAction.Do(this, $"toggle-{n}", $"Bank {n} Toggle").onExecuted = (id, v) => power.onToggle?.Invoke();
                    SOLNOTECAction.Do(this, $"cycle-{n}", $"Bank {n} Cycle").onExecuted = (id, v) => power.onCyclePower?.Invoke();
                }
                // Publishes the banks at once, without waiting for a device update.
                this.Update();
            }
            return this.handleApplyConfigurationItemsReturn();
        }
    }
}
