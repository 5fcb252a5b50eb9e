namespace CyveZo.XPlatform.Common
{
	/// <summary>
	/// There is no 0 member, so default(FrequencySet) is not a named value.
	/// </summary>
	public enum FrequencySet
	{
		/// <summary>
		/// Basic frequency set, e.g. when hearing aid does not support warping
		/// </summary>
		Basic = 1,

		/// <summary>
		/// Names the fitting rules use for the basic set
		/// </summary>

		/// <summary>
		/// Extended frequency set, e.g. when hearing aid does not support warping
		/// </summary>
		Extended = 2,

		/// <summary>
		/// Name a fitting rule uses for the extended set
		/// </summary>

		/// <summary>
		/// Warp frequency set, e.g. when hearing aid supports warping
		/// </summary>
		Warp = 3,
		U32,
		FullBandwidth,
		IdealFrequencySet,
		IntegratedControlOriginalGains
	}
}
