/*
 * Earpiece kinds numbered by position; None is 0, the default value.
 */
namespace CyveZo.XPlatform.Common
{
	public enum EarpieceTypes
	{
		None,
		Dome,
		Earmold,
		Acoustic,
		Receiver
	}
}
