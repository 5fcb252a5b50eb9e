using System;
using System.Linq;
using CyveZo.Ratatosk;
using CyveZo.Ratatosk.Product;

namespace CyveZo.OperatingSystem.Dooku2.Controls
{
    /// <summary>
    /// Reads and writes the battery variant through the single BatteryVariantLayoutItem in the
    /// storage layout.
    /// </summary>
    public class BatteryVariantHandler : BlackboardComponent
    {
        private const string LayoutItemDisplayName = "BatteryVariantLayoutItem";

        /// <summary>
        /// Handles the writing of BatteryVariant to layout item.
        /// </summary>
        /// <param name="channel">The channel to use.</param>
        /// <param name="batteryVariant">The batteryVariant to write.</param>
        public void WriteBatteryVariant(Channel channel, BatteryVariant batteryVariant)
        {
            if (channel == null)
            {
                throw new ArgumentNullException(nameof(channel));
            }

            // Both read and write go through the layout item with direct memory access, so without
            // that access they fail before the layout is touched.
            if (!channel.IsDirectMemoryAccessGranted)
            {
                throw new NotSupportedException("Cannot write BatteryVariant since DirectMemoryAccess is not granted");                
            }

            // Fetch Batteryvariant layout item
            var batteryVariantLayoutItem = Blackboard.StorageLayout.LayoutItems.Values
                .OfType<BatteryVariantLayoutItem>()
                .FirstOrDefault();

            if (batteryVariantLayoutItem == null)
            {
                throw new BlackboardException("Missing a LayoutItem of type BatteryVariantLayoutItem in the layout");                
            }

            // Set BatteryVariant-property
            batteryVariantLayoutItem.Batteryvariant = batteryVariant;

            // Write the entire layout item
            batteryVariantLayoutItem.Write(channel);
        }

        /// <summary>
        /// Handles the reading of BatteryVariant from layout item.
        /// </summary>
        /// <param name="channel">The channel to use.</param>
        /// <returns>The read BatteryVariant or null</returns>
        public BatteryVariant ReadBatteryVariant(Channel channel)
        {
            if (channel == null)
            {
                throw new ArgumentNullException(nameof(channel));
            }

            if (!channel.IsDirectMemoryAccessGranted)
            {
                throw new NotSupportedException("Cannot read BatteryVariant since DirectMemoryAccess is not granted");                
            }

            // Fetch Batteryvariant layout item
            var batteryVariantLayoutItem = Blackboard.StorageLayout.LayoutItems.Values
                .OfType<BatteryVariantLayoutItem>()
                .FirstOrDefault();

            if (batteryVariantLayoutItem == null)
            {
                throw new BlackboardException("Missing a LayoutItem of type BatteryVariantLayoutItem in the layout");                
            }

            // Read the entire layout item
            batteryVariantLayoutItem.Read(channel);

            // read BatteryVariant property
            return batteryVariantLayoutItem.Batteryvariant;
        }
    }
}
