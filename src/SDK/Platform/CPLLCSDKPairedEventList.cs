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
    /// Represents a platform extension that pairs Control platform functionality with an SDK core to enable SDK-driven device lists.
    /// </summary>
    /// <remarks>
    /// Exposes helpers for querying, triggering, and matching device events, and wires the platform to the SDK core
    /// for attribute loading, action/event handling, and initialization of Device UX and feedback.
    /// </remarks>
    public partial class CPLLCSDKPairedEventList : CPLLCSDKPlatformExtension
    {
        /// <summary>
        /// Accepts any base device, so updateDevice stores it without a cast.
        /// </summary>
        private SOLNOTECBaseDevice _device = null;
        private CPLLCSDKDeviceEventList _core = null;
        /// <summary>
        /// An entry's name and trigger text separated by '|'. Here the name is "Power Is On" and
        /// the trigger text is "PWR ON".
        /// </summary>
        public const string cExample = "Power Is On|PWR ON";
        /// <summary>
        /// Serializes trigger, match and the rebuild of attributes, actions and events, so a scan
        /// never runs while the entries are being rebuilt.
        /// </summary>
        private readonly object _lockCore = new object();

        public Action<CPLLCSDKPairedEventList> onApplied;

        public CPLLCSDKPairedEventList(CPLLCSDKPlatform owner, SOLNOTECBaseDevice device, bool testing = false) : this(owner, device, null, null, 20, testing) { }

        /// <summary>
        /// Entry layout is name at index 0 and trigger text at index 1. Entries with fewer than two
        /// values are skipped by match.
        /// </summary>
        public static readonly string[] cParameters = { "Name", "Triggers" };

        /// <summary>
        /// Return human-readable label describing this paired SDK extension and the linked device.
        /// </summary>
        /// <returns>A string in the format "Paired SDK > {DeviceName}" identifying the extension and its associated device.</returns>
        public override string ToString()
        {
            return $"Paired SDK > {_device.Name}";
        }

        /// <summary>
        /// The number of events in use.
        /// </summary>
        public int Number { get { return _core.Number; } }

        /// <summary>
        /// Update the device that is expected to be returned
        /// </summary>
        /// <remarks>
        /// Facilitates late binding of the device
        /// </remarks>
        public override void updateDevice(SOLNOTECBaseDevice device)
        {
            onConsole?.Invoke($"Paired SDK > {_device.Name} > updateDevice()");

            _device = device;
            Device = device;
        }

        /// <summary>
        /// Links the extension to its device, binds the SDK core services, and wires console and exception handlers.
        /// </summary>
        /// <remarks>
        /// This performs runtime setup of the paired SDK by copying the device name into the extension,
        /// assigning the platform console and exception routers to the core, and invoking the core's link sequence.
        /// </remarks>
        public override void Link()
        {
            onConsole?.Invoke($"Paired SDK List > {_device.Name} > Link() isTesting={isTesting}");

            _name = _device.Name;

            // link the core
            _core.onConsole = this.toConsole;
            _core.onException = this.onException;
            _core.Link();
        }

        /// <summary>
        /// Retrieve the values defined for a specific entry index.
        /// </summary>
        /// <param name="index">1-based entry index.</param>
        /// <returns>An array of string values for the entry; may be null or empty if the entry is invalid or has no values.</returns>
        public string[] getValues(int index)
        {
            onConsole?.Invoke($"Paired SDK > {_device.Name} > getValues() index={index}");

            return _core.getValues(index);
        }

        /// <summary>
        /// Triggers the device event at the specified index.
        /// </summary>
        /// <param name="index">1-based index of the event to trigger.</param>
        /// <returns>`true` if the event at the given index was triggered successfully, `false` otherwise.</returns>
        public bool trigger(int index)
        {
            onConsole?.Invoke($"Paired SDK List > {_device.Name} > trigger() index={index}");

            // trigger waits while a match scan or a rebuild holds the lock.
            lock (_lockCore)
            {
                return _core.trigger(index);
            }
        }

        /// <summary>
        /// Triggers device events whose configured keyword appears as a substring in the provided text.
        /// </summary>
        /// <param name="text">The input text to search for configured event keywords; matching is case-insensitive.</param>
        /// <returns>The number of device events that were successfully triggered.</returns>
        public int match(string text)
        {
            // Only the length of the text is logged, not its content.
            onConsole?.Invoke($"Paired SDK List > {_device.Name} > match() text={text?.Length}");

            int x = 0;
            // Null or empty text triggers nothing and returns 0.
            if (string.IsNullOrEmpty(text)) return x;

            try
            {
                lock (_lockCore)
                {
                    // Entries are 1-based, so indexes run from 1 through Number inclusive.
                    string[] values;

                    // go through all the events
                    for (var i = 1; i <= _core.Number; i++)
                    {
                        // return the keyword and trigger pair at that index
                        values = _core.getValues(i);
                        if (values == null || values.Length < cParameters.Length) continue;

                        // if any keyword or triggers is empty; noop
                        if (string.IsNullOrEmpty(values[0]) || string.IsNullOrEmpty(values[1])) continue;

                        // Only the converted trigger text is searched for, case-insensitively. The
                        // name must be non-empty but is never matched.
                        if (text.IndexOf(SOLNOTECString.toString(values[1]), StringComparison.OrdinalIgnoreCase) == -1) continue;

                        // execute the trigger
                        // point of order; trigger each keyword only once
                        if (_core.trigger(i)) x++;
                    }
                }
            }
            catch (Exception ex)
            {
                // An exception stops the scan, and triggers that already fired stay counted in the
                // returned value.
                onException("Paired SDK Events > match()", ex);
            }

            return x;
        }

        /// <summary>
        /// Invoked from core when consuming updates.
        /// </summary>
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
                lock (_lockCore)
                {
                    _core.RetrieveAttributes();

                    // establish actions, events
                    _core.establishActions();
                    _core.establishEvents();
                }

                // handle core initialization
                _core.handleInitialization();

                // raise definition changed event
                RaiseDefinitionChangedEvent();

                onEnd();

                // A failing onApplied handler is reported through onException and does not prevent
                // the configuration result from being returned.
                try
                {
                    onApplied?.Invoke(this);
                }
                catch (Exception ex)
                {
                    onException($"Paired SDK List > {_device.Name} > onApplied()", ex);
                }
            }

            // return handler
            return handleApplyConfigurationItemsReturn();
        }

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
    }
}
