/*
 * Presents a device that opens and closes to the host. Its actions call the device, labelled with
 * the Settings texts. Published states and offered event names both go through textOf, so each
 * published state matches an event name.
 */
using System.Collections.Generic;
using System.Linq;
using SOLNOTEC.BaseClass;
using SOLNOTEC.SDK.Extension;

namespace SOLNOTEC.SDK.Device
{
    /// <summary>
    /// The core of a tri-state device: "open", "close" and, where the device has it, "stop"
    /// actions, and the state published as the Settings texts (uiOpenFeedback, uiCloseFeedback,
    /// uiOpening, uiClosing), else as the state's name.
    /// </summary>
    public class CPLLCSDKDeviceTriState : CPLLCSDKDeviceCore
    {
        private readonly SOLNOTECTriStateDevice device;

        public CPLLCSDKDeviceTriState(ICPLLCOwner owner, SOLNOTECTriStateDevice device) : base(owner)
        {
            this.device = device;
        }

        public override void establishActions()
        {
            var settings = this.owner.Settings;
            this.addAction("open", settings.textOpen, this.device.setOpen);
            this.addAction("close", settings.textClose, this.device.setClose);
            // The "stop" action is registered only for a device whose hasStop is set.
            if (this.device.hasStop) { this.addAction("stop", settings.textStop, this.device.setStop); }
        }

        public override void update()
        {
            this.publish(this.textOf(this.device.state));
        }

        protected override IEnumerable<string> eventNames()
        {
            // Built from the same four states that update can publish, so the host's event list
            // and the published text agree.
            return new[] { SOLNOTECMoveState.opened, SOLNOTECMoveState.closed, SOLNOTECMoveState.opening, SOLNOTECMoveState.closing }.Select(this.textOf);
        }

        /// <summary>
        /// Maps a state to its Settings text. A state without a text of its own shows its enum
        /// name, so a null uiOpening gives "opening", and any state outside the four always gives
        /// its name.
        /// </summary>
        private string textOf(SOLNOTECMoveState state)
        {
            var settings = this.owner.Settings;
            string text;
            switch (state)
            {
                case SOLNOTECMoveState.opened: text = settings.uiOpenFeedback; break;
                case SOLNOTECMoveState.closed: text = settings.uiCloseFeedback; break;
                case SOLNOTECMoveState.opening: text = settings.uiOpening; break;
                case SOLNOTECMoveState.closing: text = settings.uiClosing; break;
                default: text = null; break;
            }
            return text ?? state.ToString();
        }
    }
}
