namespace SOLNOTEC.SDK.Platform
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    using Crestron.DeviceDrivers.EntityModel.Data;
    using Crestron.DeviceDrivers.SDK.EntityModel;

    using SOLNOTEC.BaseClass;
    using SOLNOTEC.SDK.Definitions;
    using SOLNOTEC.SDK.Device;
    using SOLNOTEC.Support;

    /// <summary>
    /// Represents an SDK paired list of buttons.
    /// </summary>
    public partial class CPLLCSDKPairedButtonList : CPLLCSDKPlatformExtension
    {
        private SOLNOTECListButtonsDevice _device = null;
        private CPLLCSDKDeviceButtonList _core = null;
        /// <summary>
        /// Holds the list last passed to setItems, and stays null until then.
        /// </summary>
        private List<string[]> _colDisplaySets = null;

        /// <summary>
        /// Set after the first completed configuration pass. It is volatile so setItems sees a
        /// write made while configuration was applied.
        /// </summary>
        private volatile bool _proceed = false;

        /// <summary>
        /// Defaults to the None UI and hands the remaining arguments to the fuller overload.
        /// </summary>
        public CPLLCSDKPairedButtonList(CPLLCSDKPlatform owner, SOLNOTECListButtonsDevice device, bool testing = false) : this(owner, device, nameof(DeviceUi.None), null, null, 10, testing, null) { }

        public override string ToString()
        {
            return $"Paired SDK > {_device.Name}";
        }

        public override void updateDevice(SOLNOTECBaseDevice device)
        {
            onConsole?.Invoke($"Paired SDK Button List > {_device.Name} > updateDevice()");

            _device = (SOLNOTECListButtonsDevice)device;
            Device = device;
        }

        public override void Link()
        {
            onConsole?.Invoke($"Paired SDK > {_device.Name} > Link() isTesting={isTesting}");

            _name = _device.Name;

            // link the core
            _core.onConsole = this.toConsole;
            _core.onException = this.onException;
            // Presses reported by the core reach the device through onPressed, together with that
            // button's stored values.
            _core.onButtonPressed = this.onPressed;
            _core.Link();
        }

        private void onPressed(int index)
        {
            onConsole?.Invoke($"Paired SDK Button List > {_device.Name} > onPressed() index={index}");

            _device.setPress(index, _core.getValues(index));
        }

        public void press(int index)
        {
            onConsole?.Invoke($"Paired SDK > {_device.Name} > press() index={index}");

            _core.press(index);
        }

        /// <summary>
        /// Set property items
        /// </summary>
        /// <param name="items">List of property items; sets UI Title, ToolTip, and Icon</param>
        public void setItems(IEnumerable<string[]> items)
        {
            onConsole?.Invoke($"Paired SDK List > {_device.Name} > setItems() proceed={_proceed}");

            try
            {
                // A null sequence is ignored and keeps the previous list. An empty sequence
                // replaces it.
                if (items == null) return;

                _colDisplaySets = items.ToList();
                // Items always reach the core, even before configuration has completed.
                _core.setItems(_colDisplaySets, null);

                // Until the first completed pass, the items are only stored. That pass establishes
                // actions and events itself.
                if (!_proceed) return;

                _core.RetrieveAttributes();

                // establish actions, events
                _core.establishActions();
                _core.establishEvents();
                _core.updateUI();

                RaiseDefinitionChangedEvent();
            }
            catch (Exception ex)
            {
                onException($"Paired SDK Button List > {_device.Name} > setItems()", ex);
            }
        }

        public void pressedAtDevice(int index)
        {
            onConsole?.Invoke($"Paired SDK Button List > {_device.Name} > pressedAtDevice() index={index}");

            _core.pressedAtDevice(index);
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

                // Set after initialization, so that later setItems calls rebuild actions, events
                // and the definition immediately.
                _proceed = true;

                // raise definition changed event
                RaiseDefinitionChangedEvent();

                onEnd();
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
    }
}
