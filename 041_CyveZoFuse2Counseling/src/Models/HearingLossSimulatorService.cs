namespace CyveZo.Fuse2.Counseling.Models
{
    using CyveZo.Fuse2.Counseling.Models.HearingLossSimulator;
    using CyveZo.Fuse3.Logging.Interfaces;
    using CyveZo.XPlatform.Common;
    using CyveZo.XPlatform.Curves;
    using CyveZo.XPlatform.Logging.Interfaces;
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Linq;
    using System.Windows;
    using System.Windows.Threading;

    /// <summary>
    /// Service which handle logic of hearing loss simulator.
    /// </summary>
    public class HearingLossSimulatorService
    {
        /// <summary>
        /// Number of frequencies handled in GetThresholdAndLDL. Must not exceed the length of
        /// _NORM_LDL, _RANGE_LDL or the player's AudiogramFrequencies, which are read by the same
        /// index.
        /// </summary>
        private const int MAX_THRESHOLD_COUNT = 11;
        private HearingLossSimulator.HLSimPlayer _HLSimPlayer;
        private DispatcherTimer _HLSimTimer;
        private AudiogramCurve _THRCurve;
        private AudiogramCurve _LDLCurve;
        private Action _EndingAction;
        private readonly Action<int> _ProgressChangeAction;
        private readonly Action<IList<IPoint>, IList<IPoint>, IList<IPoint>> _SimulationAudiogramChangeListener;
        private System.Timers.Timer _Timer;
        private ICyveZoLogger _Logger;
        private EarSide _Side;
        private int _Progress;

        //norm values
        //             250	250	500	1K	2K	3K	4K	 6K	8K	9K	11K
        private readonly float[] _NORM_LDL = { 100,    106, 102, 101, 100, 100, 100, 99, 97, 97, 97 };
        /// <summary>
        /// Amount added to the norm LDL when the threshold reaches 85 dB. Indexed the same way as
        /// _NORM_LDL.
        /// </summary>
        private readonly float[] _RANGE_LDL = { 15, 15, 15, 16, 18, 18, 18, 17, 16, 15, 15 };
        private IAudiogramCurve _AudiogramToPlay;

        /// <summary>
        /// Initializes a new instance of the <see cref="HearingLossSimulatorService" /> class.
        /// </summary>
        /// <param name="progressListener">Command to trigger when progress value is changed</param>
        /// <param name="logger">Logger</param>
        /// <param name="simulationBarChangeListener">Command to trigger when cahnging Bars</param>
        public HearingLossSimulatorService(Action<int> progressListener, ICyveZoLogger logger, Action<IList<IPoint>, IList<IPoint>, IList<IPoint>> simulationBarChangeListener = null)
        {
            // The player is a shared singleton, so every service instance drives the same
            // playback, curves and mode.
            this._HLSimPlayer = HearingLossSimulator.HLSimPlayer.Instance;
            this._Logger = logger;
            // The logger must be set before InitializeChart runs, because it logs.
            this.InitializeTimer();
            this.InitializeChart();
            this._ProgressChangeAction = progressListener;
            this._SimulationAudiogramChangeListener = simulationBarChangeListener;
        }

        /// <summary>
        /// Gets or sets the sound to play.
        /// </summary>
        /// <value>The file name.</value>
        public SoundInfo Sound { get; set; }

        /// <summary>
        /// Gets or sets the side.
        /// </summary>
        /// <value>The side.</value>
        public EarSide Side
        {
            get
            {
                return this._Side;
            }

            set
            {
                this.ChangeEarSide(value);
            }
        }

        /// <summary>
        /// Gets or sets the mode.
        /// </summary>
        /// <value>The mode.</value>
        public HearingLossSimulator.HLSimPlayer.Modes Mode
        {
            get
            {
                return this._HLSimPlayer.Mode;
            }

            set
            {
                this._HLSimPlayer.Mode = value;
            }
        }

        /// <summary>
        /// Gets the state.
        /// </summary>
        /// <value>The state.</value>
        public HearingLossSimulator.HLSimPlayer.States State
        {
            get { return this._HLSimPlayer.State; }
        }

        /// <summary>
        /// Gets the progress.
        /// </summary>
        /// <value>The progress.</value>
        public int Progress
        {
            get
            {
                return this._Progress;
            }

            private set
            {
                this._Progress = value;
                this._ProgressChangeAction.Invoke(this._Progress);
            }
        }

        /// <summary>
        /// Gets the length.
        /// </summary>
        /// <value>The length.</value>
        public int Length
        {
            get { return this._HLSimPlayer.Length; }
        }

        /// <summary>
        /// Gets or sets the AudiogramToPlay
        /// </summary>
        public IAudiogramCurve AudiogramToPlay
        {
            get
            {
                return this._AudiogramToPlay;
            }

            set
            {
                this.ChangeAudiogramToPlay(value);
            }
        }

        /// <summary>
        /// Initialize LDL and THL Curves
        /// </summary>
        private void InitializeChart()
        {
            // One point per player frequency, each at 0 dB. FindCurvePoint matches points by the
            // same short cast, so GetThresholdAndLDL always finds each frequency here.
            this._THRCurve = new AudiogramCurve(AudiogramCurveType.AirConduction);

            foreach (double frex in HearingLossSimulator.HLSimPlayer.AudiogramFrequencies)
            {
                this._THRCurve.CurvePoints.Add(new AudiogramPoint((short)frex, 0));
            }

            this._LDLCurve = new AudiogramCurve(AudiogramCurveType.UCL);

            foreach (double frex in HearingLossSimulator.HLSimPlayer.AudiogramFrequencies)
            {
                this._LDLCurve.CurvePoints.Add(new AudiogramPoint((short)frex, 0));
            }

            // Both curves stay flat at 0 dB until an audiogram is assigned.
            this.SetPlayerTHRAndLDL();

            this._Logger.Log("Chart for Hearing Loss Simulator updated", Category.Debug);
        }

        /// <summary>
        /// Initializes the timer.
        /// </summary>
        private void InitializeTimer()
        {
            this._HLSimTimer = new DispatcherTimer();
            // A 5 ms tick on the UI thread polls the position and detects the end of playback.
            this._HLSimTimer.Interval = new TimeSpan(0, 0, 0, 0, 5);
            this._HLSimTimer.Tick += this.HLSimTimerTick;
            // A 150 ms thread-pool timer drives the spectrum chart; its handler marshals to the UI
            // thread.
            this._Timer = new System.Timers.Timer(150);
            this._Timer.AutoReset = true;
            this._Timer.Elapsed += this.Timer_Elapsed;
        }

        /// <summary>
        /// Sets the sound to play.
        /// </summary>
        /// <param name="soundInfo">Sound to play</param>
        /// <returns>If the sound file is set.</returns>
        public bool SetSoundToPlay(SoundInfo soundInfo)
        {
            try
            {
                // Stopping first resets both timers and the progress before the new file is set.
                this.Stop();
                this._HLSimPlayer.Filename = soundInfo?.Path;
                // Each Progress assignment notifies the listener, even when the value is
                // unchanged.
                this.Progress = 0;
                this._Logger.Log("New selected sound file: " + _HLSimPlayer.Filename, Category.Debug);
            }
            catch (Exception ex)
            {
                this._Logger.Log(ex.Message, Category.Error);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Plays the sound/
        /// </summary>
        /// <param name="endingAction">Method to trigger when sound is ending</param>
        public void Play(Action endingAction)
        {
            // The ending action is replaced on every call, including a call that only pauses.
            this._EndingAction = endingAction;

            // Toggle: Playing pauses, Paused resumes, and any other state starts from the
            // beginning and pushes the current curves to the player.
            if (this._HLSimPlayer.State == HearingLossSimulator.HLSimPlayer.States.Playing)
            {
                this._HLSimPlayer.Pause();
                this._HLSimTimer.Stop();
                this._Timer.Stop();
            }
            else if (this._HLSimPlayer.State == HearingLossSimulator.HLSimPlayer.States.Paused)
            {
                this._HLSimPlayer.ReStart();
                this._HLSimTimer.Start();
                this._Timer.Start();
            }
            else
            {
                this._HLSimPlayer.Play();
                this._HLSimTimer.Start();
                this._Timer.Start();

                this.SetPlayerTHRAndLDL();
            }
        }

        /// <summary>
        /// Stop playing the sound.
        /// </summary>
        public void Stop()
        {
            if (this._HLSimPlayer != null)
            {
                this._HLSimPlayer.Stop();
                this._Logger.Log(this._HLSimPlayer?.Filename + " stopped playing.", Category.Debug);
            }

            this._HLSimTimer?.Stop();
            this._Timer?.Stop();
            this.Progress = 0;
        }

        /// <summary>
        /// Changes the ear side.
        /// </summary>
        /// <param name="side">The side to change</param>
        private void ChangeEarSide(EarSide side)
        {
            // Only a single ear is accepted. The Side setter throws for Both and Unknown.
            if (side == EarSide.Both || side == EarSide.None)
            {
                throw new ArgumentException("Ear side is wrong");
            }

            // Setting the same side again does not re-send the curves.
            if (this._Side == side)
            {
                return;
            }

            this._Side = side;
            this.SetPlayerTHRAndLDL();
            this._Logger.Log("HL Sim ear side has changed. New Side:" + side.ToString(), Category.Debug);
        }

        /// <summary>
        /// Changes the audiogram to play.
        /// </summary>
        /// <param name="newAudiogram">The new audiogram.</param>
        private void ChangeAudiogramToPlay(IAudiogramCurve newAudiogram)
        {
            // Null is ignored and keeps the previous audiogram. Thresholds are recomputed only for
            // a different instance, so editing points of the current audiogram has no effect until
            // another one is set.
            if (newAudiogram != null && this._AudiogramToPlay != newAudiogram)
            {
                this._AudiogramToPlay = newAudiogram;
                this.GetThresholdAndLDL(this._Side, this._THRCurve, this._LDLCurve);
                this._Logger.Log("Audiogram for HLSim updated", Category.Debug);
            }
        }

        /// <summary>
        /// HLSims the timer tick.
        /// </summary>
        private void HLSimTimerTick(object sender, EventArgs e)
        {
            // Any state other than Playing goes to EndSound, which acts only on Done.
            this.Progress = this._HLSimPlayer.Position;
            if (this._HLSimPlayer.State != HearingLossSimulator.HLSimPlayer.States.Playing)
            {
                this.EndSound();
            }
        }

        /// <summary>
        /// Timers the elapsed.
        /// </summary>
        private void Timer_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            // Invoke blocks the timer thread until the chart is rendered. Application.Current must
            // exist.
            Application.Current.Dispatcher.Invoke(() =>
            {
                this.RenderTheAudiogramChart();
            });
        }

        /// <summary>
        /// Ends the sound.
        /// </summary>
        private void EndSound()
        {
            if (this._HLSimPlayer.State == HearingLossSimulator.HLSimPlayer.States.Done)
            {
                // Stop resets Progress to 0 before the ending action runs.
                this.Stop();
                if (this._EndingAction != null)
                {
                    this._EndingAction();
                }

                this._Logger.Log(this._HLSimPlayer.Filename + " is stopped playing.", Category.Debug);
            }
        }

        /// <summary>
        /// Gets the spectrum values and renders the charts.
        /// </summary>
        private void RenderTheAudiogramChart()
        {
            AudiogramCurve audCurve = new AudiogramCurve();
            AudiogramCurve uclCurve = new AudiogramCurve();
            // A zero result skips this update, and the listener is not called.
            if (this._HLSimPlayer.GetSpectrum(audCurve, uclCurve) == 0)
                return;

            List<IPoint> audgramCurve = new List<IPoint>();
            List<IPoint> dynamicRange = null;
            List<IPoint> callanoHItoLP = null;

            audgramCurve.AddRange(audCurve.CurvePoints);

            // In Callano mode the second curve is the dynamic range; in any other mode it goes to
            // the third argument. The unused argument is passed as null.
            if (this.Mode == HearingLossSimulator.HLSimPlayer.Modes.Callano)
            {
                dynamicRange = new List<IPoint>();
                dynamicRange.AddRange(uclCurve.CurvePoints);
            }
            else
            {
                callanoHItoLP = new List<IPoint>();
                callanoHItoLP.AddRange(uclCurve.CurvePoints);
            }

            this._SimulationAudiogramChangeListener?.Invoke(audgramCurve, dynamicRange, callanoHItoLP);
        }

        /// <summary>
        /// Sets the PL and UCL.
        /// </summary>
        private void SetPlayerTHRAndLDL()
        {
            // Both ears get the same threshold and LDL curves.
            this._HLSimPlayer.RightTHR = this._THRCurve;
            this._HLSimPlayer.RightLDL = this._LDLCurve;
            this._HLSimPlayer.LeftTHR = this._THRCurve;
            this._HLSimPlayer.LeftLDL = this._LDLCurve;
        }

        /// <summary>
        /// Gets the threshold and LDL values from the initial chart curves.
        /// </summary>
        /// <param name="side">Ear Side</param>
        /// <param name="ac">THL Values</param>
        /// <param name="ucl">LDL Values</param>
        private void GetThresholdAndLDL(EarSide side, AudiogramCurve ac, AudiogramCurve ucl)
        {
            // Requires AudiogramToPlay to be set. A frequency missing from it gives a threshold of
            // 0, so its LDL equals the norm value.
            for (int i = 0; i < MAX_THRESHOLD_COUNT; i++)
            {
                double frequency = HearingLossSimulator.HLSimPlayer.AudiogramFrequencies[i];
                double thrIntensity = this.GetThrIntensity(this.AudiogramToPlay.CurvePoints, frequency);

                ac.CurvePoints[this.FindCurvePoint(ac, frequency)].Intensity = thrIntensity;
                ucl.CurvePoints[this.FindCurvePoint(ucl, frequency)].Intensity = this.CalculateLdlIntensity(i, thrIntensity);
            }
        }

        /// <summary>
        /// Tries to retrieve the according THR intensity for the given frequency in the 'sample' curve.
        /// Will default to 0 in case of an error.
        /// </summary>
        /// <param name="curve">The curve to retrieve the information from.</param>
        /// <param name="frequency">The frequency</param>
        /// <returns>The Thr intensity</returns>
        private double GetThrIntensity(ObservableCollection<IPoint> curve, double frequency)
        {
            double result = 0;
            if (curve != null && curve.Count > 0)
            {
                // Frequencies must match exactly, so a sample point at a nearby frequency is not
                // used.
                IPoint pnt = curve.FirstOrDefault(p => p.Frequency == frequency);
                if (pnt != null)
                {
                    result = pnt.Intensity;
                }
            }

            return result;
        }

        /// <summary>
        /// Calculates the LDL intensity.
        /// </summary>
        /// <param name="i">The i.</param>
        /// <param name="thrIntensity">The THR intensity.</param>
        /// <returns>LDL intensity</returns>
        private double CalculateLdlIntensity(int i, double thrIntensity)
        {
            // LDL = norm + range * (thr / 85)^2. For i = 3 (norm 101, range 16): thr 0 gives 101,
            // thr 42.5 gives 105 and thr 85 gives 117. Thresholds above 85 push the LDL past norm
            // + range.
            double ldl = this._NORM_LDL[i] + (this._RANGE_LDL[i] * (thrIntensity / 85) * (thrIntensity / 85));
            // Math.Round rounds halves to even, so 104.5 gives 104.
            return Math.Round(ldl, 0);
        }

        /// <summary>
        /// Gets the index of curve point with the specified Frequency.
        /// </summary>
        /// <param name="curve">Where to find</param>
        /// <param name="frequency">The frequency to find</param>
        /// <returns>Index of the curve pointor -1 when null</returns>
        private int FindCurvePoint(AudiogramCurve curve, double frequency)
        {
            // -1 means an empty curve or no matching frequency.
            if (curve == null || curve.CurvePoints == null || curve.CurvePoints.Count < 1)
            {
                return -1;
            }

            int i = -1;
            foreach (IPoint point in curve.CurvePoints)
            {
                i++;
                if (point.Frequency == (short)frequency)
                {
                    return i;
                }
            }

            return -1;
        }

        /// <summary>
        /// Disposes Timer and HLSim player.
        /// </summary>
        public void Dispose()
        {
            if (this._Logger != null)
            {
                this._Logger.Log("Disposing Hearing Loss Simulator Service", Category.Debug);
                this._Logger = null;
            }

            if (this._HLSimTimer != null)
            {
                this._HLSimPlayer.Stop();
                this._HLSimPlayer = null;
            }

            if (this._HLSimTimer != null)
            {
                this._HLSimTimer.Stop();
                // The handlers are detached so the timers no longer reference this instance.
                this._HLSimTimer.Tick -= this.HLSimTimerTick;
                this._HLSimTimer = null;
            }

            if (this._Timer != null)
            {
                this._Timer.Stop();
                this._Timer.Elapsed -= this.Timer_Elapsed;
                this._HLSimPlayer = null;
            }

            this._LDLCurve = null;
            this._THRCurve = null;
        }
    }
}
