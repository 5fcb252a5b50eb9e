/*
 * Reads and writes the battery variant kept in the "BatteryVariantIdentification" layout item of
 * the blackboard's storage layout, over a channel that must have direct memory access. Two formats
 * are handled: a plain BatteryVariant value read from bytes 2 and 3 of the item, and a version-2
 * layout item copied as a whole. Each method checks the channel, looks the item up by display name
 * and branches on its runtime type; a type it does not expect raises NotSupportedException. The
 * item object belongs to the storage layout, so reads and writes also change what the blackboard
 * holds in memory.
 */
using System;
using CyveZo.OperatingSystem.Dooku2.Controls;
using CyveZo.Ratatosk;
using CyveZo.Ratatosk.NvramLayout;
using CyveZo.Ratatosk.Product;

namespace CyveZo.OperatingSystem.Dooku3.Controls
{
    public class BatteryVariantHandler : BlackboardComponent
    {
        /// <summary>
        /// Display name all four methods use to find the item; it must match the name in the
        /// storage layout.
        /// </summary>
        public const string LayoutItemDisplayName = "BatteryVariantIdentification";

        public void WriteBatteryVariant(Channel channel, BatteryVariant batteryVariant)
        {
            if (channel == null) throw new ArgumentNullException("channel");
            if (!channel.IsDirectMemoryAccessGranted) throw new NotSupportedException("Cannot write BatteryVariant since DirectMemoryAccess is not granted");
            // find the battery variant layout item
            var layoutItem = this.Blackboard.StorageLayout.GetLayoutItemByDisplayName<LayoutItem>(BatteryVariantHandler.LayoutItemDisplayName); //"BatteryVariantIdentification"
            // write it
            
            if (layoutItem is BatteryVariantLayoutItem)
            {
                var batteryItem = layoutItem as BatteryVariantLayoutItem;
                batteryItem.Batteryvariant = batteryVariant;
                layoutItem.Write(channel);
            }
            else if (layoutItem is BatteryVariantLayoutItemVersion2)
            {
                // For a version-2 item the value is written through a temporary
                // BatteryVariantLayoutItem placed at the same start address, so the stored
                // version-2 object is left unchanged in memory; BeforeWrite is called on the
                // temporary item before Write.
                var batteryVariantlayoutItem = new BatteryVariantLayoutItem
                {
                    StartAddress = layoutItem.StartAddress,
                    Batteryvariant = batteryVariant
                };
                batteryVariantlayoutItem.BeforeWrite();
                batteryVariantlayoutItem.Write(channel);
            }
            else
            {
                throw new NotSupportedException("Layoutitem with name: " + BatteryVariantHandler.LayoutItemDisplayName + " is a wrong type");
            }
        }

        public void WriteBatteryVariantVer2(Channel channel, BatteryVariantLayoutItemVersion2 batteryVariantLayoutItem)
        {
            if (channel == null) throw new ArgumentNullException("channel");
            if (!channel.IsDirectMemoryAccessGranted) throw new NotSupportedException("Cannot write BatteryVariant since DirectMemoryAccess is not granted");

            // find the battery variant layout item
            var layoutItem = this.Blackboard.StorageLayout.GetLayoutItemByDisplayName<LayoutItem>(BatteryVariantHandler.LayoutItemDisplayName); //"BatteryVariantIdentification"

            if (layoutItem is BatteryVariantLayoutItemVersion2)
            {
                // Reading first means that if the stored item is larger than
                // batteryVariantLayoutItem.Size, its bytes past that length keep the values just
                // read from the device, while the first Size bytes are replaced by the caller's
                // item.
                layoutItem.Read(channel);
                layoutItem.SetRange(0, batteryVariantLayoutItem.GetRange(0, batteryVariantLayoutItem.Size));
                layoutItem.Write(channel);
            }
            else
            {
                throw new NotSupportedException("Layoutitem with name: " + BatteryVariantHandler.LayoutItemDisplayName + " has a wrong type");
            }
        }

        public BatteryVariant ReadBatteryVariant(Channel channel)
        {
            if (channel == null) throw new ArgumentNullException("channel");
            if (!channel.IsDirectMemoryAccessGranted) throw new NotSupportedException("Cannot read BatteryVariant since DirectMemoryAccess is not granted");
            // find the battery variant layout item
            var layoutItem = this.Blackboard.StorageLayout.GetLayoutItemByDisplayName<LayoutItem>(BatteryVariantHandler.LayoutItemDisplayName); //"BatteryVariantIdentification"
            // read it
            layoutItem.Read(channel);
            // The variant is the 16-bit value at byte offsets 2 and 3, decoded by BitConverter in
            // the host's byte order. There is no type check here, so any layout item found under
            // the name is read this way.
            UInt16 variant = BitConverter.ToUInt16(layoutItem.GetRange(2, 2), 0);
            return (BatteryVariant)variant;
        }

        public BatteryVariantLayoutItemVersion2 ReadBatteryVariantVer2(Channel channel)
        {
            if (channel == null) throw new ArgumentNullException("channel");
            if (!channel.IsDirectMemoryAccessGranted) throw new NotSupportedException("Cannot read BatteryVariant since DirectMemoryAccess is not granted");

            // find the battery variant layout item
            var layoutItem = this.Blackboard.StorageLayout.GetLayoutItemByDisplayName<LayoutItem>(BatteryVariantHandler.LayoutItemDisplayName); //"BatteryVariantIdentification"
            
            // read it
            layoutItem.Read(channel);

            if (layoutItem is BatteryVariantLayoutItemVersion2)
            {
                // Even with the right type, only layout version 2 is accepted. The object returned
                // is the storage layout's own item, so the caller shares it with the blackboard.
                if (((BatteryVariantLayoutItemVersion2)layoutItem).ItemLayoutVersion == 2)
                {
                    return (BatteryVariantLayoutItemVersion2)layoutItem;
                }
                else
                {
                    throw new NotSupportedException(string.Format("Layoutitem in HI has version: {0}, only version 2 is supported",
                        ((BatteryVariantLayoutItemVersion2)layoutItem).ItemLayoutVersion));
                }
            }
            else
            {
                throw new NotSupportedException("Layoutitem with name: " + BatteryVariantHandler.LayoutItemDisplayName + " is a wrong type");
            }
        }
    }
}
