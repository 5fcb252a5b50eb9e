using System;
using System.Linq;

using CyveZo.Ratatosk.Communication;

namespace CyveZo.Ratatosk
{
    using CyveZo.XPlatform.BleIdentifier;

    /// <summary>
    /// Extension methods that is specifically related to the FittingNetworkNode class, thus not relevant anywhere else than in conjunction with the <see cref="FittingNetworkNode"/> class. 
    /// When this class is moved to a restructured assembly hierarchy, it ought to be packaged with the FittingNetworkNode class.
    /// </summary>
    internal static class FittingNetworkNodeExtensions
    {
        /// <summary>
        /// Prefers the serial number, then the device id, then the address.
        /// </summary>
        public static string GetIdentifier(this FittingNetworkNode node)
        {
            if (node.HasValidSerialNumber())
            {
                return "SerialNumber: " + node.SerialNumber;
            }

            if (node.DeviceId != null)
            {
                return "DeviceId: " + node.DeviceId.ToHexString();
            }

            return $"DeviceIdentifier: {node.Address}";
        }

        public static bool HasValidSerialNumber(this FittingNetworkNode node)
        {
            // A serial number made only of '0' characters counts as not valid.
            return !node.SerialNumber.IsNullOrEmpty() && node.SerialNumber.Any(c => c != '0');
        }

        public static void MusBeBleNodeOrThrow(this FittingNetworkNode node)
        {
            if (node == null)
            {
                throw new ArgumentNullException(nameof(node));
            }
            // Uses HasFlag, so an address that combines BLE with other protocols still passes.
            if (!node.Address.Protocols.HasFlag(Protocols.Ble))
            {
                throw new ArgumentException("Not a BLE device", nameof(node));
            }
        }

        /// <summary>
        /// Nullable Side has a really ugly semantic. When null is passed, the method converts it into Right side, to guarantee backwards compatibility. 
        /// If Side is some value different from null and different from the 3 values left, right, or unknown, the method throws ArgumentOutOfRange exception. 
        /// This is 'thought-of'. In other words - NullableSide is always either null, or Side.right; left or unknown
        ///  </summary>
        public static Side ConvertSide(this Side? side)
        {
            // A null side becomes Right. Any value outside Left, Right and Unknown falls through
            // to the exception below.
            switch (side)
            {
                case Side.Left:
                    return Side.Left;
                case Side.Right:
                    return Side.Right;
                case Side.Unknown:
                    return Side.Unknown;
                default:
                {
                    if (side == null)
                    {
                        //For to prevent breaking changes, passing: 'null' ==> Side.Right; 
                        return Side.Right;
                    }
                }
                break;
            }

            throw new ArgumentOutOfRangeException(nameof(side), side, "Unrecognized side");
        }

        public static Platform TryCreatePlatform(string platformName)
        {
            if (String.IsNullOrEmpty(platformName))
            {
                return null;
            }

            // Any failure, such as an unknown or non-Coyote name, gives null instead of an
            // exception.
            try
            {
                return Platform.CreatePlatform(platformName);
            }
            catch
            {
                return null;
            }
        }
    }
}
