namespace SOLNOTEC.SDK.Platform
{
    using System.Collections.Generic;

    using SOLNOTEC.BaseClass;
    using SOLNOTEC.SDK.Device;
    using SOLNOTEC.SDK.Definitions;
    using SOLNOTEC.Support;

    using Crestron.DeviceDrivers.EntityModel.Data;
    using Crestron.DeviceDrivers.SDK.EntityModel;

    /// <summary>
    /// Represents an SDK paired button.
    /// </summary>
    public class CPLLCSDKPairedButton : CPLLCSDKPlatformExtension
    {
        private SOLNOTECButtonDevice _device = null;
        private CPLLCSDKDeviceButton _core = null;

        /// <summary>
        /// device must not be null, because device.ID is read for the base constructor before this
        /// body runs.
        /// </summary>
        public CPLLCSDKPairedButton(CPLLCSDKPlatform owner, SOLNOTECButtonDevice device, bool testing = false) : base(owner, device.ID)
        {
            Device = device;
            _device = device;

            Base = this;
            Entity = this;
            disposeWrapper = disposeCore;
            _module = nameof(CPLLCSDKPairedButton);

            isTesting = testing;
            Settings.isTesting = testing;
            // The button is presented under the Sensor UX category.
            UxCategory = DeviceUxCategory.Sensor;

            // prepare the extensions settings
            Settings.ui = "None";
            Settings.isDevice = true;
            // A coverType already present in Settings is kept. Only an empty one becomes "None",
            // and textClose copies whichever value results.
            Settings.coverType = string.IsNullOrEmpty(Settings.coverType) ? "None" : Settings.coverType;
            Settings.textClose = Settings.coverType;

            Settings.promptScreen = true;
            Settings.promptClick = false;
            Settings.promptFields = false;
            Settings.promptPin = false;
            Settings.promptAuto = false;
            Settings.promptFeedback = false;
            Settings.promptTileOnly = false;
            Settings.promptPolling = false;
            Settings.promptIcons = false;

            Settings.defClick = true;
            Settings.defFeedback = false;
            Settings.defHome = false;
            Settings.defRoom = true;
            Settings.defTileOnly = true;

            Settings.defAuto = "Disabled";

            Settings.hasActions = true;
            Settings.hasEvents = true;
            Settings.hasClick = true;
            Settings.hasTileOnly = true;
            Settings.hasPin = false;

            // Settings are filled first because the core receives this instance, and its
            // attributes and properties are established from it.
            _core = new CPLLCSDKDeviceButton(Base, _device);

            // establish common device attributes
            _core.establishAttributes(this.ApplyConfigurationItems);
            // establish properties
            _core.establishProperties();
        }

        /// <summary>
        /// Return a label; given a common ToString, helpful for logging
        /// </summary>
        public override string ToString()
        {
            return $"Paired SDK > {_device.Name}";
        }

        /// <summary>
        /// Update the device that is expected to be returned
        /// </summary>
        /// <remarks>
        /// Facilitates late binding of the device
        /// </remarks>
        public override void updateDevice(SOLNOTECBaseDevice device)
        {
            onConsole?.Invoke($"Paired SDK > {_device.Name} > updateDevice()");

            _device = (SOLNOTECButtonDevice)device;
            // Device and the core follow the new device, as the constructor sets them.
            Device = device;
            _core = new CPLLCSDKDeviceButton(Base, _device);
        }

        /// <summary>
        /// Triggered when linking a device
        /// </summary>
        /// <remarks>
        /// Setup Device and Subscribe to events if any here
        /// </remarks>
        public override void Link()
        {
            onConsole?.Invoke($"Paired SDK > {_device.Name} > Link() isTesting={isTesting}");

            _name = _device.Name;

            // link the core
            _core.onConsole = this.toConsole;
            _core.onException = this.onException;
            _core.Link();
        }

        public override void Trigger(string user)
        {
            onConsole?.Invoke($"Paired SDK > {_device.Name} > Trigger() user={user}");

            // user is only logged. The core trigger is not told who triggered it.
            _core.triggerEvent();
        }

        /// <summary>
        /// Method handles events from the core instance.
        /// </summary>
        /// <remarks>
        /// This method consumes events from the core instance.
        /// </remarks>
        protected override ConfigurationItemErrors ApplyConfigurationItems(DataDrivenConfigurationController.ApplyConfigurationAction action, string stepId, IDictionary<string, DriverEntityValue?> values)
        {
            onConsole?.Invoke($"Paired SDK > {_device.Name} > ApplyConfigurationItems() action={action} stepId={stepId}");
            if (stepId == CPLLCSDKPlatformExtension.cBeginStepId) return null;

            // complete configuration items
            base.ApplyConfigurationItems(action, stepId, values);

            // apply settings
            if (eDict.Count == 0)
            {
                // retrieve attributes from core
                _core.RetrieveAttributes();

                // establish actions, events
                _core.establishActions();
                _core.establishEvents();

                // handle core initialization
                _core.handleInitialization();

                // raise definition changed event
                RaiseDefinitionChangedEvent();

                onEnd();

                // run feedback on device
                if (_device.hasPolling)
                {
                    _device.pollingUpdate();
                }
            }

            // return handler
            return handleApplyConfigurationItemsReturn();
        }

        /// <summary>
        /// When UX ready; update the UI with feedback, if present
        /// </summary>
        public override void onInitialize()
        {
            _core.updateUIInitialize();
        }

        /// <summary>
        /// When UX ready; update the UI with feedback, if present
        /// </summary>
        public override void onUpdate()
        {
            _core.updateUI();
        }

        /// <summary>
        /// Assigned to disposeWrapper in the constructor, so the core is released through the
        /// base's disposal path. It tolerates a null core.
        /// </summary>
        private void disposeCore()
        {
            _core?.Dispose();
        }
    }
}
