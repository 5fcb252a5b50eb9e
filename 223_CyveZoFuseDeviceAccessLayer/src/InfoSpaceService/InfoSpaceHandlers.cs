using System.Collections.Generic;
using System.Linq;
using CyveZo.Fuse.Common;
using CyveZo.Ratatosk;
using CyveZo.Ratatosk.NvramLayout;

namespace CyveZo.Fuse.DeviceAccessLayer.InfoSpaceService
{
    /// <summary>
    /// Reads and writes one of the fitting software's layout items of an instrument's storage layout.
    /// The item's data is its content
    /// past its header; the layout last handled for each side is kept, so a side's data can be had again.
    /// </summary>
    internal sealed class FittingSoftwareLayoutItemHandler
    {
        private readonly string _LayoutItemName;
        private readonly Dictionary<EarSide, StorageLayout> _Layouts = new Dictionary<EarSide, StorageLayout>();

        public FittingSoftwareLayoutItemHandler(string layoutItemName)
        {
            _LayoutItemName = layoutItemName;
        }

        private LayoutItem GetLayoutItem(StorageLayout layout)
        {
            if (layout == null)
                return null;
            var pii = layout.ProductIdentificationItem;
            if (pii != null && (pii.Side == Side.Left || pii.Side == Side.Right))
                _Layouts[pii.Side == Side.Left ? EarSide.LEFT_EAR : EarSide.RIGHT_EAR] = layout;
            LayoutItem item;
            return layout.LayoutItems.TryGetValue(_LayoutItemName, out item) ? item : null;
        }

        public byte[] GetData(StorageLayout layout)
        {
            var item = GetLayoutItem(layout);
            return item == null ? null : item.GetRange(0, item.Size - item.MinimumSize);
        }

        public void SetData(StorageLayout layout, byte[] data)
        {
            var item = GetLayoutItem(layout);
            if (item == null || data == null)
                return;
            // The item's size follows the data, kept even.
            item.Size = item.MinimumSize + data.Length + data.Length % 2;
            item.SetRange(0, data);
            if (item.IsInFittingBlock && layout.FittingBlock != null && layout.FittingBlock.FindItem(item) != null)
                layout.FittingBlock.CopyDataFrom(item);
        }

        public void ReadLayoutItem(Channel channel, StorageLayout layout)
        {
            var item = GetLayoutItem(layout);
            if (item != null)
                item.Read(channel);
        }

        public void WriteLayoutItem(Channel channel, StorageLayout layout)
        {
            var item = GetLayoutItem(layout);
            if (item != null)
                item.Write(channel);
        }

        /// <summary>
        /// Writes the data only where it differs from what the item holds.
        /// </summary>
        public void WriteLayoutItemOptimized(Channel channel, StorageLayout layout, byte[] data)
        {
            var current = GetData(layout);
            if (current != null && data != null && current.SequenceEqual(data))
                return;
            SetData(layout, data);
            WriteLayoutItem(channel, layout);
        }

        public byte[] ReadInfoSpaceData(EarSide side)
        {
            StorageLayout layout;
            return _Layouts.TryGetValue(side, out layout) ? GetData(layout) : null;
        }
    }

    /// <summary>
    /// The fitting block's FittingSoftwareInfoSpace item (the info space: audiograms, first fitting date ...).
    /// </summary>
    public static class FittingSoftwareInfoSpaceHandler
    {
        private static readonly FittingSoftwareLayoutItemHandler _Handler = new FittingSoftwareLayoutItemHandler(FeatureIDs.FittingSoftwareInfoSpace);

        public static byte[] GetData(StorageLayout layout) { return _Handler.GetData(layout); }
        public static void SetData(StorageLayout layout, byte[] data) { _Handler.SetData(layout, data); }
        public static void ReadLayoutItem(Channel channel, StorageLayout layout) { _Handler.ReadLayoutItem(channel, layout); }
        public static void WriteLayoutItem(Channel channel, StorageLayout layout) { _Handler.WriteLayoutItem(channel, layout); }
        public static void WriteLayoutItemOptimized(Channel channel, StorageLayout layout, byte[] data) { _Handler.WriteLayoutItemOptimized(channel, layout, data); }
        public static byte[] ReadInfoSpaceData(EarSide side) { return _Handler.ReadInfoSpaceData(side); }
    }

    /// <summary>
    /// The FittingSoftwareDataItem layout item (the algorithm info space).
    /// </summary>
    public static class FittingSoftwareDataItemInfoSpaceHandler
    {
        private static readonly FittingSoftwareLayoutItemHandler _Handler = new FittingSoftwareLayoutItemHandler(FittingSoftwareData.LayoutItemName);

        public static byte[] GetData(StorageLayout layout) { return _Handler.GetData(layout); }
        public static void SetData(StorageLayout layout, byte[] data) { _Handler.SetData(layout, data); }
        public static void ReadLayoutItem(Channel channel, StorageLayout layout) { _Handler.ReadLayoutItem(channel, layout); }
        public static void WriteLayoutItem(Channel channel, StorageLayout layout) { _Handler.WriteLayoutItem(channel, layout); }
        public static byte[] ReadInfoSpaceData(EarSide side) { return _Handler.ReadInfoSpaceData(side); }
    }

    /// <summary>
    /// The instrument's ADL (data-logging) layout item, named "ADL".
    /// </summary>
    public static class ADLLayoutDataHandler
    {
        private static readonly FittingSoftwareLayoutItemHandler _Handler = new FittingSoftwareLayoutItemHandler("ADL");

        public static void SetData(StorageLayout layout, byte[] data) { _Handler.SetData(layout, data); }
        public static void WriteLayoutItem(Channel channel, StorageLayout layout) { _Handler.WriteLayoutItem(channel, layout); }
        public static byte[] ReadADLData(EarSide side) { return _Handler.ReadInfoSpaceData(side) ?? new byte[0]; }
    }
}
