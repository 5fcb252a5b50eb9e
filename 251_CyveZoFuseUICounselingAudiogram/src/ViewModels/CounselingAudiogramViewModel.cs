using System;
using CyveZo.Fuse.Common;
using CyveZo.Fuse.Domain.Interfaces;
using CyveZo.Fuse.Library.StringService;
using CyveZo.Fuse.UI.CustomControls.CounselingHLSim.Interfaces;
using CyveZo.Fuse.UI.CustomControls.CounselingHLSim.Models;

namespace CyveZo.Fuse.UI.CounselingAudiogram.ViewModels
{
	/// <summary>
	/// The counseling audiogram dialog's data: the reference and patient audiograms of the session,
	/// shown for one ear on the audiogram chart, the drawing canvas and the hearing-loss simulator.
	/// </summary>
	public class CounselingAudiogramViewModel : IDisposable
	{
		private CounselingAudiogramsStorage _Storage;
		private IAudiogramControl _AudiogramControl;
		private IDrawingCanvas _DrawingCanvas;
		private IHLSimulator _HLSimulator;

		/// <summary>
		/// Loads the audiograms (an ArgumentException when the counseling audiograms file has no
		/// audiograms) and shows the right ear's audiogram: the patient's when it has one, else the
		/// normal one.
		/// </summary>
		public CounselingAudiogramViewModel(ISession session, IAudiogramControl audiogramControl, IDrawingCanvas drawingCanvas,
			IHLSimulator hlSimulator, IStringServiceManager stringService)
		{
			_AudiogramControl = audiogramControl;
			_DrawingCanvas = drawingCanvas;
			_HLSimulator = hlSimulator;
			_Storage = new CounselingAudiogramsStorage(stringService, session.Audiograms[EarSide.LEFT_EAR], session.Audiograms[EarSide.RIGHT_EAR]);

			CounselingAudiogramsCollection patient = _Storage[CounselingAudiogramType.PatientRight];
			var audiogram = patient.ContainsKey(CounselingAudiogramPatientType.AC) && patient[CounselingAudiogramPatientType.AC].HasValidSysCurve()
				? patient[CounselingAudiogramPatientType.AC] : null;
			if (audiogram == null)
				_Storage[CounselingAudiogramType.Normal].TryGetValue(CounselingAudiogramType.Normal, out audiogram);

			_DrawingCanvas.Side = EarSide.RIGHT_EAR;
			_HLSimulator.Side = EarSide.RIGHT_EAR;
			_HLSimulator.CounselingAudiogram = audiogram;
			_AudiogramControl.ResetCurves();
			_AudiogramControl.Side = EarSide.RIGHT_EAR;
			_AudiogramControl.CounselingAudiogram = audiogram;
			_AudiogramControl.RenderToUI();
		}

		/// <summary>
		/// Stops the simulator's sound and lets go of the chart, canvases and player.
		/// </summary>
		public void Dispose()
		{
			if (_HLSimulator == null)
				return;

			_HLSimulator.Stop();
			_HLSimulator.Dispose();
			_DrawingCanvas.Dispose();
			_AudiogramControl.Dispose();
			_HLSimulator = null;
			_DrawingCanvas = null;
			_AudiogramControl = null;
			_Storage = null;
		}
	}
}
