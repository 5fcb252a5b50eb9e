/*
 * Extends the shared audiogram service with curve reset, bone-conduction and discomfort curve
 * display, and rendering.
 */
using CyveZo.Fuse.Common;

namespace CyveZo.Fuse.UI.CounselingAudiogram.Interfaces
{
	public interface IAudiogramControl : IBaseAudiogramUIService
	{
		void ResetCurves();
		void DisplayBoneConduction(SysCurve curve);
		void DisplayLoudnessDiscomfort(SysCurve curve);
		void RenderToUI();
	}
}
