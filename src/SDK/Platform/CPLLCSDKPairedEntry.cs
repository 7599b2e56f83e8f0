namespace SOLNOTEC.SDK.Platform
{
    using System.Collections.Generic;

    using SOLNOTEC.BaseClass;
    using SOLNOTEC.SDK.Definitions;
    using SOLNOTEC.SDK.Device;
    using SOLNOTEC.Support;

    using Crestron.DeviceDrivers.EntityModel.Data;
    using Crestron.DeviceDrivers.SDK.EntityModel;

    /// <summary>
    /// Represents an SDK paired entry, the UI element to be added to the webpage to trigger the required device's entry request.
    /// </summary>
    public class CPLLCSDKPairedEntry : CPLLCSDKPlatformExtension
    {
        /// <summary>
        /// Provides only actions and events for a cover device's entry request, without a
        /// properties UI.
        /// </summary>
        private SOLNOTECCoverDevice _device = null;
        private CPLLCSDKDeviceCover _core = null;

        /// <summary>
        /// Initialize a new paired entry instance linking the extension to a cover/garage door control device.
        /// </summary>
        /// <param name="owner">The platform that owns this extension.</param>
        /// <param name="device">The cover/garage door device control to pair with this entry.</param>
        /// <param name="testing">Optional flag to initialize the extension in testing mode.</param>
        public CPLLCSDKPairedEntry(CPLLCSDKPlatform owner, SOLNOTECCoverDevice device, bool testing = false) : base(owner, device.ID)
        {
            Device = device;
            _device = device;

            Base = this;
            Entity = this;
            disposeWrapper = disposeCore;
            _module = nameof(CPLLCSDKPairedEntry);

            isTesting = testing;
            Settings.isTesting = testing;
            // Garage doors map to DoorLock; every other cover category maps to DoorLockPrivacy.
            UxCategory = device.Category == SOLNOTECCoverCat.garagedoor ? DeviceUxCategory.DoorLock : DeviceUxCategory.DoorLockPrivacy;

            // prepare the extensions settings
            Settings.hasUi = false;
            Settings.isDevice = true;
            Settings.useSaveState = false;
            Settings.hasActions = true;
            Settings.hasEvents = true;
            // Multi-state support follows whether the device reports a transition.
            Settings.hasMultiState = device.hasTransition;

            // Removed before the core is created, so the core establishes its properties without
            // the properties UI.
            removePropertiesUI();

            _core = new CPLLCSDKDeviceCover(Base, _device);

            // establish common device attributes
            _core.establishAttributes(this.ApplyConfigurationItems);
            // establish properties
            _core.establishProperties();
        }

        /// <summary>
        /// Return a label suitable for logging and diagnostics.
        /// </summary>
        /// <returns>A string label containing the class name, device name, and device category.</returns>
        public override string ToString()
        {
            // The category is included so that entries for the same device name can be told apart
            // in logs.
            return $"{nameof(CPLLCSDKPairedEntry)} > {_device.Name} > {_device.Category}";
        }

        /// <summary>
        /// Update the device that is expected to be returned
        /// </summary>
        /// <remarks>
        /// Facilitates late binding of the device
        /// </remarks>
        public override void updateDevice(SOLNOTECBaseDevice device)
        {
            onConsole?.Invoke($"SDK Paired Entry > {_device.Name} > updateDevice()");

            // The cast throws InvalidCastException when the device is not a SOLNOTECCoverDevice.
            _device = (SOLNOTECCoverDevice)device;
            // Device and the core follow the new device, as the constructor sets them.
            Device = device;
            _core = new CPLLCSDKDeviceCover(Base, _device);
        }

        /// <summary>
        /// Performs setup for the paired entry by assigning names, console/exception handlers, and invoking the core Link() to finalize module linkage.
        /// </summary>
        /// <remarks>
        /// Logs a "Link()" message including the device name and isTesting flag, sets this extension's Name to the device Name,
        /// assigns toConsole and onException handlers to the core, and calls the core Link() method to complete integration.
        /// </remarks>
        public override void Link()
        {
            onConsole?.Invoke($"SDK Paired Entry > {_device.Name} > Link() isTesting={isTesting}");

            _name = _device.Name;

            // link the core
            _core.onConsole = this.toConsole;
            _core.onException = this.onException;
            _core.Link();
        }
        /// <summary>
        /// Applies configuration items to the paired entry device, finalizes device setup, and triggers an initial device update when configuration is complete.
        /// </summary>
        /// <remarks>When the supplied <paramref name="stepId"/> equals the module's begin step identifier, the method takes no action and returns null.</remarks>
        /// <param name="action">The configuration action being performed (for example, begin or end).</param>
        /// <param name="stepId">Identifier of the configuration step; equals the module begin step identifier to ignore this call.</param>
        /// <param name="values">Key/value pairs of configuration items where null values indicate "not set".</param>
        /// <returns>`ConfigurationItemErrors` containing any configuration errors encountered while applying the items, or null if the begin-step identifier was provided.</returns>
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

                // Core state is pushed right after onEnd and before polling, so the entry shows
                // state even for devices without polling.
                _core.Update();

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
        /// Update and onUpdate both call the core's Update. There is no separate UI refresh path
        /// and no onInitialize here.
        /// </summary>
        public override void Update()
        {
            _core.Update();
        }

        /// <summary>
        /// When UX ready; update the UI with feedback, if present
        /// </summary>
        public override void onUpdate()
        {
            _core.Update();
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
