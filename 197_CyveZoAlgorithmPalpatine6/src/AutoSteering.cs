/*
 * Turns an input-mode string into two auto-steering settings: a steering mode name and a bilateral
 * compression flag. Each static method converts the string with InputModeTypeConverter, checks the
 * resulting InputModeType against fixed cases, and returns its result through an out parameter.
 * The methods share no state and need no call order.
 */
using CyveZo.Ratatosk.Product;

namespace CyveZo.Algorithm.Palpatine6
{
    public class AutoSteering : BlackboardComponent
    {
        /// <summary>
        /// Most names copy the enum name with "Bass" written as "BASS".
        /// AdaptiveDirectionalitySoftSwitching is the exception and becomes "SoftSwitching". For
        /// example, Bass2Monitor yields "BASS2Monitor".
        /// </summary>
        public static void ChangeAutoSteeringMode(string inputMode, out string autoSteering_Mode)
        {
            var mode = InputModeTypeConverter.ConvertToInputMode(inputMode);
            if (mode == InputModeType.AdaptiveDirectionalitySoftSwitching)
            {
                autoSteering_Mode = "SoftSwitching";
            }
            else if (mode == InputModeType.Bass3Monitor)
            {
                autoSteering_Mode = "BASS3Monitor";
            }
            else if (mode == InputModeType.Bass3Focus)
            {
                autoSteering_Mode = "BASS3Focus";
            }
            else if (mode == InputModeType.Bass2Monitor)
            {
                autoSteering_Mode = "BASS2Monitor";
            }
            else if (mode == InputModeType.Bass2FocusHyperCardioid)
            {
                autoSteering_Mode = "BASS2FocusHyperCardioid";
            }
            else if (mode == InputModeType.Bass4Monitor)
            {
                autoSteering_Mode = "BASS4Monitor";
            }
            else if (mode == InputModeType.Bass4Focus)
            {
                autoSteering_Mode = "BASS4Focus";
            }
            else if (mode == InputModeType.Bass45Monitor)
            {
                autoSteering_Mode = "BASS45Monitor";
            }
            else if (mode == InputModeType.Bass45Focus)
            {
                autoSteering_Mode = "BASS45Focus";
            }
            else if (mode == InputModeType.SpatialHearingLite)
            {
                autoSteering_Mode = "SpatialHearingLite";
            }
            else
            {
                // Any converted mode not matched above gets "Off", so the out parameter is
                // assigned on every path.
                autoSteering_Mode = "Off";
            }
        }

        #region BilateralCompression
        /// <summary>
        /// Only the four BASS4 and BASS45 modes and SpatialHearingLite get true. Each of these also
        /// gets a steering name other than "Off" from ChangeAutoSteeringMode. Every other mode,
        /// including the BASS2 and BASS3 modes, gets false.
        /// </summary>
        public static void ChangeBilateralCompressionMode(string inputMode, out bool bilateralCompression_Enable)
        {
            var mode = InputModeTypeConverter.ConvertToInputMode(inputMode);
            if (mode == InputModeType.Bass4Monitor
                || mode == InputModeType.Bass4Focus
                || mode == InputModeType.Bass45Monitor
                || mode == InputModeType.Bass45Focus
                || mode == InputModeType.SpatialHearingLite)
            {
                bilateralCompression_Enable = true;
            }
            else
            {
                bilateralCompression_Enable = false;
            }
        }
        #endregion
    }
}
