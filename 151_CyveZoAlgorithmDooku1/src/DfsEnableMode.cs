/*
 * Sorts an input mode into one of three groups. Omni and its Mic1 variants count as Omni, while
 * the adaptive-directionality, Bass, spatial-hearing and pinna-restoration modes count as Dual.
 * Every other mode counts as None. The public overload converts the mode name with
 * InputModeTypeConverter and passes the result to the private switch.
 */
namespace CyveZo.Algorithm.Dooku1 {
	using CyveZo.Ratatosk;

	public static class DfsEnableMode {
		public enum InputType {
			None,
			Omni,
			Dual,
			// The reference gain recipe Afgc names for an input mode of neither group.
			Microphone
		}

		private static InputType CheckInputMode(InputModeType mode) {
			switch (mode) {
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
			case InputModeType.SpatialHearingLiteFocus:
			case InputModeType.PinnaRestoration:
				return InputType.Dual;

			// Any mode not listed falls here, so a newly added InputModeType stays None until it
			// gets its own case.
			default:
				return InputType.None;
			}
		}

		public static DfsEnableMode.InputType CheckInputMode(string inputMode) {
			return CheckInputMode(InputModeTypeConverter.ConvertToInputMode(inputMode));
		}
	}
}
