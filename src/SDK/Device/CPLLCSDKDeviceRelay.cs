using System.Collections.Generic;
using SOLNOTEC.BaseClass;
using SOLNOTEC.SDK.Extension;

namespace SOLNOTEC.SDK.Device
{
    /// <summary>
    /// The core of a relay: "on" and "off" actions (with Settings.hasActions or
    /// hasFeedbackActions) that call setOpen and setClose, and the relay's state published as
    /// Settings.uiOpenFeedback or uiCloseFeedback.
    /// </summary>
    public class CPLLCSDKDeviceRelay : CPLLCSDKDeviceCore
    {
        private readonly SOLNOTECRelayDevice device;

        public CPLLCSDKDeviceRelay(ICPLLCOwner owner, SOLNOTECRelayDevice device) : base(owner)
        {
            this.device = device;
        }

        public override void establishActions()
        {
            var settings = this.owner.Settings;
            if (!settings.hasActions && !settings.hasFeedbackActions) { return; }
            this.addAction("on", settings.textOpen, this.device.setOpen);
            this.addAction("off", settings.textClose, this.device.setClose);
        }

        public override void update()
        {
            this.publish(this.device.isOn ? this.owner.Settings.uiOpenFeedback : this.owner.Settings.uiCloseFeedback);
        }

        protected override IEnumerable<string> eventNames()
        {
            return new[] { this.owner.Settings.uiOpenFeedback, this.owner.Settings.uiCloseFeedback };
        }
    }
}
