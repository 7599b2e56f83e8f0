using System;
using System.Collections.Generic;
using SOLNOTEC.BaseClass;
using SOLNOTEC.SDK.Extension;
using SOLNOTEC.SDK.Platform;

namespace SOLNOTEC.SDK.Device
{
    /// <summary>
    /// The core of a button list: items set by setItems, a "press-N" action per item; a press by
    /// the host reaches onButtonPressed, and one at the device is only published.
    /// </summary>
    public class CPLLCSDKDeviceButtonList : CPLLCSDKDeviceCore
    {
        public Action<int> onButtonPressed;
        protected CPLLCSDKExtensionUIButtonList _list;
        private readonly SOLNOTECListButtonsDevice device;

        public CPLLCSDKDeviceButtonList(ICPLLCOwner owner, SOLNOTECListButtonsDevice device, string item, int number) : base(owner)
        {
            this.device = device;
            this._list = this.newList(item, number);
        }

        public void setItems(List<string[]> items, object options) { this._list.setItems(items); }

        public string[] getValues(int index) { return this._list.values(index); }

        public void press(int index)
        {
            this._list.pressed(index);
            this.onButtonPressed?.Invoke(index);
        }

        public void pressedAtDevice(int index) { this._list.pressed(index); }

        public override void establishActions()
        {
            for (int i = 0; i < this._list.Count; ++i)
            {
                int index = i;
                this.addAction($"press-{index}", this._list.title(index), () => this.press(index));
            }
        }

        public override void update() { this._list.publish(); }

        protected virtual CPLLCSDKExtensionUIButtonList newList(string item, int number)
        {
            return new CPLLCSDKExtensionUIButtonList(this.owner, item, number);
        }

        /// <summary>
        /// The device, the owner and the owner's settings, for a derived core's list.
        /// </summary>
        protected SOLNOTECListButtonsDevice getDevice() { return this.device; }

        protected ICPLLCOwner getOwner() { return this.owner; }

        protected CPLLCSDKExtensionSettings getSettings() { return this.owner.Settings; }
    }
}
