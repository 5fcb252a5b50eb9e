/*
 * Event arguments that carry a layout item name, a total and a current count; only code in this
 * assembly can create them.
 */
using System;

namespace CyveZo.Ratatosk.Production
{
    public class StorageLayoutProgressEvent : EventArgs
    {
        public string Name { get; }
        public int Total { get; }
        public int Current { get; }

        internal StorageLayoutProgressEvent(string layoutItemName, int total, int current)
        {
            this.Name = layoutItemName;
            this.Total = total;
            this.Current = current;
        }

        public override string ToString()
        {
            // Renders, for example, "Name: Gain, Total: 10, Current: 3".
            return $"{nameof(Name)}: {Name}, {nameof(Total)}: {Total}, {nameof(Current)}: {Current}";
        }
    }
}
