using System;
using System.Linq;
using CyveZo.Fuse.Common;
using CyveZo.Fuse.Domain.Interfaces;
using CyveZo.Fuse.Library.StringService;
using CyveZo.Fuse.UI.CustomControls.CounselingHLSim.Interfaces;
using CyveZo.Fuse.UI.CustomControls.CounselingHLSim.Models;

namespace CyveZo.Fuse.UI.CustomControls
{
	/// <summary>
	/// The counseling tool's data: the session's reference and patient audiograms, shown for one ear
	/// on the audiogram chart, the drawing canvas and the hearing-loss simulator, and the sound the
	/// simulator plays.
	/// </summary>
	public class CounselingHLSimViewModel : IDisposable
	{
		private CounselingAudiogramsStorage _Storage;
		private IAudiogramControl _AudiogramControl;
		private IDrawingCanvas _DrawingCanvas;
		private IHLSimulator _HLSimulator;

		/// <summary>
		/// Loads the audiograms (an ArgumentException when the counseling audiograms file has none)
		/// and shows the right ear's: the patient's when it has one, else the normal one.
		/// </summary>
		public CounselingHLSimViewModel(ISession session, IAudiogramControl audiogramControl, IDrawingCanvas drawingCanvas,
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

		public SoundInfos Sounds
		{
			get { return _HLSimulator == null ? null : _HLSimulator.Sounds; }
		}

		public SoundInfo SelectedSound { get; private set; }

		/// <summary>
		/// Why the selected sound could not be set to play, or null.
		/// </summary>
		public string SoundError { get; private set; }

		/// <summary>
		/// Sets the simulator's first sound to play, once the window shows.
		/// </summary>
		public void SetInitialSelectedSound()
		{
			SoundInfo first = Sounds == null ? null : Sounds.FirstOrDefault();
			if (first == null)
				return;

			SelectedSound = first;
			SoundError = null;
			_HLSimulator.SetSoundToPlay(first.SoundPath, error => SoundError = error);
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
