/*
 * Defines a blackboard component that works out an enable recipe for DFS init free and stores its
 * boolean flag. One transformation takes the first DFS mode's name as the disable name. A second
 * combines that name with the flag, the input mode and the current mode to produce the recipe. The
 * flag is persisted as an Int16 variable.
 */
namespace CyveZo.Algorithm.Palpatine6
{
	using CyveZo.Ratatosk.Product;
	using CyveZo.Algorithm.Core;
	using System;
	using System.Reflection;
	using System.IO;

	[Property("AfxdfsInitFree", typeof(System.Boolean), DefaultValue = false, IsVisibleOn = "SoundProcessing", Description = "Desired of Enable and disable the DFS init free")]
	[Property("DisableAfxdfsName", typeof(System.String))]
	public class AfxdfsInitFree : BlackboardComponent
	{
		[PropertyTransformation()]
		public static void SetupNameForDisableAfxdfs(DfsMode[] dfs_Modes, out string disableAfxdfsName)
		{
			// Only the first mode is used, so an empty array throws IndexOutOfRangeException.
			disableAfxdfsName = dfs_Modes[0].Name;
		}

		[PropertyTransformation()]
		public static void SetAfxdfsInitFreeEnableRecipe(bool afxdfsInitFree, string inputMode, string actualAfxdfs_Mode, string disableAfxdfsName, out string afxdfsInitFree_EnableRecipe)
		{
			var inputType = DfsEnableMode.CheckInputMode(inputMode);
			bool manualInput = false;
			// An unrecognised input mode (Unknown) counts as manual, and manual input always gives
			// "Off".
			if (inputType == DfsEnableMode.InputType.Unknown)
			{
				manualInput = true;
			}

			// Gives "On" only when all three hold; a false flag or a different current mode yields
			// "Off".
			if (afxdfsInitFree && actualAfxdfs_Mode == disableAfxdfsName && !manualInput)
			{
				// The enum's ToString gives the member name, so the result is "On." followed by
				// the recognised input type.
				afxdfsInitFree_EnableRecipe = "On." + inputType.ToString();
			}
			else
			{
				afxdfsInitFree_EnableRecipe = "Off";
			}
		}

		[PropertyDecoder("AfxdfsInitFree")]
		public static bool DecodeData(Stream streamPersistentVariable)
		{
			PersistentVariable persistentVariable = PersistentVariable.Create(CommonHelpers.PersistentVariableName(System.Reflection.MethodBase.GetCurrentMethod()), typeof(System.Int16));
			persistentVariable.Read(streamPersistentVariable);
			// Reads the Int16 stored in the stream and converts it back to a bool.
			return ((System.Int16)persistentVariable.Value).FromBool();
		}


		[PropertyEncoder("AfxdfsInitFree")]
		public static PersistentVariable EncodeData(bool afxdfsInitFree)
		{
			return PersistentVariable.Create(CommonHelpers.PersistentVariableName(System.Reflection.MethodBase.GetCurrentMethod()), typeof(System.Int16), afxdfsInitFree.ToBool());
		}
	}
}
