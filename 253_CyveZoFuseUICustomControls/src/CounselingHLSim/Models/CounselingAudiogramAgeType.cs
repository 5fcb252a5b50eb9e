/*
 * Age bands named 20 through 70, with Undefined first as the default.
 */
namespace CyveZo.Fuse.UI.CustomControls.CounselingHLSim.Models
{
    public enum CounselingAudiogramAgeType
    {
        Undefined,
        Age20,
        Age30,
        Age40,
        Age50,
        Age60,
        Age70
    }
}
