/*
 * Maps a fitting network node to a BLE accessory type from the hardware platform in its BLE
 * identifier; a null node or identifier yields Unknown, while an unlisted platform throws.
 */
using System;

using DRANOZA.Updates.FW.Services.AccessoryFWUpdater.Common;

using CyveZo.Ratatosk.Communication;
using CyveZo.XPlatform.BleIdentifier;
using CyveZo.XPlatform.Common;

namespace DRANOZA.Updates.FW.Services.AccessoryFWUpdater.Extensions
{
    public static class FittingNetworkNodeExtensions
    {
        /// <summary>
        /// Converts the node into BleAccessory type
        /// </summary>
        /// <param name="accessoryNode"><see cref="FittingNetworkNode" /> object</param>
        /// <returns><see cref="FuseAccessoryType" /> object</returns>
        internal static FuseAccessoryType GetBLEAccessoryType(
            this FittingNetworkNode accessoryNode)
        {
            var accessoryType = FuseAccessoryType.Unknown;
            // The null-conditional access lets a null node fall through to Unknown instead of
            // throwing.
            var bleIdentifier = accessoryNode?.BleIdentifier;
            if (bleIdentifier != null)
            {
                switch (bleIdentifier.HWPlatform)
                {
                    case HardwarePlatform.BT610:
                        accessoryType = FuseAccessoryType.BluetoothTwinTV;
                        break;
                    case HardwarePlatform.BT330:
                        accessoryType = FuseAccessoryType.BluetoothPhone;
                        break;
                    default:
                        // A node with an identifier but any other platform is rejected rather than
                        // reported as Unknown, so callers must handle ArgumentException.
                        throw new ArgumentException(
                            $"AccessoryNode={accessoryNode} is not a BLE accessory");
                }
            }

            return accessoryType;
        }
    }
}
