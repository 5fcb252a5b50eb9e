/*
 * Drives the hearing-loss simulation player for one ear and mirrors its output on a progress bar
 * and a small audiogram chart. Setting CounselingAudiogram fills threshold and discomfort curves
 * at the first eleven of the player's audiogram frequencies, and SetPlayerTHRAndLDL hands those
 * curves to the player for the current Side. Play toggles between playing, pausing and restarting.
 * While sound plays, a 50 ms dispatcher timer moves the progress bar and redraws the spectrum bars
 * together with the normal or simulated curve. When the player reports Ended, the service stops
 * and calls the ending action given to Play.
 */
using CyveZo.Fuse.UI.CustomControls.CounselingHLSim.Interfaces;
using CyveZo.Fuse.UI.CustomControls.CounselingHLSim.Models;
using CyveZo.Fuse.UI.Support;
using System.Windows.Controls;
using System.Windows.Threading;
using System;
using CyveZo.Fuse.Common;
using CyveZo.Fuse.Library.HLSimPlayer;
using CyveZo.Fuse.UI.CustomChartBase;
using CyveZo.Fuse.Domain;
using CyveZo.Fuse.DomainSupport;
using System.Linq;
using System.Windows.Media;
using CyveZo.Fuse.Support;

namespace CyveZo.Fuse.UI.CustomControls.CounselingHLSim.Services
{
    public class HLSimService : IHLSimulator, IBaseAudiogramUIService, IDisposable
    {
        public SoundInfos Sounds { get; set; }

        public EarSide Side
        {
            get { return _Side; }
            set { ChangeEarSide(value); }
        }
        private EarSide _Side;

        public CounselingAudiogram CounselingAudiogram
        {
            get { return _CounselingAudiogram; }
            set { ChangeCounselingAudiogram(value); }
        }
        private CounselingAudiogram _CounselingAudiogram;

        /// <summary>
        /// This is the number of frequencies filled per curve. NORM_LDL and RANGE_LDL hold one
        /// value per frequency index, so all three must agree in length.
        /// </summary>
        private readonly int MAX_THRESHOLD_COUNT = 11;
        /// <summary>
        /// Base discomfort level per frequency index, used as is when the threshold is 0. The
        /// matching RANGE_LDL value is added in full when the threshold reaches 85.
        /// </summary>
        private readonly float[] NORM_LDL = new float[] { 100, 106, 102, 101, 100, 100, 100, 99, 97, 97, 97 };
        private readonly float[] RANGE_LDL = new float[] { 15, 15, 15, 16, 18, 18, 18, 17, 16, 15, 15 };

        private HLSimPlayer _HLSimPlayer;
        private ProgressBar _ProgressBar;
        private DispatcherTimer _HLSimTimer;

        // Audiogram equivalent
        private AudiogramCtrl _SimulationAudiogramCtrl;
        private SysCurve _SimulationBar;
        private UICurve _SimulationUIBar;

        private SysCurve _NormalCurve;
        private UICurve _NormalUICurve;
        private SysCurve _SimulatedCurve;
        private UICurve _SimulatedUICurve;

        private SysCurve _THRCurve;
        private SysCurve _LDLCurve;

        /// <summary>
        /// Callback from the latest Play call, invoked once playback reaches Ended.
        /// </summary>
        private Action _EndingAction;

        public HLSimPlayer.Modes Mode
        {
            get { return _HLSimPlayer.Mode; }
            set { _HLSimPlayer.Mode = value; }
        }
        public HLSimPlayer.States State
        {
            get { return _HLSimPlayer.State; }
        }

        /// <summary>
        /// All three arguments are required. InitializeChart runs last and hands the still-empty
        /// curves to the player for the current side.
        /// </summary>
        public HLSimService(HLSimPlayer hlSimPlayer, ProgressBar progressBar, AudiogramCtrl simulationAudiogram)
        {
            if (hlSimPlayer == null || progressBar == null || simulationAudiogram == null)
                throw new System.ArgumentNullException("Null argument in HLSimService.");

            _HLSimPlayer = hlSimPlayer;
            _ProgressBar = progressBar;
            _SimulationAudiogramCtrl = simulationAudiogram;
            Sounds = new SoundInfos();

            InitializeTimer();
            InitializeUICurves();
            InitializeChart();
        }

        private void InitializeUICurves()
        {
            _SimulationBar = new SysCurve();
            // The spectrum bar is drawn as a light green bar chart, and its data is replaced on
            // each timer tick. Stroke colours for the other two curves are set later in
            // SetUICurvesForEarSide.
            _SimulationUIBar = new UICurve(_SimulationBar, _Side);
            _SimulationUIBar.DisplayAsBarChart = true;
            _SimulationUIBar.CurveStroke = new SolidColorBrush(Colors.LightGreen);

            _NormalCurve = new SysCurve(CurveTypes.ModelNormal);
            _NormalUICurve = new UICurve(_NormalCurve, _Side);
            _NormalUICurve.CurveStrokeThickness = 2;
            _SimulatedCurve = new SysCurve(CurveTypes.ModelSimulated);
            _SimulatedUICurve = new UICurve(_SimulatedCurve, _Side);
            _SimulatedUICurve.CurveStrokeThickness = 1;
        }

        private void InitializeChart()
        {
            // These curves are keyed by the player's audiogram frequencies and stay empty until a
            // counseling audiogram is set.
            _THRCurve = new SysCurve(HLSimPlayer.AudiogramFrequencies, CurveTypes.AirConduction);
            _LDLCurve = new SysCurve(HLSimPlayer.AudiogramFrequencies, CurveTypes.LDL);
            SetPlayerTHRAndLDL();
        }

        private void InitializeTimer()
        {
            _HLSimTimer = new DispatcherTimer();
            // A 50 ms interval updates the progress bar and chart about twenty times a second.
            _HLSimTimer.Interval = new System.TimeSpan(0, 0, 0, 0, 50);
            _HLSimTimer.Tick += new System.EventHandler(HLSimTimerTick);
        }

        /// <summary>
        /// Any current sound is stopped first, so the timer and progress bar restart from zero. The
        /// bar's maximum becomes the new sound's Length. Only DFuseException is caught, and it is
        /// reported through errorHandler, which may be null.
        /// </summary>
        public void SetSoundToPlay(string fileName, Action<string> errorHandler)
        {
            try
            {
                Stop();
                _HLSimPlayer.Filename = fileName;
                _ProgressBar.Value = 0;
                _ProgressBar.Maximum = _HLSimPlayer.Length;
            }
            catch (DFuseException exception)
            {
                errorHandler?.Invoke(exception.Message);
            }
        }

        /// <summary>
        /// Works as a play/pause toggle. Playing pauses and stops the timer, and Paused resumes.
        /// Any other state starts from the beginning and re-sends the threshold and discomfort
        /// curves to the player. The ending action is replaced on every call, including a pause.
        /// </summary>
        public void Play(Action endingAction)
        {
            _EndingAction = endingAction;
            if (_HLSimPlayer.State == HLSimPlayer.States.Playing)
            {
                _HLSimPlayer.Pause();
                _HLSimTimer.Stop();
            }
            else if (_HLSimPlayer.State == HLSimPlayer.States.Paused)
            {
                _HLSimPlayer.ReStart();
                _HLSimTimer.Start();
            }
            else
            {
                _HLSimPlayer.Play();
                _HLSimTimer.Start();
                SetPlayerTHRAndLDL();
            }
        }

        public void Stop()
        {
            _HLSimPlayer.Stop();
            _HLSimTimer.Stop();
            _ProgressBar.Value = 0;
        }

        /// <summary>
        /// NO_EARS and BOTH_EARS throw, and repeating the current side does nothing. A new side
        /// sends the curves to the player for that ear and recolours the chart curves.
        /// </summary>
        private void ChangeEarSide(EarSide side)
        {
            if (side == EarSide.NO_EARS || side == EarSide.BOTH_EARS)
                throw new System.ArgumentException("Ear side is wrong");

            if (_Side == side)
                return;

            _Side = side;
            SetPlayerTHRAndLDL();
            SetUICurvesForEarSide();
        }
        /// <summary>
        /// A null or identical audiogram is ignored. New values are written into the existing
        /// threshold and discomfort curve objects rather than new ones.
        /// </summary>
        private void ChangeCounselingAudiogram(CounselingAudiogram counselingAudiogram)
        {
            if (counselingAudiogram != null && _CounselingAudiogram != counselingAudiogram)
            {
                _CounselingAudiogram = counselingAudiogram;
                GetThresholdAndLDL(_Side, _THRCurve, _LDLCurve);
            }
        }

        private void SetUICurvesForEarSide()
        {
            Brush CurveColor = ChartSymbols.GetDefaultTextColor(Side);
            _SimulationAudiogramCtrl.InputAudiogramEarside = Side;
            _NormalUICurve.CurveStroke = CurveColor;
            _SimulatedUICurve.CurveStroke = CurveColor;

            _SimulationAudiogramCtrl.SetCurves(new UICurve[] { _SimulationUIBar, _NormalUICurve, _SimulatedUICurve });
        }

        /// <summary>
        /// Runs on the dispatcher thread every 50 ms. Any state other than Playing goes to
        /// EndSound, which acts only on Ended.
        /// </summary>
        private void HLSimTimerTick(object sender, System.EventArgs e)
        {
            _ProgressBar.Value = _HLSimPlayer.Position;
            RenderTheAudiogramChart();

            if (_HLSimPlayer.State != HLSimPlayer.States.Playing)
                EndSound();
        }

        private void EndSound()
        {
            if (_HLSimPlayer.State == HLSimPlayer.States.Ended)
            {
                Stop();
                _EndingAction?.Invoke();
            }
        }

        /// <summary>
        /// GetSpectrum fills the normal and aided curves, and a return of 0 skips the redraw. The
        /// aided values go into the normal-model curve in Normal mode and into the simulated curve
        /// otherwise, while the normal spectrum fills the bar. The updated UI curve and any SPL
        /// contour are removed, and the three curves are set again so the chart redraws them.
        /// </summary>
        private void RenderTheAudiogramChart()
        {
            SysCurve normal = new SysCurve();
            SysCurve aided = new SysCurve();
            int i = _HLSimPlayer.GetSpectrum(normal, aided);
            if (i == 0)
                return;

            SysCurve sim;
            if (Mode == HLSimPlayer.Modes.Normal)
            {
                sim = _NormalCurve;
                _SimulationAudiogramCtrl.Remove(_NormalUICurve);
            }
            else
            {
                sim = _SimulatedCurve;
                _SimulationAudiogramCtrl.Remove(_SimulatedUICurve);
            }

            sim.CopyPairs(aided);
            _SimulationBar.CopyPairs(normal);
            _SimulationAudiogramCtrl.Remove(_SimulationAudiogramCtrl.GetUICurveByType(CurveTypes.SPLCountour));
            _SimulationAudiogramCtrl.SetCurves(new UICurve[] { _SimulationUIBar, _NormalUICurve, _SimulatedUICurve });
        }

        private void SetPlayerTHRAndLDL()
        {
            if (_Side == EarSide.RIGHT_EAR)
            {
                _HLSimPlayer.RightTHR = _THRCurve;
                _HLSimPlayer.RightLDL = _LDLCurve;
            }
            else if (_Side == EarSide.LEFT_EAR)
            {
                _HLSimPlayer.LeftTHR = _THRCurve;
                _HLSimPlayer.LeftLDL = _LDLCurve;
            }
        }

        /// <summary>
        /// For each of the first eleven frequencies, the threshold is read from the counseling
        /// curve and the discomfort level is derived from it. Both ac and ucl are written in place.
        /// </summary>
        private void GetThresholdAndLDL(EarSide side, SysCurve ac, SysCurve ucl)
        {
            Audiogram audiogram = Session.Instance.Audiograms[side];

            for (int i = 0; i < MAX_THRESHOLD_COUNT; i++)
            {
                double freq = HLSimPlayer.AudiogramFrequencies[i];
                double thrIntensity = GetThrIntensity(CounselingAudiogram.Curve, freq);
                ac[freq] = thrIntensity;
                ucl[freq] = CalculateLdlIntensity(i, thrIntensity);
            }
        }

        /// <summary>
        /// Returns 0 when the curve is null, has no assigned frequencies, or has no point at
        /// exactly this frequency.
        /// </summary>
        private double GetThrIntensity(SysCurve curve, double frequency)
        {
            double intensityValue = 0;
            if (curve != null && curve.AssignedFrequencies.Count() > 0)
                if (curve.Pairs.ContainsKey(frequency))
                    intensityValue = curve[frequency];

            return intensityValue;
        }

        /// <summary>
        /// Discomfort level = NORM_LDL[i] + RANGE_LDL[i] × (threshold/85)², rounded to a whole
        /// number. For index 0, a threshold of 0 gives 100. A threshold of 42.5 gives 100 + 15 ×
        /// 0.25 = 103.75, which rounds to 104. A threshold of 85 gives 115.
        /// </summary>
        private double CalculateLdlIntensity(int i, double thrIntensity)
        {
            double ldlIntensity = NORM_LDL[i] + (RANGE_LDL[i] * (thrIntensity / 85) * (thrIntensity / 85));
            return Math.Round(ldlIntensity, 0);
        }

        /// <summary>
        /// Stops playback, detaches the tick handler and disposes every SoundInfo in Sounds, then
        /// nulls the references.
        /// </summary>
        public void Dispose()
        {
            _HLSimPlayer.Stop();
            _HLSimPlayer = null;
            _HLSimTimer.Tick -= new System.EventHandler(HLSimTimerTick);
            _HLSimTimer = null;

            foreach (SoundInfo soundInfo in Sounds)
                soundInfo.Dispose();

            _HLSimPlayer = null;
            _SimulationAudiogramCtrl = null;
            _SimulationBar = null;
            _SimulationUIBar = null;
            _NormalCurve = null;
            _NormalUICurve = null;
            _SimulatedCurve = null;
            _SimulatedUICurve = null;
            _LDLCurve = null;
            _THRCurve = null;
            _ProgressBar = null;
        }
    }
}
