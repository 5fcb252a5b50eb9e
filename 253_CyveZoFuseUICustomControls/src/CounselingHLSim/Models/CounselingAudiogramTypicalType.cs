/*
 * Typical loss profiles from Mild to Profound plus SkiSlope, with Undefined as the default.
 */
namespace CyveZo.Fuse.UI.CustomControls.CounselingHLSim.Models
{
    public enum CounselingAudiogramTypicalType
    {
        Undefined,
        Mild,
        Moderate,
        Severe,
        Profound,
        SkiSlope
    }
}
