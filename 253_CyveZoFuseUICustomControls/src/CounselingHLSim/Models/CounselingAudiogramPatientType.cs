/*
 * Kinds of patient curve, with Undefined first as the default value.
 */
namespace CyveZo.Fuse.UI.CustomControls.CounselingHLSim.Models
{
    public enum CounselingAudiogramPatientType
    {
        Undefined,
        AC,
        InSituAC,
        BC,
        UCL,
        InSituUCL
    }
}
