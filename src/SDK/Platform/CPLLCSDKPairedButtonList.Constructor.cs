/*
 * Builds a paired button list. It records the device and the testing flag, and sets Settings to
 * offer actions and events. It then picks an interlock or plain list core. The core's attributes
 * are set up, then its properties.
 */
namespace SOLNOTEC.SDK.Platform
{
    using Crestron.DeviceDrivers.SDK.EntityModel;

    using SOLNOTEC.BaseClass;
    using SOLNOTEC.SDK.Definitions;
    using SOLNOTEC.SDK.Device;

    public partial class CPLLCSDKPairedButtonList
    {
        /// <summary>
        /// Pairs a list of at most number buttons; a ui of DeviceUi.Interlock makes an interlock
        /// list, of which one item is current.
        /// </summary>
        public CPLLCSDKPairedButtonList(CPLLCSDKPlatform owner, SOLNOTECListButtonsDevice device, string ui, object first, object second, int number, bool testing, object third)
            : base(owner, device.ID)
        {
            Device = device;
            _device = device;
            Base = this;
            Entity = this;
            // The ?. skips disposal when no core was assigned.
            disposeWrapper = () => _core?.Dispose();
            _module = nameof(CPLLCSDKPairedButtonList);
            isTesting = testing;
            Settings.isTesting = testing;
            UxCategory = DeviceUxCategory.Other;
            Settings.ui = ui;
            Settings.hasActions = true;
            Settings.hasEvents = true;

            // nameof yields "Interlock", so only that exact ui text gives an interlock list; any
            // other value, null included, gives a plain button list.
            _core = ui == nameof(DeviceUi.Interlock)
                ? new CPLLCSDKDeviceListInterlock(Base, device, "Button", number)
                : new CPLLCSDKDeviceButtonList(Base, device, "Button", number);

            // The core gets this extension's ApplyConfigurationItems so its attributes hook into
            // configuration passes.
            _core.establishAttributes(this.ApplyConfigurationItems);
            _core.establishProperties();
        }
    }
}
