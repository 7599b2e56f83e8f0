/*
 * Builds a paired event list. It records the device and the testing flag and sets Settings to
 * offer events. Its core then sets up attributes before properties.
 */
namespace SOLNOTEC.SDK.Platform
{
    using Crestron.DeviceDrivers.SDK.EntityModel;

    using SOLNOTEC.BaseClass;
    using SOLNOTEC.SDK.Device;

    public partial class CPLLCSDKPairedEventList
    {
        /// <summary>
        /// Pairs a list of number events, each configured by the host as "name|triggers".
        /// </summary>
        public CPLLCSDKPairedEventList(CPLLCSDKPlatform owner, SOLNOTECBaseDevice device, object first, object second, int number, bool testing)
            : base(owner, device.ID)
        {
            Device = device;
            _device = device;
            Base = this;
            Entity = this;
            disposeWrapper = () => _core?.Dispose();
            _module = nameof(CPLLCSDKPairedEventList);
            isTesting = testing;
            Settings.isTesting = testing;
            UxCategory = DeviceUxCategory.Other;
            Settings.hasEvents = true;

            // number is handed to the core, which is sized to that many configurable events.
            _core = new CPLLCSDKDeviceEventList(Base, device, number);
            _core.establishAttributes(this.ApplyConfigurationItems);
            _core.establishProperties();
        }
    }
}
