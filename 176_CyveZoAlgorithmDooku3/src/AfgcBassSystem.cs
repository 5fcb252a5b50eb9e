namespace CyveZo.Algorithm.Dooku3
{
	/// <summary>
	/// Enumeration of the various bass system types
	/// </summary>
	public enum AfgcBassSystem
	{
		/// <summary>
		/// None means AFGC has no bass system, which is used when the setup is disabled or the bass
		/// version is unsupported.
		/// </summary>
		None,
		BassEpsilon,
		BassZeta
	}
}
