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
        /// Any side other than left or right, including undetectable, maps to EarSide.None.
        /// </summary>
        public static EarSide ToEarSide(this TransducerSide side)
        {
            EarSide earSide = EarSide.None;

            switch (side)
            {
                case TransducerSide.LeftSide:
                    earSide = EarSide.Left;
                    break;
                case TransducerSide.RightSide:
                    earSide = EarSide.Right;
                    break;
                default:
                    break;
            }

            return earSide;
        }

        public static TransducerSide ToTransducerSide(this EarSide side)
        {
            // None and any other non-left/right side become SidesNotDetectable.
            TransducerSide transducerSide = TransducerSide.SidesNotDetectable;

            switch (side)
            {
                case EarSide.Left:
                    transducerSide = TransducerSide.LeftSide;
                    break;
                case EarSide.Right:
                    transducerSide = TransducerSide.RightSide;
                    break;
                default:
                    break;
            }

            return transducerSide;
        }

        public static PowerLevel ToPowerLevel(this DeviceConfiguration deviceConfiguration)
        {
            // Unlisted configurations fall back to the 60 dB SPL damage-protection level.
            PowerLevel powerLevel = PowerLevel.DamageProtectionPower_60dBSPL;
            switch (deviceConfiguration)
            {
                case DeviceConfiguration.RIE85:
                    powerLevel = PowerLevel.HighPower_90dBSPL;
                    break;
                case DeviceConfiguration.RIE75:
                    powerLevel = PowerLevel.MidPower_80dBSPL;
                    break;
                case DeviceConfiguration.RIE61:
                case DeviceConfiguration.HF_RIE61:
                case DeviceConfiguration.MARIE:
                    powerLevel = PowerLevel.LowPower_70dBSPL;
                    break;
                case DeviceConfiguration.RECEIVER_LESS:
                case DeviceConfiguration.RECEIVER_LESS_CIC:
                    powerLevel = PowerLevel.DamageProtectionPower_60dBSPL;
                    break;
                default:
                    break;
            }
            return powerLevel;
        }

        public static DeviceConfiguration ToDeviceConfiguration(this PowerLevel powerLevel, bool isMaRie)
        {
            // RECEIVER_LESS_CIC is returned only for unlisted power levels; the 60 dB SPL level
            // maps to RECEIVER_LESS. The round trip is therefore lossy: HF_RIE61 and RIE61 both
            // come back as RIE61 or MARIE.
            DeviceConfiguration deviceConfiguration = DeviceConfiguration.RECEIVER_LESS_CIC;

            switch (powerLevel)
            {
                case PowerLevel.HighPower_90dBSPL:
                    deviceConfiguration = DeviceConfiguration.RIE85;
                    break;
                case PowerLevel.MidPower_80dBSPL:
                    deviceConfiguration = DeviceConfiguration.RIE75;
                    break;
                case PowerLevel.LowPower_70dBSPL:
                    deviceConfiguration = isMaRie ? DeviceConfiguration.MARIE : DeviceConfiguration.RIE61;
                    break;
                case PowerLevel.DamageProtectionPower_60dBSPL:
                    deviceConfiguration = DeviceConfiguration.RECEIVER_LESS;
                    break;
                default:
                    break;
            }

            return deviceConfiguration;
        }

        public static ReceiverType ToReceiverType(this DeviceConfiguration deviceConfiguration, AlgoPackage algo)
        {
            // The algo argument is not used; only MARIE gives a MaRIE receiver.
            if (deviceConfiguration == DeviceConfiguration.MARIE)
            {
                return ReceiverType.MaRIE;
            }

            return ReceiverType.Receiver;
        }

        public static T ParseEnum<T>(this string value)
        {
            // Case-insensitive; throws on null or on an unknown name.
            return (T)System.Enum.Parse(typeof(T), value, true);
        }
    }
}
