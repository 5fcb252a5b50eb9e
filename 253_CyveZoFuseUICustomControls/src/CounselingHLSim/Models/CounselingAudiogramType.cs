/*
 * Sources of a counseling audiogram: normal, per-ear patient, age-based or typical.
 */
namespace CyveZo.Fuse.UI.CustomControls.CounselingHLSim.Models
{
    public enum CounselingAudiogramType
    {
        Undefined,
        Normal,
        PatientLeft,
        PatientRight,
        Age,
        Typical
    }
}
