/*
 * Audiogram control contract adding curve reset, bone-conduction and loudness-discomfort display,
 * and a render step to the shared service.
 */
namespace CyveZo.Fuse.UI.CustomControls.CounselingHLSim.Interfaces
{
    using CyveZo.Fuse.Common;

    public interface IAudiogramControl : IBaseAudiogramUIService
    {
        void ResetCurves();
        void DisplayBoneConduction(SysCurve curve);
        void DisplayLoudnessDiscomfort(SysCurve curve);
        void RenderToUI();
    }
}
