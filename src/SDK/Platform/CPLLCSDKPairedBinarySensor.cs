namespace SOLNOTEC.SDK.Platform
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    using SOLNOTEC.BaseClass;
    using SOLNOTEC.SDK.Device;
    using SOLNOTEC.SDK.Definitions;
    using SOLNOTEC.Support;

    using Crestron.DeviceDrivers.EntityModel.Data;
    using Crestron.DeviceDrivers.SDK.EntityModel;

    /// <summary>
    /// Pairs a relay device with its core as a binary sensor. Any stored display entries are pushed
    /// as live values once a configuration pass completes.
    /// </summary>
    public class CPLLCSDKPairedBinarySensor : CPLLCSDKPlatformExtension
    {
        private SOLNOTECRelayDevice _device = null;
        private CPLLCSDKDeviceRelay _core = null;
        /// <summary>
        /// Each entry keeps its title at index 0 and its display text at index 2. setDisplay and
        /// update read only those two slots.
        /// </summary>
        private readonly List<string[]> _displaySets = new List<string[]>();

        /// <summary>
        /// Exposes the underlying SOLNOTEC relay device used as the binary sensor.
        /// </summary>
        /// <returns>The current <see cref="SOLNOTEC.BaseClass.SOLNOTECRelayDevice"/> instance.</returns>
        public SOLNOTECRelayDevice Sensor { get { return _device; } }

        /// <summary>
        /// Raised last in a completed configuration pass, after polling and the display push, so
        /// listeners see the sensor fully established.
        /// </summary>
        public Action<CPLLCSDKPairedBinarySensor> onApplied;

        public CPLLCSDKPairedBinarySensor(CPLLCSDKPlatform owner, SOLNOTECRelayDevice device, bool testing = false)
            : base(owner, device.ID)
        {
            Device = device;
            _device = device;
            Base = this;
            Entity = this;
            disposeWrapper = () => _core?.Dispose();
            isTesting = testing;
            Settings.isTesting = testing;
            UxCategory = DeviceUxCategory.Sensor;
            _module = "CPLLCSDKPairedBinarySensor";
            // A sensor reports its state and events and offers no actions.
            Settings.uiOpenFeedback = "On";
            Settings.uiCloseFeedback = "Off";
            Settings.hasEvents = true;
            Settings.hasActions = false;
            _core = new CPLLCSDKDeviceRelay(Base, device);
            _core.establishAttributes(ApplyConfigurationItems);
            _core.establishProperties();
        }

        /// <summary>
        /// Hands in a display entry: { title, unused, text }.
        /// </summary>
        public void addDisplay(string[] entry)
        {
            _displaySets.Add(entry);
        }

        /// <summary>
        /// Produces a concise human-readable label for this paired binary sensor.
        /// </summary>
        /// <returns>A string label identifying the paired sensor and its associated device name.</returns>
        public override string ToString()
        {
            return $"SDK Paired Binary Sensor > {_device.Name}";
        }

        /// <summary>
        /// Updates the linked SOLNOTEC device reference used by this platform extension.
        /// </summary>
        /// <param name="device">The SOLNOTECBaseDevice whose <see cref="SOLNOTEC.BaseClass.SOLNOTECRelayDevice"/> should be associated with this platform extension.</param>
        public override void updateDevice(SOLNOTECBaseDevice device)
        {
            onConsole?.Invoke($"SDK Paired Binary Sensor > {_device.Name} > updateDevice()");

            // The cast throws InvalidCastException when the device is not a SOLNOTECRelayDevice.
            _device = (SOLNOTECRelayDevice)device;
            // Device and the core follow the new device, as the constructor sets them.
            Device = device;
            _core = new CPLLCSDKDeviceRelay(Base, _device);
        }

        /// <summary>
        /// Establishes linkage between the platform, its device wrapper, and the internal core instance.
        /// </summary>
        /// <remarks>
        /// Copies the device name into the extension settings, assigns console and exception callbacks to the core instance,
        /// and invokes the core's linking routine.
        /// </remarks>
        public override void Link()
        {
            onConsole?.Invoke($"SDK Paired Binary Sensor > {_device.Name} > Link() isTesting={isTesting}");

            // The name is read from the device at link time, so it reflects any earlier
            // updateDevice call.
            _name = _device.Name;

            // link the core
            _core.onConsole = this.toConsole;
            _core.onException = this.onException;
            _core.Link();
        }

        /// <summary>
        /// Apply configuration items supplied by the driver configuration infrastructure to this platform extension.
        /// </summary>
        /// <param name="action">The configuration action being applied (e.g., set, get).</param>
        /// <param name="stepId">Identifier of the configuration step; when equal to the begin step identifier, the method returns null immediately.</param>
        /// <param name="values">Configuration values keyed by item name; null entries represent unset values.</param>
        /// <returns>
        /// `ConfigurationItemErrors` describing any validation or application errors, or `null` when the step is the begin step.
        /// </returns>
        protected override ConfigurationItemErrors ApplyConfigurationItems(DataDrivenConfigurationController.ApplyConfigurationAction action, string stepId, IDictionary<string, DriverEntityValue?> values)
        {
            onConsole?.Invoke($"SDK Paired Binary Sensor > {_device.Name} > ApplyConfigurationItems() action={action} stepId={stepId}");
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
                // This extension also pushes core state straight after initialization, before the
                // definition change is raised.
                _core.update();

                // raise definition changed event
                RaiseDefinitionChangedEvent();

                onEnd();

                // run feedback on device
                if (_device.hasPolling)
                {
                    _device.pollingUpdate();
                }

                // Re-sends every stored display text, including text set through setDisplay
                // earlier.
                update();

                // Runs only when eDict holds no entries after the base pass.
                onApplied?.Invoke(this);
            }

            // return handler
            return handleApplyConfigurationItemsReturn();
        }

        /// <summary>
        /// When UX ready; update the UI with feedback, if present
        /// </summary>
        public override void Update()
        {
            _core.update();
        }

        /// <summary>
        /// When UX ready; update the UI with feedback, if present
        /// </summary>
        public override void onInitialize()
        {
            _core.updateUIInitialize();
        }

        public override void onUpdate()
        {
            _core.updateUI();
        }

        /// <summary>
        /// Performs an explicit action
        /// </summary>
        /// <param name="name">Name of the event to be performed</param>
        /// <returns>Event handled</returns>
        public bool deviceEvent(string name)
        {
            onConsole?.Invoke($"SDK Paired Binary Sensor > {_device.Name} > deviceEvent() eventName={name}");
            // Returns false both when there is no core and when the core leaves the event
            // unhandled.
            return _core?.deviceEvent(name) ?? false;
        }

        /// <summary>
        /// Sets the displayed text for the sensor by title and refreshes the UI.
        /// </summary>
        /// <param name="title">The display title to locate the corresponding entry (the 'Title' field from stored display sets).</param>
        /// <param name="text">The new text to show for the matching entry; if null, an empty string is used.</param>
        public void setDisplay(string title, string text)
        {
            onConsole?.Invoke($"SDK Paired Binary Sensor > {_device.Name} > setDisplay() title={title} text={text}");

            // Titles are compared exactly and case-sensitively. Only the first matching entry
            // changes, and an unknown title is ignored.
            string[] value = _displaySets.FirstOrDefault(_ => _[0] == title);
            if (value == null) return;
            // The stored array is changed in place, so later update() passes keep sending the new
            // text.
            value[2] = text ?? string.Empty;

            // Update the device UI with the new value
            nd?.setLive(value[0], value[2]);
        }
        private void update()
        {
            onConsole?.Invoke($"SDK Paired Binary Sensor > {_device.Name} > update() _displaySets.Count={_displaySets.Count}");

            foreach (var values in _displaySets)
            {
                // When nd is null nothing is sent, but the text stays stored for the next pass.
                nd?.setLive(values[0], values[2]);
            }
        }
    }
}
