namespace CyveZo.Algorithm.Dooku1 {
	using CyveZo.Ratatosk;

	public static class DfsEnableMode {
		public enum InputType {
			None,
			Omni,
			Dual
		}

		/// <summary>
		/// Microphone modes not listed here fall to None, so a new InputModeType value must be
		/// added to a group to be counted as Omni or Dual.
		/// </summary>
		private static InputType CheckInputMode(InputModeType mode) {
			switch (mode) {
			case InputModeType.FreeInput:
			case InputModeType.FlipOmni:
			case InputModeType.FrontOmni:
			case InputModeType.RearOmni:
			case InputModeType.SideOmni:
			// The flip and back cardioid modes are grouped with the omni modes, not the dual ones.
			case InputModeType.FlipCardioid:
			case InputModeType.BackCardioid:
				return InputType.Omni;

			case InputModeType.OmniFreq:
			case InputModeType.OmniStatic:
			case InputModeType.OmniTurn:
			case InputModeType.FrontCardioid:
			case InputModeType.RearCardioid:
			case InputModeType.FrontCardioidxx:
			case InputModeType.RearCardioidxx:
			case InputModeType.DirectionalFixed:
			case InputModeType.DirectionalAdaptive:
			case InputModeType.DirectionalMultiband:
			case InputModeType.DirectionalSoftSwitch:
			case InputModeType.DirectionalBinaural:
				return InputType.Dual;

			default:
				return InputType.None;
			}
		}

		public static DfsEnableMode.InputType CheckInputMode(string inputMode) {
			// The string is first converted to an InputModeType, and then the enum overload does
			// the grouping.
			return CheckInputMode(InputModeTypeConverter.ConvertToInputMode(inputMode));
		}
	}
}
