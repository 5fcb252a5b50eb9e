using System;
using CyveZo.Ratatosk.NvramLayout;
using CyveZo.Ratatosk.Properties;

namespace CyveZo.Ratatosk.NvramLayout
{
    /// <summary>
    /// Convenience helper methods for <see cref="LayoutItem"/>.
    /// </summary>
    public static class LayoutItemHelpers
    {
        /// <summary>
        /// Returns true if the layout item is wholly or partly within a flash write protected area.
        /// </summary>
        /// <param name="item">The layout item to examine.</param>
        /// <param name="channel">The channel to examine.</param>
        public static bool IsItemInWriteProtectedArea(this LayoutItem item, Channel channel)
        {
            if (channel == null)
            {
                throw new ArgumentNullException("channel");
            }

            if (channel.Platform == null)
            {
                throw new CommunicationException(Properties.Resources.PlatformNotSetOnChannel);
            }

            // The item end passed on is start plus size minus one, its last byte, and the protected
            // end is compared inclusively.
            return channel.Platform.UsingFlashWriteProtection && LayoutItemHelpers.IsWithinAddressRange(item.StartAddress, item.StartAddress + (int)item.Size - 1, channel.Platform.FlashWriteProtectedStart, channel.Platform.FlashWriteProtectedEnd);

        }

        /// <summary>
        /// Ranges are inclusive at both ends; true when either item end lies in the protected range
        /// or the item fully encloses it.
        /// </summary>
        internal static bool IsWithinAddressRange(int itemAddressStart, int itemAddressEnd, int protectedStart, int protectedEnd)
        {
            // If the layout item range is inside the protected range, return true.
            if (itemAddressStart >= protectedStart && itemAddressStart <= protectedEnd)
            {
                return true;
            }

            if (itemAddressEnd >= protectedStart && itemAddressEnd <= protectedEnd)
            {
                return true;
            }

            // Catches an item that covers the protected range completely, which the two endpoint
            // checks above would miss.
            if (protectedStart >= itemAddressStart && protectedEnd <= itemAddressEnd)
            {
                return true;
            }

            return false;
        }
    }
}
