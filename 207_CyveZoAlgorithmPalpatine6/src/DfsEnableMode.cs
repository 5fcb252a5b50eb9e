namespace CyveZo.Algorithm.Palpatine6
{
    /// <summary>
    /// Groups the input modes by the microphones the feedback canceller works on: the front
    /// microphone alone (Omni) or front and rear (Dual); any other mode is Unknown.
    /// </summary>
    public static class DfsEnableMode
    {
        public enum InputType
        {
            Unknown,
            Omni,
            Dual
        }

        private static InputType CheckInputMode(InputModeType mode)
        {
            switch (mode)
            {
                case InputModeType.Omni:
                case InputModeType.TelecoilMic1:
                case InputModeType.DAIMic1:
                case InputModeType.PhoneEarToEarStreamingMic1:
                case InputModeType.PhoneEarToEarStreamingTelecoilMic1:
                case InputModeType.ExternalStreamingMic1:
                case InputModeType.DAITelecoilMic1:
                    return InputType.Omni;

                case InputModeType.AdaptiveDirectionality:
                case InputModeType.AdaptiveDirectionalitySoftSwitching:
                case InputModeType.Bass2Monitor:
                case InputModeType.Bass2FocusHyperCardioid:
                case InputModeType.Bass3Monitor:
                case InputModeType.Bass3Focus:
                case InputModeType.Bass4Monitor:
                case InputModeType.Bass4Focus:
                case InputModeType.Bass45Monitor:
                case InputModeType.Bass45Focus:
                case InputModeType.SpatialHearingLite:
                    return InputType.Dual;

                default:
                    return InputType.Unknown;
            }
        }

        public static InputType CheckInputMode(string inputMode)
        {
            return CheckInputMode(InputModeTypeConverter.ConvertToInputMode(inputMode));
        }
    }
}
