using System;
using SOLNOTEC.BaseClass;
using SOLNOTEC.SDK.Extension;

namespace SOLNOTEC.SDK.Device
{
    /// <summary>
    /// The core of an event list: Number entries, 1-based, each "name|triggers" from the host's
    /// configuration item "Event N"; trigger(N) raises the event named by entry N.
    /// </summary>
    public class CPLLCSDKDeviceEventList : CPLLCSDKDeviceCore
    {
        private readonly string[][] entries;

        public CPLLCSDKDeviceEventList(ICPLLCOwner owner, SOLNOTECBaseDevice device, int number) : base(owner)
        {
            this.entries = new string[number][];
        }

        public int Number => this.entries.Length;

        public override void RetrieveAttributes()
        {
            for (int i = 1; i <= this.Number; ++i)
            {
                this.entries[i - 1] = this.owner.nd.getString($"Event {i}")?.Split(new[] { '|' }, 2);
            }
        }

        /// <summary>
        /// Entry index as { name, triggers }; null outside 1..Number or when not configured.
        /// </summary>
        public string[] getValues(int index)
        {
            return index >= 1 && index <= this.Number ? this.entries[index - 1] : null;
        }

        /// <summary>
        /// False when entry index has no name.
        /// </summary>
        public bool trigger(int index)
        {
            var values = this.getValues(index);
            if (values == null || string.IsNullOrEmpty(values[0])) { return false; }
            this.owner.nd.setLive(StateKey, values[0]);
            this.owner.raiseEvent(values[0]);
            return true;
        }
    }
}
