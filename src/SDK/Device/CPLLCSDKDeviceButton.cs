using System.Collections.Generic;
using SOLNOTEC.BaseClass;
using SOLNOTEC.SDK.Extension;

namespace SOLNOTEC.SDK.Device
{
    /// <summary>
    /// The core of a button: a "trigger" action (with Settings.hasActions), and triggerEvent,
    /// which publishes "Triggered" and raises that event.
    /// </summary>
    public class CPLLCSDKDeviceButton : CPLLCSDKDeviceCore
    {
        public const string Triggered = "Triggered";
        private readonly SOLNOTECButtonDevice device;

        public CPLLCSDKDeviceButton(ICPLLCOwner owner, SOLNOTECButtonDevice device) : base(owner)
        {
            this.device = device;
        }

        public override void establishActions()
        {
            if (this.owner.Settings.hasActions) { this.addAction("trigger", this.device.Name, this.triggerEvent); }
        }

        public void triggerEvent()
        {
            this.owner.nd.setLive(StateKey, Triggered);
            this.deviceEvent(Triggered);
        }

        protected override IEnumerable<string> eventNames() { return new[] { Triggered }; }
    }
}
