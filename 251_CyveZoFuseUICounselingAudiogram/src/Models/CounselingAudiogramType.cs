/*
 * Undefined is zero; Normal through Typical take values one through five implicitly.
 */
namespace CyveZo.Fuse.UI.CounselingAudiogram.Models
{
	public enum CounselingAudiogramType
	{
		Undefined = 0,
		Normal,
		PatientLeft,
		PatientRight,
		Age,
		Typical,
	}
}
