/*
 * Turns an input-mode string into two steering settings. Each static method first converts the
 * string to an InputModeType through InputModeTypeConverter, then derives its result: a mode name
 * from a read-only table, or a bilateral compression flag from a fixed set of modes. The methods
 * share no mutable state, so they can be called in any order.
 */
using CyveZo.Ratatosk.Product;

using System.Collections.Generic;

namespace CyveZo.Algorithm.Dooku1
{
    public class AutoSteering : BlackboardComponent
    {
        /// <summary>
        /// The two SpatialHearingLite entries give the same name, so the Focus variant is not told
        /// apart here.
        /// </summary>
        private static readonly Dictionary<InputModeType, string> AutoSteeringMode = new Dictionary<InputModeType, string>
        {
            { InputModeType.AdaptiveDirectionalitySoftSwitching, "SoftSwitching" },
            { InputModeType.Bass3Monitor, "BASS3Monitor" },
            { InputModeType.Bass3Focus, "BASS3Focus" },
            { InputModeType.Bass2Monitor, "BASS2Monitor" },
            { InputModeType.Bass2FocusHyperCardioid, "BASS2FocusHyperCardioid" },
            { InputModeType.Bass4Monitor, "BASS4Monitor" },
            { InputModeType.Bass4Focus, "BASS4Focus" },
            { InputModeType.Bass45Monitor, "BASS45Monitor" },
            { InputModeType.Bass45Focus, "BASS45Focus" },
            { InputModeType.SpatialHearingLite, "SpatialHearingLite" },
            { InputModeType.SpatialHearingLiteFocus, "SpatialHearingLite" }
        };

        public static void ChangeAutoSteeringMode(string inputMode, out string autoSteering_Mode)
        {
            InputModeType inputModeEnum = InputModeTypeConverter.ConvertToInputMode(inputMode);
            // Any mode missing from the table gives "Off" rather than throwing.
            autoSteering_Mode = AutoSteeringMode.ContainsKey(inputModeEnum) ? AutoSteeringMode[inputModeEnum] : "Off";
        }

        public static void ChangeBilateralCompressionMode(string inputMode, out bool bilcompEnable)
        {
            InputModeType inputModeEnum = InputModeTypeConverter.ConvertToInputMode(inputMode);
            switch (inputModeEnum)
            {
                case InputModeType.Bass4Monitor:
                case InputModeType.Bass4Focus:
                case InputModeType.Bass45Monitor:
                case InputModeType.Bass45Focus:
                // Only plain SpatialHearingLite is listed, so SpatialHearingLiteFocus and the
                // Bass2 and Bass3 modes fall to the default and yield false.
                case InputModeType.SpatialHearingLite:
                    bilcompEnable = true;
                    break;
                default:
                    bilcompEnable = false;
                    break;
            }
        }
    }
}
