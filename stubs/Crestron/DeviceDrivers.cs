// Stand-in for the host's driver SDK (Crestron Home): the configuration items a driver declares,
// the controller through which the host applies the installer's values, and the UX categories.
using System;
using System.Collections.Generic;
using Crestron.DeviceDrivers.EntityModel;
using Crestron.DeviceDrivers.EntityModel.Data;

namespace Crestron.DeviceDrivers.EntityModel
{
    /// <summary>One configuration item the host shows to the installer.</summary>
    public class ConfigurationItem
    {
        public string Id;
        public string StepId;
        public string Label;
        public string ToolTip;
        public string DefaultValue;
        public bool IsRequired;
    }

    public class DriverDefinition
    {
        public List<ConfigurationItem> Items { get; } = new List<ConfigurationItem>();
    }
}

namespace Crestron.DeviceDrivers.EntityModel.Data
{
    /// <summary>A value the installer applied: text, number or flag.</summary>
    public struct DriverEntityValue
    {
        public DriverEntityValue(object value) { Value = value; }
        public object Value { get; }
    }
}

namespace Crestron.DeviceDrivers.SDK
{
    public class DriverControllerCreationArgs
    {
        public DriverDefinition Definition { get; } = new DriverDefinition();
    }

    public class DriverImplementationResources { }
}

namespace Crestron.DeviceDrivers.SDK.EntityModel
{
    /// <summary>Messages the host shows beside configuration items, by item id.</summary>
    public class ConfigurationItemErrors
    {
        public ConfigurationItemErrors(IDictionary<string, string> errors) { Errors = new Dictionary<string, string>(errors); }
        public IReadOnlyDictionary<string, string> Errors { get; }
    }

    public class DataDrivenConfigurationController
    {
        public enum ApplyConfigurationAction { Load, Save }
    }

    /// <summary>Hands the host's apply call to the driver's delegate.</summary>
    public class DelegateDataDrivenConfigurationController : DataDrivenConfigurationController
    {
        private readonly Func<ApplyConfigurationAction, string, IDictionary<string, DriverEntityValue?>, ConfigurationItemErrors> apply;

        public DelegateDataDrivenConfigurationController(DriverControllerCreationArgs args,
            Func<ApplyConfigurationAction, string, IDictionary<string, DriverEntityValue?>, ConfigurationItemErrors> apply,
            object validate, object cancel)
        {
            this.apply = apply;
        }

        public ConfigurationItemErrors ApplyConfigurationItems(ApplyConfigurationAction action, string stepId, IDictionary<string, DriverEntityValue?> values)
        {
            return apply(action, stepId, values);
        }
    }

    public enum DeviceUxCategory { Other, Switch, Sensor, Shade, DoorLock, DoorLockPrivacy, PowerController }
}
