/*
 * Maps a receiver's type, and for standard RIE receivers its power level, to a device
 * configuration. The result is None for a null receiver and for the types that have no mapping.
 */
using CyveZo.XPlatform.BleIdentifier;
using CyveZo.XPlatform.HardwareExtensions;
using System.Collections.Generic;

namespace CyveZo.Fuse3.Shared.Common
{
    public static class ReceiverDataExtensions
    {
        /// <summary>
        /// Standard RIE receivers map by power level; P2 and P3 both give RIE63.
        /// </summary>
        private static Dictionary<PowerLevel, DeviceConfiguration> _RIEConfigurationMap = new Dictionary<PowerLevel, DeviceConfiguration>()
        {
            { PowerLevel.P1, DeviceConfiguration.RIE75 },
            { PowerLevel.P2, DeviceConfiguration.RIE63 },
            { PowerLevel.P3, DeviceConfiguration.RIE63 },
            { PowerLevel.P4, DeviceConfiguration.RIE50 }
        };
        
        /// <summary>
        /// This map has a single entry keyed by type, so MaRIE_Std always yields HPP.
        /// </summary>
        private static Dictionary<ReceiverType, DeviceConfiguration> _MaRIEConfigurationMap = new Dictionary<ReceiverType, DeviceConfiguration>()
        {
            { ReceiverType.MaRIE_Std, DeviceConfiguration.HPP },
        };

        /// <summary>
        /// Returns CyveZo.XPlatform.BleIdentifier.DeviceConfiguration based on a a ReceiverData object
        /// </summary>
        public static DeviceConfiguration ReceiverDataToConfiguration(this ReceiverData receiverData)
        {
            // This starting value is what null input and the non-mapping types return.
            DeviceConfiguration configuration = DeviceConfiguration.None;
            if (receiverData != null)
            {
                switch (receiverData.ReceiverType)
                {
                    // These types, and any type not listed in the switch, keep the initial None.
                    case ReceiverType.MaRIE:
                    case ReceiverType.P040:
                    case ReceiverType.UNKNOWN:
                        break;
                    case ReceiverType.RIE_Std:
                        // If the power level is missing from the map, TryGetValue writes the
                        // enum's default value into configuration, replacing the initial value.
                        _RIEConfigurationMap?.TryGetValue(receiverData.PowerLevel, out configuration);
                        break;
                    case ReceiverType.MaRIE_Std:
                        _MaRIEConfigurationMap?.TryGetValue(receiverData.ReceiverType, out configuration);
                        break;
                }
            }
            return configuration;
        }
    }
}
