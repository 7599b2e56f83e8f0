namespace SOLNOTEC.SDK.Platform
{
    using System;
    using System.Collections.Generic;

    using SOLNOTEC.BaseClass;
    using SOLNOTEC.SDK.Device;
    using SOLNOTEC.SDK.Definitions;
    using SOLNOTEC.Support;

    using Crestron.DeviceDrivers.EntityModel.Data;
    using Crestron.DeviceDrivers.SDK.EntityModel;

    /// <summary>
    /// Represents an SDK paired cover, the device object, and the attributes that are presented by the driver.
    /// </summary>
    /// <remarks>
    /// This object exposes the SOLNOTECTriStateDevice, configures the associated UI, defines supported actions and events,
    /// and coordinates device/state handling for open/close/stop operations.
    /// </remarks>
    public class CPLLCSDKPairedCover : CPLLCSDKPlatformExtension
    {
        /// <summary>
        /// The tri-state device is driven through its core for open, close and stop. Curtains
        /// differ from shades only in the settings below.
        /// </summary>
        private SOLNOTECTriStateDevice _device = null;
        private CPLLCSDKDeviceTriState _core = null;

        public CPLLCSDKPairedCover(CPLLCSDKPlatform owner, SOLNOTECTriStateDevice device, bool testing = false) : base(owner, device.ID)
        {
            Device = device;
            _device = device;

            Base = this;
            Entity = this;
            disposeWrapper = disposeCore;
            _module = nameof(CPLLCSDKPairedCover);

            isTesting = testing;
            Settings.isTesting = testing;
            // Curtains also use the Shade UX category; only their settings differ.
            UxCategory = DeviceUxCategory.Shade;

            // prepare the extensions settings
            Settings.ui = nameof(DeviceUi.TriState);
            Settings.isDevice = true;
            Settings.hasAuto = true;

            // Shade defaults. The curtain branch below overrides the type, title and close/open
            // icons, and leaves the stop icon and all texts unchanged.
            Settings.coverType = "Unknown";
            Settings.uiTitle = "Group";

            Settings.iconClose = "Caron_RollerShades_c3ec7f";
            Settings.textClose = "Already Closed";
            Settings.uiClose = "Action Closed Event";
            Settings.uiCloseFeedback = "Action Closed Feedback";
            Settings.uiClosing = "State Closing Feedback";
            Settings.hasClose = true;

            Settings.iconStop = "Caron_RollerShades_4694e3";
            Settings.textStop = "Already Stopped";
            Settings.uiStop = "Action Stopped Event";

            Settings.uiOpening = "State Opening Feedback";
            Settings.iconOpen = "Caron_RollerShades_c2093d";
            Settings.textOpen = "Already Opened";
            Settings.uiOpen = "Action Opened Event";
            Settings.uiOpenFeedback = "Action Opened Feedback";
            Settings.hasOpen = true;

            // Only a SOLNOTECCoverDevice reports a category; any other tri-state device is treated
            // as a shade.
            if (((device as SOLNOTECCoverDevice)?.Category ?? SOLNOTECCoverCat.shade) == SOLNOTECCoverCat.curtain)
            {
                Settings.coverType = "Curtain";
                Settings.uiTitle = "Curtain Drapery";

                Settings.iconClose = "Caron_Window_b7a130";
                Settings.iconOpen = "Caron_Window_2cf870";
            }

            Settings.uiAutoMinutes = "State Auto Timing";
            Settings.uiAutoSeconds = "State Auto Timing Feedback";

            Settings.promptFields = true;
            Settings.promptAuto = true;
            Settings.promptAutoSeconds = true;
            // The stop prompt is offered only when the device reports hasStop.
            Settings.promptStop = device.hasStop;
            Settings.promptIcons = true;

            Settings.defAuto = "Never";

            // The core is created after Settings is complete, since it receives this instance.
            _core = new CPLLCSDKDeviceTriState(Base, _device);

            // establish common device attributes
            _core.establishAttributes(this.ApplyConfigurationItems);
            // establish properties
            _core.establishProperties();
        }

        /// <summary>
        /// Return a label; given a common ToString, helpful for logging
        /// </summary>
        /// <returns>A string label identifying the paired cover and its associated device.</returns>
        public override string ToString()
        {
            return $"Paired SDK Cover > {_device.Name}";
        }

        /// <summary>
        /// Associate the paired cover wrapper with its underlying device instance.
        /// </summary>
        /// <remarks>
        /// Facilitates late binding of the device
        /// </remarks>
        /// <param name="device">The SOLNOTECBaseDevice instance (expected to be a SOLNOTECTriStateDevice) to associate with this paired cover.</param>
        public override void updateDevice(SOLNOTECBaseDevice device)
        {
            onConsole?.Invoke($"SDK Paired Cover > {_device.Name} > updateDevice()");

            // The cast throws InvalidCastException when the device is not a
            // SOLNOTECTriStateDevice.
            _device = (SOLNOTECTriStateDevice)device;
            // Device and the core follow the new device, as the constructor sets them.
            Device = device;
            _core = new CPLLCSDKDeviceTriState(Base, _device);
        }

        /// <summary>
        /// Performs name assignment, console logging, and invokes the core link to finish integration.
        /// </summary>
        /// <remarks>
        /// Logs the operation start with the device name and isTesting flag, sets this extension's Name to the device name,
        /// binds the core's console logger and exception handler to the extension's handlers, and calls the core's Link() method.
        /// </remarks>
        public override void Link()
        {
            onConsole?.Invoke($"SDK Paired Cover > {_device.Name} > Link() isTesting={isTesting}");

            _name = _device.Name;

            // link the core
            _core.onConsole = this.toConsole;
            _core.onException = this.onException;
            _core.Link();
        }

        /// <summary>
        /// Configures device events, actions, and startup state for the paired cover using values supplied during driver configuration.
        /// </summary>
        /// <param name="action">The configuration action being applied (e.g., Start or End of device configuration).</param>
        /// <param name="stepId">Identifier for the configuration step; when equal to the module's begin step ID the method returns null.</param>
        /// <param name="values">Key/value pairs of configuration data used to configure the device; `null` entries represent unset values.</param>
        /// <returns>
        /// `ConfigurationItemErrors` describing any errors encountered while applying the configuration.
        /// `null` if the provided configuration step was the module begin step (indicating nothing was applied).
        /// </returns>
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
                    // Polling runs only after onEnd, and only for devices that report hasPolling.
                    _device.pollingUpdate();
                }
            }

            // return handler
            return handleApplyConfigurationItemsReturn();
        }

        /// <summary>
        /// When UX ready; update the UI with feedback, if present
        /// </summary>
        public override void Update()
        {
            // Update pushes core state, while onInitialize and onUpdate refresh the UI.
            _core.update();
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
        /// Assigned to disposeWrapper, so the core is released through the base's disposal path. It
        /// tolerates a null core.
        /// </summary>
        private void disposeCore()
        {
            _core?.Dispose();
        }
    }
}
