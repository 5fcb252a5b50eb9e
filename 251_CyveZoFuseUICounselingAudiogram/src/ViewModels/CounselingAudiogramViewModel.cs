using CyveZo.Fuse.UI.CustomControls;
using CyveZo.Fuse.Domain.Interfaces;
using CyveZo.Fuse.Library.StringService;
using CyveZo.Fuse.UI.CustomControls.CounselingHLSim.Interfaces;

namespace CyveZo.Fuse.UI.CounselingAudiogram.ViewModels
{
	/// <summary>
	/// The counseling audiogram dialog's data: 253's counseling tool's (the session's reference and patient
	/// audiograms for one ear on the chart, the drawing canvas and the hearing-loss simulator).
	/// </summary>
	public class CounselingAudiogramViewModel : CounselingHLSimViewModel
	{
		public CounselingAudiogramViewModel(ISession session, IAudiogramControl audiogramControl, IDrawingCanvas drawingCanvas,
			IHLSimulator hlSimulator, IStringServiceManager stringService)
			: base(session, audiogramControl, drawingCanvas, hlSimulator, stringService)
		{
		}
	}
}
