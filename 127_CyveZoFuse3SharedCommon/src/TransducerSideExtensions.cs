using CyveZo.XPlatform.BleIdentifier;
using CyveZo.XPlatform.Common;
using CyveZo.XPlatform.HardwareExtensions;

namespace CyveZo.Fuse3.Shared.Common
{
    /// <summary>
    /// Maps the side a receiver reports to the ear; an unassigned side maps to EarSide.None. The
    /// reverse maps, and the power level and receiver type a device configuration names, are what
    /// a simulated device reports for its receiver.
    /// </summary>
    public static class TransducerSideExtensions
    {
        public static EarSide ToEarSide(this TransducerSide side)
        {
            switch (side)
            {
                case TransducerSide.Left:
                    return EarSide.Left;
                case TransducerSide.Right:
                    return EarSide.Right;
                default:
                    return EarSide.None;
            }
        }

        public static TransducerSide ToTransducerSide(this EarSide side)
        {
            switch (side)
            {
                case EarSide.Left:
                    return TransducerSide.Left;
                case EarSide.Right:
                    return TransducerSide.Right;
                default:
                    return TransducerSide.Unassigned;
            }
        }

        public static PowerLevel ToPowerLevel(this DeviceConfiguration deviceConfiguration)
        {
            switch (deviceConfiguration)
            {
                case DeviceConfiguration.LowPowerLowNoiseClosed:
                case DeviceConfiguration.LowPowerLowNoiseOpen:
                    return PowerLevel.Low;
                case DeviceConfiguration.NormalPowerClosed:
                case DeviceConfiguration.NormalPowerOpen:
                    return PowerLevel.Normal;
                case DeviceConfiguration.HighPowerClosed:
                case DeviceConfiguration.HighPowerOpen:
                    return PowerLevel.High;
                default:
                    return PowerLevel.Unknown;
            }
        }

        /// <summary>
        /// A MaRIE configuration has a MaRIE receiver; the other receiver-in-ear configurations a
        /// RIE receiver; a device whose algorithm package is None has none.
        /// </summary>
        public static ReceiverType ToReceiverType(this DeviceConfiguration deviceConfiguration, AlgoPackage algo)
        {
            if (algo == AlgoPackage.None)
            {
                return ReceiverType.Undefined;
            }

            return deviceConfiguration == DeviceConfiguration.MaRIE ? ReceiverType.MaRIE : ReceiverType.RIE;
        }
    }
}
