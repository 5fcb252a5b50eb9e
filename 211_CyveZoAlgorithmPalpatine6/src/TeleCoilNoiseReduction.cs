/*
 * Turns the user's desired telecoil noise reduction settings into actual enable flags according to
 * the current input mode. It then folds those flags into one recipe flag and stores the desired
 * setting as a 16-bit persistent value. The out values of SetDesiredTCNREnableDomain carry the
 * same names as the inputs of SetActualTCNREnableRecipie. EncodeTcnrUi and DecodeTcnrUi write and
 * read that setting as a 0/1 Int16.
 */
using System;
using System.IO;
using System.Reflection;
using CyveZo.Algorithm.Core;
using CyveZo.Ratatosk.Product;

namespace CyveZo.Algorithm.Palpatine6
{
	[Property("DesiredTelecoilNoiseReduction.Enabled", typeof(Boolean), FromConfiguration = true, DefaultValue = true, IsVisibleOn = "")]
	[Property("ActualTelecoilNoiseReduction.Enabled", typeof(Boolean), IsVisibleOn = "")]
	[Property("DesiredTelecoilNoiseReductionInDAI.Enabled", typeof(Boolean), FromConfiguration = true, DefaultValue = true, IsVisibleOn = "")]
	[Property("ActualTelecoilNoiseReductionInDAI.Enabled", typeof(Boolean), IsVisibleOn = "")]
    [Property("TeleCoilNoiseReduction.OverflowLevel", typeof(Double), FromConfiguration = true, MinValue = 0.0, MaxValue = 1.0, DefaultValue = 0.001)]

    public partial class TeleCoilNoiseReduction : BlackboardComponent
	{
        #region PropertyTransformation

        [PropertyTransformation]
		public static void SetDesiredTCNREnableDomain(Boolean desiredTelecoilNoiseReduction_Enabled,
					Boolean desiredTelecoilNoiseReductionInDAI_Enabled,
					String inputMode,
					out Boolean actualTelecoilNoiseReduction_Enabled,
					out Boolean actualTelecoilNoiseReductionInDAI_Enabled)
		{
			// Both outputs start false, so any input mode the switch does not list leaves both
			// features off. At most one flag can follow its desired value.
			actualTelecoilNoiseReduction_Enabled = false;
			actualTelecoilNoiseReductionInDAI_Enabled = false;

			InputModeType inputModeMessage = InputModeTypeConverter.ConvertToInputMode(inputMode);

			switch(inputModeMessage)
			{
				case InputModeType.Audio:
				case InputModeType.Telecoil:
				case InputModeType.UplinkMemory1:
				case InputModeType.UplinkMemory2:
					// Example: Telecoil mode with the desired setting true yields actual true,
					// while the DAI flag stays false.
					actualTelecoilNoiseReduction_Enabled = desiredTelecoilNoiseReduction_Enabled;
					break;

				case InputModeType.Datalog:
				case InputModeType.Cros:
					// Example: Cros mode with the desired DAI setting false yields both flags
					// false, whatever the other desired setting is.
					actualTelecoilNoiseReductionInDAI_Enabled = desiredTelecoilNoiseReductionInDAI_Enabled;
					break;
			}
		}


		[PropertyTransformation]
		public static void SetActualTCNREnableRecipie(Boolean actualTelecoilNoiseReduction_Enabled,
					Boolean actualTelecoilNoiseReductionInDAI_Enabled,
					String inputMode,
					out Boolean tCNR_EnableRecipe) 
		{
			// Because the domain method sets at most one flag, the recipe equals whichever flag
			// that mode allowed.
			tCNR_EnableRecipe = actualTelecoilNoiseReduction_Enabled || actualTelecoilNoiseReductionInDAI_Enabled;
		}

		#endregion

		#region PropertyEncoder/PropertyDecoder

		[PropertyEncoder("DesiredTelecoilNoiseReduction.Enabled")]
		public static PersistentVariable EncodeTcnrUi(Boolean desiredTelecoilNoiseReduction_Enabled)
		{
			// True is stored as 1 and false as 0.
			PersistentVariable v = PersistentVariable.Create(CommonHelpers.PersistentVariableName(MethodBase.GetCurrentMethod()), typeof(Int16),
				desiredTelecoilNoiseReduction_Enabled ? (Int16)1 : (Int16)0);
			
			return v;
		}

		[PropertyDecoder("DesiredTelecoilNoiseReduction.Enabled")]
		public static Boolean DecodeTcnrUi(Stream streamPersistentVariable)
		{
			PersistentVariable v = PersistentVariable.Create(CommonHelpers.PersistentVariableName(MethodBase.GetCurrentMethod()), typeof(Int16));
			v.Read(streamPersistentVariable);
			
			// Any nonzero stored value decodes as true.
			return (Int16)v.Value != 0;
		}

		#endregion
    }
}
