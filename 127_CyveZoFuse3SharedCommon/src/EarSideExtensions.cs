/*
 * Converts between the ear side, transducer side, device configuration, power level and receiver
 * type enums with switch tables that fall back to None, Unassigned, Unknown or NotDefined for
 * unmatched input, and adds a case-insensitive string-to-enum parser. The side conversions are
 * inverses only for Left and Right. ToPowerLevel and ToDeviceConfiguration together fold open
 * configurations onto closed ones, and the isMaRie flag decides which low-power configuration
 * comes back.
 */
using CyveZo.XPlatform.BleIdentifier;
using CyveZo.XPlatform.Common;
using CyveZo.XPlatform.HardwareExtensions;

namespace CyveZo.Fuse3.Shared.Common
{
    /// <summary>
    /// Provides extensions methods for EarSide
    /// </summary>
    public static class EarSideExtensions
    {
        /// <summary>
        /// Only Left and Right carry over; Unassigned and any other transducer side give None, so
        /// ToTransducerSide(ToEarSide(x)) returns Unassigned for them.
        /// </summary>
        public static EarSide ToEarSide(this TransducerSide side)
        {
            EarSide earSide = EarSide.None;

            switch (side)
            {
                case TransducerSide.Left:
                    earSide = EarSide.Left;
                    break;
                case TransducerSide.Right:
                    earSide = EarSide.Right;
                    break;
                default:
                    break;
            }

            return earSide;
        }

        public static TransducerSide ToTransducerSide(this EarSide side)
        {
            // None and any other non-left/right side become Unassigned.
            TransducerSide transducerSide = TransducerSide.Unassigned;

            switch (side)
            {
                case EarSide.Left:
                    transducerSide = TransducerSide.Left;
                    break;
                case EarSide.Right:
                    transducerSide = TransducerSide.Right;
                    break;
                default:
                    break;
            }

            return transducerSide;
        }

        public static PowerLevel ToPowerLevel(this DeviceConfiguration deviceConfiguration)
        {
            // Unlisted configurations, those without a receiver among them, give Unknown.
            PowerLevel powerLevel = PowerLevel.Unknown;
            switch (deviceConfiguration)
            {
                case DeviceConfiguration.HighPowerClosed:
                case DeviceConfiguration.HighPowerOpen:
                    powerLevel = PowerLevel.High;
                    break;
                case DeviceConfiguration.NormalPowerClosed:
                case DeviceConfiguration.NormalPowerOpen:
                    powerLevel = PowerLevel.Normal;
                    break;
                case DeviceConfiguration.LowPowerLowNoiseClosed:
                case DeviceConfiguration.LowPowerLowNoiseOpen:
                // MaRIE counts as low power, so it shares a level with the low-noise
                // configurations; ToDeviceConfiguration needs isMaRie set to get it back.
                case DeviceConfiguration.MaRIE:
                    powerLevel = PowerLevel.Low;
                    break;
                default:
                    break;
            }
            return powerLevel;
        }

        public static DeviceConfiguration ToDeviceConfiguration(this PowerLevel powerLevel, bool isMaRie)
        {
            // NotDefined is returned for unlisted power levels. The round trip is lossy: open and
            // closed configurations both come back as the closed one.
            DeviceConfiguration deviceConfiguration = DeviceConfiguration.NotDefined;

            switch (powerLevel)
            {
                case PowerLevel.High:
                    deviceConfiguration = DeviceConfiguration.HighPowerClosed;
                    break;
                case PowerLevel.Normal:
                    deviceConfiguration = DeviceConfiguration.NormalPowerClosed;
                    break;
                case PowerLevel.Low:
                    // Example: MaRIE maps to Low, and Low with isMaRie true maps back to MaRIE,
                    // while with false it becomes LowPowerLowNoiseClosed.
                    deviceConfiguration = isMaRie ? DeviceConfiguration.MaRIE : DeviceConfiguration.LowPowerLowNoiseClosed;
                    break;
                default:
                    break;
            }

            return deviceConfiguration;
        }

        /// <summary>
        /// Only the MaRIE configuration yields the MaRIE receiver type; every other value,
        /// NotDefined included, yields RIE.
        /// </summary>
        public static ReceiverType ToReceiverType(this DeviceConfiguration deviceConfiguration, AlgoPackage algo)
        {
            if (deviceConfiguration == DeviceConfiguration.MaRIE)
            {
                return ReceiverType.MaRIE;
            }

            return ReceiverType.RIE;
        }

        /// <summary>
        /// Matching ignores case, so "left" parses as Left for EarSide; Enum.Parse throws on null
        /// or on text that names no member.
        /// </summary>
        public static T ParseEnum<T>(this string value)
        {
            return (T)System.Enum.Parse(typeof(T), value, true);
        }
    }
}
