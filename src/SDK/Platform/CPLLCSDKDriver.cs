using System;
using System.Collections.Generic;
using System.Linq;
using Crestron.DeviceDrivers.EntityModel;
using Crestron.DeviceDrivers.EntityModel.Data;
using Crestron.DeviceDrivers.SDK;
using Crestron.DeviceDrivers.SDK.EntityModel;

namespace SOLNOTEC.SDK.Platform
{
    /// <summary>
    /// Declares a platform's configuration steps and items into Args.Definition.Items and holds
    /// the values the host applied to them.
    /// </summary>
    public class CPLLCSDKDriver
    {
        public const string PollingSecondsId = "PollingSeconds";
        public const string NativePowerId = "NativePower";
        public Action<string> onConsole;
        public Action<string, Exception> onException;
        private readonly CPLLCSDKExtensionData values = new CPLLCSDKExtensionData();
        private string step = string.Empty;
        private int pollingMin;
        private int pollingMax;
        private int pollingDefault;

        public CPLLCSDKDriver(DriverControllerCreationArgs args)
        {
            this.Args = args;
        }

        public DriverControllerCreationArgs Args { get; }
        public DataDrivenConfigurationController ConfigurationController { get; set; }
        /// <summary>
        /// The message that a rejected sign-in puts on the items errorKeys names.
        /// </summary>
        public string errorMessage { get; private set; } = string.Empty;
        public string[] errorKeys { get; private set; } = new string[0];
        public bool useNativePower => bool.TryParse(this.getString(NativePowerId), out bool b) && b;

        /// <summary>
        /// Items added from here on belong to this step.
        /// </summary>
        public void addStep(string stepId) { this.step = stepId; }

        public void addLM(string lm) { this.onConsole?.Invoke($"CPLLCSDKDriver addLM({lm})"); }

        public void addString(string key, string label, string toolTip, string defaultValue, bool isRequired, bool isHidden)
        {
            this.add(key, label, toolTip, defaultValue, isRequired);
        }

        public void errorsOn(string message, string[] keys)
        {
            this.errorMessage = message;
            this.errorKeys = keys;
        }

        public void addPollingSeconds(int defaultValue, int min, int max, string label, string toolTip)
        {
            this.pollingMin = min;
            this.pollingMax = max;
            this.pollingDefault = defaultValue;
            this.add(PollingSecondsId, label, toolTip, defaultValue.ToString(), true);
        }

        public void addNativePower()
        {
            this.add(NativePowerId, "Native power control", "Pair as a power controller with one power bank per outlet", bool.FalseString, false);
        }

        public void apply(IDictionary<string, DriverEntityValue?> applied) { this.values.apply(applied); }

        /// <summary>
        /// The applied value, else the item's default.
        /// </summary>
        public string getString(string key)
        {
            return this.values.getString(key) ?? this.Args.Definition.Items.FirstOrDefault(i => i.Id == key)?.DefaultValue;
        }

        /// <summary>
        /// The applied polling interval held to its range; the default when none is usable.
        /// </summary>
        public int getPollingSeconds(string key)
        {
            return int.TryParse(this.getString(key ?? PollingSecondsId), out int seconds)
                ? Math.Min(this.pollingMax, Math.Max(this.pollingMin, seconds))
                : this.pollingDefault;
        }

        private void add(string key, string label, string toolTip, string defaultValue, bool isRequired)
        {
            this.Args.Definition.Items.Add(new ConfigurationItem { Id = key, StepId = this.step, Label = label, ToolTip = toolTip, DefaultValue = defaultValue, IsRequired = isRequired });
        }
    }
}
