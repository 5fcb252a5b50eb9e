/*
 * Tube attachment kinds numbered by position from None (0); Default is in mid-list at 15, not 0.
 */
namespace CyveZo.XPlatform.Common
{
	public enum TubeAttachments
	{
		None,
		Canal,
		Custom,
		Encased,
		Hollow,
		Open,
		Power,
		Tulip,
		Closed,
		BR,
		OpenAllFit,
		TulipAllFit,
		VentedAllFit,
		SleeveAllFit,
		PowerAllFit,
		Default,
		CustomConnector_HighFlow,
		CustomConnector_LowFlow,
		CustomConnector_Damper
	}
}
