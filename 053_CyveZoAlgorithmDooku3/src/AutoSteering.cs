/*
 * Derives auto-steering settings from one input mode string: each static method passes the mode to
 * an InputModeSetups lookup and returns the result through an out parameter, sharing no state.
 */
using CyveZo.Algorithm.Core;
using CyveZo.Ratatosk.Product;

namespace CyveZo.Algorithm.Dooku3
{
    public class AutoSteering : BlackboardComponent
    {

		#region Bilateral Compression Mode
        [PropertyTransformation]
        public static void ChangeBilateralCompressionMode(string inputMode, out bool bilcompEnable)
        {
            bilcompEnable = InputModeSetups.GetBilateralCompressionEnable(inputMode);
        }
        #endregion

		#region Marie Enable
        [PropertyTransformation]
		public static void ChangeMarieMode(string inputMode, out bool autoSteering_MarieEnable)
		{
			autoSteering_MarieEnable = InputModeSetups.GetMarieEnable(inputMode);
		}
		#endregion

		#region Bass Version
		[PropertyTransformation]
		public static void ChangeBassVersion(string inputMode, out string bassVersion)
		{
			// Unlike the boolean outputs, the bass version lookup result is converted to text
			// here.
			bassVersion = InputModeSetups.GetBassVersion(inputMode).ToString();
		}
		#endregion
	}
}
