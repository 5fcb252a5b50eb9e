using System.Collections.Generic;
using CyveZo.Ratatosk.Product;
using System;
using System.Linq;
using CyveZo.Algorithm.Core;

namespace CyveZo.Algorithm.Dooku3
{
	/// <summary>
	/// The fields of the AFGC module
	/// </summary>
	[ModelDataProperties("AfgcBassSystem", "AfgcCalculateDualBetaEnable", "AfgcEnable", "AfgcModeRecipe", "AfgcSteeringConfiguration", "AfgcSteeringEnable")]
	[Property("AfgcHeadroomBound", typeof(int), DefaultValue = 14, MinValue = 0, MaxValue = 30, FromConfiguration = true, IsShared = true, Description = "Maximum headroom expected from the feedback canceler")]
	
	public class Afgc : BlackboardComponent
	{
		/// <summary>
		/// For all bass systems starting from Epsilon, set the corresponding AFGC
		/// bass system. For all other bass systems, AFGC is disabled.
		/// </summary>
		private static readonly Dictionary<BassVersionType, AfgcBassSystem> BassSystemsToStandardFeature = new Dictionary<BassVersionType, AfgcBassSystem>
		{
			{BassVersionType.Zeta, AfgcBassSystem.BassZeta},
			{BassVersionType.Epsilon, AfgcBassSystem.BassEpsilon},
			{BassVersionType.Beta, AfgcBassSystem.None},
			{BassVersionType.Delta, AfgcBassSystem.None},
			{BassVersionType.None, AfgcBassSystem.None},
			{BassVersionType.Eta, AfgcBassSystem.BassZeta}
		};
		/// <summary>
		/// Steering is on only when the input mode allows it and the afxdfs initialization is not
		/// marked init-free; if either fails, steering is off.
		/// </summary>
		[PropertyTransformation]
		public static void CalculateAfgcSteeringEnable(string inputMode, bool actualAfxdfsInitFree, out bool afgcSteeringEnable)
		{
			bool enableSteering = InputModeSetups.IsAfgcSteeringEnabled(inputMode);
			afgcSteeringEnable = enableSteering && !actualAfxdfsInitFree;
		}

		/// <summary>
		/// When afxdfs coefficients are disabled the bass system stays None, whatever the bass
		/// version is.
		/// </summary>
		[PropertyTransformation]
		public static void CalculateBassSystem(string bassVersion, string afxdfsCoefficientsRecipe, out string afgcBassSystem)
		{
			afgcBassSystem = AfgcBassSystem.None.ToString();
			if (afxdfsCoefficientsRecipe == DfsSetupType.Disable.ToString())
			{
				return;
			}
			var bassType = InputModeTypeConverter.ConvertToBassVersion(bassVersion);
			// Throws KeyNotFoundException for a bass version missing from the table, so a new
			// BassVersionType needs an entry there.
			afgcBassSystem = BassSystemsToStandardFeature[bassType].ToString();
		}

		/// <summary>
		/// Chooses AFGC steering mode configuration according to afxdfs initialization and current input mode
		/// Beam steering pair is applied in MIC and HF channel (DFS MiP) hearing system configuration when
		/// DFS is selected in DFS Setup / Initialization, otherwise traditional BTE steering is applied
		/// </summary>
		/// <param name="dfsInitData">Dfs Initialization Data</param>
		/// <param name="inputMode"> Input Mode configuration</param>
		[PropertyTransformation]
		public static void CalculateAfgcSteeringMode(DfsCalibration dfsInitData, string inputMode, out string afgcSteeringConfiguration)
		{
			// MIE layout only for coil DFS together with a MIP input mode; every other combination
			// falls back to BTE.
			if (dfsInitData.Mode == DfsType.CoilDfs && DfsEnableMode.CheckInputMode(inputMode) == DfsInputType.Triple)
			{
				afgcSteeringConfiguration = "MIE";
			}
			else
			{
				afgcSteeringConfiguration = "BTE";
			}
		}

		/// <summary>
		/// Set actual AFGC enable
		/// </summary>
		[PropertyTransformation]
		public static void SetActualAfgcEnableRecipe(string afxdfsShadowMode, DfsMode[] dfsModes, out bool afgcEnable)
		{
			// Single throws when no mode or more than one mode has the shadow mode name, so mode
			// names must be unique and complete.
			afgcEnable = dfsModes.Single(s => s.Name == afxdfsShadowMode).AfgcEnable;
		}

		/// <summary>
		/// Set actual AFGC mode byte value used for MIC/HF in CTRL_ADD_FB_GAIN
		/// </summary>
		[PropertyTransformation]
		public static void SetActualAfgcModeRecipe(string afxdfsShadowMode, DfsMode[] dfsModes, out string afgcModeRecipe)
		{
			// Same lookup rule as the enable flag: exactly one DFS mode must match the shadow mode
			// name.
			afgcModeRecipe = dfsModes.Single(s => s.Name == afxdfsShadowMode).AfgcMode;
		}
	}
}
