/*
 * Undefined is zero; Mild through SkiSlope take values one through five implicitly.
 */
namespace CyveZo.Fuse.UI.CounselingAudiogram.Models
{
	public enum CounselingAudiogramTypicalType
	{
		Undefined = 0,
		Mild,
		Moderate,
		Severe,
		Profound,
		SkiSlope
	}
}
