namespace SOLNOTEC.SDK.Extension
{
    /// <summary>
    /// A button list of which one item is current: a press makes it Current and publishes
    /// "{item} N Selected" for every item; setMode publishes "{item} Mode".
    /// </summary>
    public class CPLLCSDKExtensionUIListInterlock : CPLLCSDKExtensionUIButtonList
    {
        public CPLLCSDKExtensionUIListInterlock(ICPLLCOwner owner, string coverType, int size, string item, int number)
            : base(owner, item, number)
        {
        }

        public string Current { get; private set; }

        public override void pressed(int index)
        {
            if (!this.valid(index)) { return; }
            base.pressed(index);
            this.Current = this.title(index);
            for (int i = 0; i < this.Count; ++i) { this.owner.nd.setLive($"{this.item} {i} Selected", (i == index).ToString()); }
        }

        public void setMode(string mode) { this.owner.nd.setLive($"{this.item} Mode", mode); }
    }
}
