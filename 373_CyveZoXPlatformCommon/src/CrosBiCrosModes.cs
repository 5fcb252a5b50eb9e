/*
 * Role a device takes in CROS: Off (0), Receiver or Transmitter.
 */
namespace CyveZo.XPlatform.Common
{
	public enum CrosBiCrosModes
	{
		Off,
		Receiver,
		Transmitter
	}
}
