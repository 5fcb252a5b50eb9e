using System;
using CyveZo.Ratatosk.Product;
using System.Linq;

namespace CyveZo.Ratatosk.Platforms.OperatingSystem.Dooku1
{
	/// <summary>
	/// Uses the <see cref="BatteryVariantLayoutItem"/> to set the <see cref="BatteryVariant"/> field.
	/// </summary>
	public class BatteryVariantHandler : BlackboardComponent
	{
        private const string LayoutItemDisplayName = "BatteryVariantLayoutItem";

	    /// <summary>
        /// Writes a the <see cref="BatteryVariant"/> to the NVRAM. Is also used for the tester
        /// </summary>
        /// <param name="channel">The <see cref="Channel"/> that is in use.</param>
        /// <param name="batteryVariant">The <see cref="BatteryVariant"/> you will to write on the NVRAM.</param>
		/// <exception cref="System.NotSupportedException"> For the protocols that are not supported.</exception>
        public void WriteBatteryVariant(Channel channel,BatteryVariant batteryVariant)
        {
            // Writing is supported only over the wired I2C link; other protocols throw before
            // the layout is touched.
            if (channel == null)
                throw new ArgumentNullException("channel");
          
            if (channel.CurrentProtocol != Protocols.I2C)
                throw new NotSupportedException("Unsupported protocol: " + channel.CurrentProtocol);

            // Only the first battery-variant item found in the storage layout is used.
            var layoutItem = Blackboard.StorageLayout.LayoutItems.Values.OfType<BatteryVariantLayoutItem>().FirstOrDefault();
            if (layoutItem == null)
                throw new BlackboardException("Missing a LayoutItem of type BatteryVariantLayoutItem in the layout");
          
            // Setting the variant also refreshes the item's data bytes and checksum, so Write
            // sends consistent bytes.
            layoutItem.Batteryvariant = batteryVariant;
            layoutItem.Write(channel);
        }
		
		/// <summary>
        /// Reads a the <see cref="BatteryVariant"/> to the NVRAM. Is also used for the tester
        /// </summary>
        /// <param name="channel">The <see cref="Channel"/> that is in use.</param>
		/// <exception cref="System.NotSupportedException"> For the protocols that are not supported.</exception>
        public BatteryVariant ReadBatteryVariant(Channel channel)
        {
            if (channel == null)
                throw new ArgumentNullException("channel");
          
            if (channel.CurrentProtocol != Protocols.I2C)
                throw new NotSupportedException("Unsupported protocol: " + channel.CurrentProtocol);

            // This is the same lookup as in WriteBatteryVariant, and a missing item raises the
            // same exception.
            var layoutItem = Blackboard.StorageLayout.LayoutItems.Values.OfType<BatteryVariantLayoutItem>().FirstOrDefault();
            if (layoutItem == null)
                throw new BlackboardException("Missing a LayoutItem of type BatteryVariantLayoutItem in the layout");
          
            layoutItem.Read(channel);
            // Read fills the item's data and AfterRead parses it, so the variant returned reflects
            // what is in device memory.
            return layoutItem.Batteryvariant;
        }
	}
	
}
