namespace CyveZo.XPlatform.Common
{
	/// <summary>
	/// Visible (0) is the default mode when none is set.
	/// </summary>
	public enum ProductSelectionDisplayMode
	{
		Visible,
		DisplayOnConnect,       // Show instrument selection page for programming if connecting for "first time".
		DoNotConnect,           // Do not connect when interacting with features in CyveZo (i.e. Bluetooth features or Natural sounds).
		DisplayOnConnectPlus,   // Allow prompt for CyveZo products when connecting for "e.g. second time".
		DisplayAlways,
		VisibleNonActive,
		NotVisibleActive,
		Normal,
		NormalAstutica,
		Remote,
		SimulateToLegacy,
		LegacyOnly
	}
}
