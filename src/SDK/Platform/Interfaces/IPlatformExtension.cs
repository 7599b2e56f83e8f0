using System;
using System.Collections.Generic;
using Crestron.DeviceDrivers.EntityModel.Data;
using Crestron.DeviceDrivers.SDK.EntityModel;
using SOLNOTEC.BaseClass;

namespace SOLNOTEC.SDK.Platform.Interfaces
{
    /// <summary>
    /// A paired device as the host reaches it: its configuration, its actions by id and the live
    /// values it publishes.
    /// </summary>
    public interface IPlatformExtension : IDisposable
    {
        string Id { get; }
        SOLNOTECBaseDevice Device { get; }
        IReadOnlyDictionary<string, string> liveValues { get; }
        IEnumerable<string> actionIds { get; }
        /// <summary>
        /// Receives the extension's events: its id and the event name.
        /// </summary>
        Action<string, string> onEvent { get; set; }
        /// <summary>
        /// Runs the action; false for an unknown id.
        /// </summary>
        bool execute(string actionId);
        void Link();
        void Update();
        ConfigurationItemErrors applyConfiguration(DataDrivenConfigurationController.ApplyConfigurationAction action, string stepId, IDictionary<string, DriverEntityValue?> values);
    }
}
