/*
 * AC is one and later members follow implicitly, up to InSituUCL as five.
 */
namespace CyveZo.Fuse.UI.CounselingAudiogram.Models
{
	public enum CounselingAudiogramPatientType
	{
		Undefined = 0,
		AC = 1,
		InSituAC,
		BC,
		UCL,
		InSituUCL
	}
}
