using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Crestron.DeviceDrivers.EntityModel.Data;
using Crestron.DeviceDrivers.SDK;
using Crestron.DeviceDrivers.SDK.EntityModel;
using Crestron.SimplSharp;
using SOLNOTEC.BaseClass;
using SOLNOTEC.BaseClass.EntityModel;
using SOLNOTEC.License;
using SOLNOTEC.SDK.Platform.Interfaces;

namespace SOLNOTEC.SDK.Platform
{
    /// <summary>
    /// The base of a platform the host creates: its configuration (Driver), the errors of a
    /// configuration pass, the debug switch, and the extensions it pairs with the host, kept with
    /// their devices and categories where the host reads them.
    /// </summary>
    public class CPLLCSDKPlatform : IDisposable
    {
        private static readonly Assembly assembly = typeof(CPLLCSDKPlatform).Assembly;
        private readonly Dictionary<string, Paired> paired = new Dictionary<string, Paired>();
        private readonly SOLNOTECDebugSwitch debug;

        public CPLLCSDKPlatform(DriverControllerCreationArgs args, DriverImplementationResources resources, SOLNOTECBaseDevice baseDevice, string name, string revision)
        {
            this.resources = resources;
            this.Driver = new CPLLCSDKDriver(args);
            this.debug = new SOLNOTECDebugSwitch(assembly, name, false)
            {
                onException = this.onException,
                onChanged = on => this.handleDebug(),
            };
            this.debug.Start();
        }

        /// <summary>
        /// The driver assembly's name and version.
        /// </summary>
        public static string Name => assembly.GetName().Name;
        public static string Revision => SOLNOTECLicenseFiles.driverVersion(assembly);

        /// <summary>
        /// Raised when a pairing or configuration pass has ended.
        /// </summary>
        public Action onEnded;
        public CPLLCSDKDriver Driver { get; }
        /// <summary>
        /// The scale in which extensions show temperatures.
        /// </summary>
        public SOLNOTECTemperatureScaleUnits tempScale { get; set; }
        public DataDrivenConfigurationController ConfigurationController { get; protected set; }
        /// <summary>
        /// Item id to message, from the configuration pass under way.
        /// </summary>
        protected Dictionary<string, string> errors { get; } = new Dictionary<string, string>();
        protected DriverImplementationResources resources { get; }
        protected CPLLCIO IO { get; set; }
        protected bool hasPhysicalIO => false;
        /// <summary>
        /// The host pairs native device models, such as a power controller.
        /// </summary>
        protected bool hasNative => true;
        protected bool useNativePower => this.Driver.useNativePower;
        /// <summary>
        /// Console output: set while the debug switch is on, null while it is off.
        /// </summary>
        public Action<string> onConsole { get; private set; }

        /// <summary>
        /// The paired extensions, as the host holds them.
        /// </summary>
        public IReadOnlyList<IPlatformExtension> pairedExtensions
        {
            get { lock (this.paired) { return this.paired.Values.Select(p => p.extension).ToList(); } }
        }

        public DeviceUxCategory categoryOf(IPlatformExtension extension)
        {
            lock (this.paired) { return this.paired.Values.First(p => p.extension == extension).category; }
        }

        public void toConsole(string message)
        {
            if (this.debug.isOn) { this.debug.Log(message); }
        }

        public void onException(string message, Exception ex)
        {
            ErrorLog.Exception(message, ex);
        }

        /// <summary>
        /// Reports an error to the host's log.
        /// </summary>
        public virtual void onError(string message)
        {
            ErrorLog.Warn(message);
        }

        public void invalidIpAddress()
        {
            this.onError($"{Name}: an address did not respond or is not valid");
        }

        public void invalidUsernamePassword()
        {
            CPLLCIO.invalidUsernamePassword(this.errors, this.Driver);
            this.onError($"{Name}: {this.Driver.errorMessage}");
        }

        public void onEnd()
        {
            this.onEnded?.Invoke();
        }

        /// <summary>
        /// Runs Update on the extension paired with device.
        /// </summary>
        public void onUpdate(SOLNOTECBaseDevice device)
        {
            this.extensionOf(device)?.Update();
        }

        /// <summary>
        /// True for a device the host already holds.
        /// </summary>
        public bool filterPairedDevice(SOLNOTECBaseDevice device)
        {
            return this.extensionOf(device) != null;
        }

        /// <summary>
        /// Keeps extension with its device and category, links it and applies its configuration.
        /// </summary>
        public void establishPairedDevice(IPlatformExtension extension, SOLNOTECBaseDevice device, DeviceUxCategory category)
        {
            lock (this.paired) { this.paired[device.ID] = new Paired { extension = extension, category = category }; }
            this.setUp(extension);
        }

        /// <summary>
        /// The host's restore of a saved device: pairAgain makes the fresh extension, which takes
        /// the old one's place.
        /// </summary>
        public IPlatformExtension restore(IPlatformExtension old, SOLNOTECBaseDevice device)
        {
            var fresh = this.pairAgain(old, device);
            if (fresh == null || fresh == old) { return fresh; }
            this.onPairedAgain(old, fresh, device);
            this.setUp(fresh);
            old.Dispose();
            return fresh;
        }

        public virtual void Dispose()
        {
            this.debug.Dispose();
            foreach (var extension in this.pairedExtensions) { extension.Dispose(); }
        }

        protected virtual void handleDebug()
        {
            this.onConsole = this.debug.isOn ? this.toConsole : null;
        }

        /// <summary>
        /// Records the host's values; errors start empty.
        /// </summary>
        protected virtual ConfigurationItemErrors ApplyConfigurationItems(DataDrivenConfigurationController.ApplyConfigurationAction action, string stepId, IDictionary<string, DriverEntityValue?> values)
        {
            this.errors.Clear();
            this.Driver.apply(values);
            return this.handleApplyConfigurationItemsReturn();
        }

        protected ConfigurationItemErrors handleApplyConfigurationItemsReturn()
        {
            return this.errors.Count == 0 ? null : new ConfigurationItemErrors(this.errors);
        }

        /// <summary>
        /// The base keeps the old extension.
        /// </summary>
        protected virtual IPlatformExtension pairAgain(IPlatformExtension old, SOLNOTECBaseDevice device)
        {
            return old;
        }

        protected virtual void onPairedAgain(IPlatformExtension old, IPlatformExtension fresh, SOLNOTECBaseDevice device)
        {
            lock (this.paired) { this.paired[device.ID].extension = fresh; }
        }

        private IPlatformExtension extensionOf(SOLNOTECBaseDevice device)
        {
            lock (this.paired) { return this.paired.TryGetValue(device.ID, out var p) ? p.extension : null; }
        }

        private void setUp(IPlatformExtension extension)
        {
            extension.Link();
            extension.applyConfiguration(DataDrivenConfigurationController.ApplyConfigurationAction.Load, extension.Id, new Dictionary<string, DriverEntityValue?>());
        }

        private sealed class Paired
        {
            public IPlatformExtension extension;
            public DeviceUxCategory category;
        }
    }
}
