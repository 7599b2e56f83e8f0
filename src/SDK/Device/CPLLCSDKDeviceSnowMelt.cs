using System;
using System.Collections.Generic;
using SOLNOTEC.BaseClass;
using SOLNOTEC.SDK.Extension;

namespace SOLNOTEC.SDK.Device
{
    /// <summary>
    /// The core of a snow melt system: "on" and "off" actions (with Settings.hasActions) and its
    /// mode published as the state.
    /// </summary>
    public class CPLLCSDKDeviceSnowMelt : CPLLCSDKDeviceCore
    {
        private readonly SOLNOTECSnowMeltDevice device;

        public CPLLCSDKDeviceSnowMelt(ICPLLCOwner owner, SOLNOTECSnowMeltDevice device) : base(owner)
        {
            this.device = device;
        }

        public override void establishActions()
        {
            this.addOnOff(this.device.setOn, this.device.setOff);
        }

        public override void update()
        {
            this.publish(this.device.mode.ToString());
        }

        protected override IEnumerable<string> eventNames()
        {
            return Enum.GetNames(typeof(SOLNOTECSnowMeltMode));
        }
    }
}
