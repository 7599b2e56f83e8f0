using System.Collections.Generic;
using System.Linq;

namespace SOLNOTEC.SDK.Extension
{
    /// <summary>
    /// The items of a button list as the host shows them: each { title, tool tip, icon, values...
    /// }, at most number of them, published as "{item} N" (title); a press publishes
    /// "{item} Pressed".
    /// </summary>
    public class CPLLCSDKExtensionUIButtonList
    {
        protected readonly ICPLLCOwner owner;
        protected readonly string item;
        private readonly int number;
        private List<string[]> items = new List<string[]>();

        public CPLLCSDKExtensionUIButtonList(ICPLLCOwner owner, string item, int number)
        {
            this.owner = owner;
            this.item = item;
            this.number = number;
        }

        public int Count => this.items.Count;

        public void setItems(List<string[]> items)
        {
            this.items = items.Take(this.number).ToList();
        }

        public string title(int index) { return this.valid(index) ? this.items[index][0] : null; }

        /// <summary>
        /// The values an item hands back: everything after its icon.
        /// </summary>
        public string[] values(int index)
        {
            return this.valid(index) ? this.items[index].Skip(3).ToArray() : new string[0];
        }

        public virtual void pressed(int index)
        {
            if (this.valid(index)) { this.owner.nd.setLive($"{this.item} Pressed", this.title(index)); }
        }

        public void publish()
        {
            for (int i = 0; i < this.items.Count; ++i) { this.owner.nd.setLive($"{this.item} {i}", this.title(i)); }
        }

        protected bool valid(int index) { return index >= 0 && index < this.items.Count && this.items[index].Length > 0; }
    }
}
