/*
 * Age groups numbered one through six; Undefined is zero, the default value.
 */
namespace CyveZo.Fuse.UI.CounselingAudiogram.Models
{
	public enum CounselingAudiogramAgeType
	{
		Undefined = 0,
		Age20 = 1,
		Age30 = 2,
		Age40 = 3,
		Age50 = 4,
		Age60 = 5,
		Age70 = 6,
	}
}
