/*
 * Six physical property kinds, listed from Vent through MaxOutput.
 */
namespace CyveZo.Fuse2.Reconfiguration.Common
{
	public enum PhysicalPropertyTypes
	{
		Vent,
		Tube,
		DomeSize,
		BandQuantity,
		MaxGain,
		MaxOutput
    }
}
