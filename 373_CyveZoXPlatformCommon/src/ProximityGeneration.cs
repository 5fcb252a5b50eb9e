namespace CyveZo.XPlatform.Common
{
	/// <summary>
	/// Content of the BLE proximity message block
	/// </summary>
	public enum ProximityGeneration
	{
		/// <summary>
		/// Proximity2 (0) is the default value when none is set.
		/// </summary>
		Proximity2,
		Proximity3,
	}
}
