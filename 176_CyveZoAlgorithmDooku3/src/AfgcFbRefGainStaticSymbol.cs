/*
 * Names the firmware variables for AFGC fixed loop gain, directional gain, gain scale and beta
 * minimum, each in a BTE and an MIE form.
 */
namespace CyveZo.Algorithm.Dooku3
{
	public static class AfgcFbRefGainStaticSymbol
	{
		/// <summary>
		/// AfgcFixedDfsParamEncoder writes these same names as literal strings, so a rename must
		/// change both places.
		/// </summary>
		public const string AfgcFixedLoopGainDfsBte = "afgc_fixed_loop_gain_dfs_bte";
		public const string AfgcFixedLoopGainDfsMie = "afgc_fixed_loop_gain_dfs_mie";
		public const string AfgcDirGainBte = "afgc_dir_gain_bte";
		public const string AfgcDirGainMie = "afgc_dir_gain_mie";
		public const string AfgcSteeringScaleBte = "afgc_dir_gain_scale_bte";
		public const string AfgcSteeringScaleMie = "afgc_dir_gain_scale_mie";
		public const string AfgcBetaFreMinBte = "afgc_beta_min_bte";
		public const string AfgcBetaFreMinMie = "afgc_beta_min_mie";
	}
}
