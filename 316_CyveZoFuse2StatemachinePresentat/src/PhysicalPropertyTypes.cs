/*
 * Enumerates seven physical property kinds, from vent and tube to earpiece type.
 */
namespace CyveZo.Fuse2.StatemachinePresentation.ViewModels
{
	public enum PhysicalPropertyTypes
	{
		Vent,
		Tube,
		DomeSize,
		BandQuantity,
		MaxGain,
		MaxOutput,
		EarpieceType
	}
}
