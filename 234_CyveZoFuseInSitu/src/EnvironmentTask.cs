/*
 * Measures ambient noise through the hearing instruments as one wizard task and grades the result
 * as low, moderate or excessive. The constructor requires a string service and at least one
 * product with an "AmbientNoise" feature. Run starts a DispatcherTimer whose first tick creates
 * the per-side programs and then switches the same timer to the reading handler. Each later tick
 * reads one side, alternating between the available sides, until Duration has passed.
 * FinalizeReading then frees the programs, turns the recorded levels into State and Result, and
 * raises the completed event.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Threading;

using CyveZo.Fuse.Common;
using CyveZo.Fuse.Domain;
using CyveZo.Fuse.Domain.Interfaces;
using CyveZo.Fuse.DomainFeature.Interfaces;
using CyveZo.Fuse.Library.StringService;
using CyveZo.Fuse.Support;

namespace CyveZo.Fuse.InSitu
{
    /// <summary>
    /// Provides the functionality to Check the HA ambient noise
    /// </summary>
    public sealed class EnvironmentTask : PreparationWizardTask
    {
        #region PUBLIC:

        #region DEFAULT_VALUES:

        /// <summary>
        /// Default timer interval (200 ms)
        /// </summary>
        private const int _DefaultTimerInterval = 200;

        /// <summary>
        /// Default measurement duration (15000 ms)
        /// </summary>
        private const double _DefaultTimerDuration = 15000;

        /// <summary>
        /// Default maximum dB(SPL) considered as quiet
        /// </summary>
        private const int _DefaultMaxQuietDbSPL = 60;

        /// <summary>
        /// Default maximum dB(SPL) considered as moderate
        /// </summary>
        private const int _DefaultMaxModerateDbSPL = 65;

        /// <summary>
        /// Default unacceptable dB(SPL) threshold.
        /// </summary>
        private const int _DefaultUnacceptableDbSPL = 32768 - 1;

        #endregion DEFAULT_VALUES:
        #region CONSTRUCTORS:

        /// <summary>
        /// Initializes the class
        /// </summary>
        /// <param name="rightProduct">Right product to read its environment</param>
        /// <param name="leftProduct">Left product to read its environment</param>
        /// <param name="stringService">String service</param>
        public EnvironmentTask(IActiveProduct rightProduct, IActiveProduct leftProduct, IStringServiceManager stringService)
        {
            // Defaults are set first so callers can change them between construction and Run;
            // OnInitializePrograms reads Interval and the FinalizeReading thresholds are read only
            // when grading.
            this.Interval = _DefaultTimerInterval;
            this.Duration = _DefaultTimerDuration;
            this.MaxQuietDbSPL = _DefaultMaxQuietDbSPL;
            this.MaxModerateDbSPL = _DefaultMaxModerateDbSPL;
            this.UnacceptableDbSPL = _DefaultUnacceptableDbSPL;

            _RightProduct = rightProduct;
            _LeftProduct = leftProduct;
            _StringService = stringService;
            // The string service is checked before anything else because the later exception
            // messages are fetched through it.
            if (_StringService == null)
            {
                throw new ArgumentNullException("A string service is required");
            }
            // Either side may be null for a one-ear fitting, but not both.
            if (_RightProduct == null && _LeftProduct == null)
            {
                throw new ArgumentNullException(_StringService.GetString(LocalStringIDs.OneDeviceRequiredException).ToString());
            }
            // A side counts only if its product reports at least one "AmbientNoise" feature;
            // InitializeProgram applies the same test again.
            bool rightSupportsAmbientNoise = false;
            bool leftSupportsAmbientNoise = false;
            if (_RightProduct != null && _RightProduct.GetFeatures("AmbientNoise").Count() > 0)
            {
                rightSupportsAmbientNoise = true;
            }
            if (_LeftProduct != null && _LeftProduct.GetFeatures("AmbientNoise").Count() > 0)
            {
                leftSupportsAmbientNoise = true;
            }
            // Construction fails unless at least one side can measure, so Run always has a side to
            // try.
            if (!rightSupportsAmbientNoise && !leftSupportsAmbientNoise)
            {
                throw new NotSupportedException(_StringService.GetString(LocalStringIDs.AmbientNoiseNotSupported).ToString());
            }
            this.ID = "EnvironmentTask"; // Unique ID
            this.Name = _StringService.GetString(LocalStringIDs.Name);
            this.Description = _StringService.GetString(LocalStringIDs.Description);
        }

        #endregion CONSTRUCTORS:
        #region METHODS:

        #region PROPERTIES:

        /// <summary>
        /// Gets or sets the reading interval
        /// </summary>
        public int Interval { get; set; }

        /// <summary>
        /// Gets or sets the reading duration
        /// </summary>
        public double Duration { get; set; }

        /// <summary>
        /// Gets or sets maximum dB(SPL) to be considered as quiet.
        /// </summary>
        public int MaxQuietDbSPL { get; set; }

        /// <summary>
        /// Gets or sets maximum dB(SPL) to be considered as moderate level of noise.
        /// Any value above this level will be considered as high noise level.
        /// </summary>
        public int MaxModerateDbSPL { get; set; }

        /// <summary>
        /// Gets or sets the maximum unacceptable dB(SPL) level
        /// </summary>
        public int UnacceptableDbSPL { get; set; }

        /// <summary>
        /// Gets or sets the current result of the task
        /// </summary>
        public ObjectName Result
        {
            get
            {
                // Null while a measurement runs, because Run clears it; set only by
                // FinalizeReading.
                return _Result;
            }
            private set
            {
                _Result = value;
                // Uses one cached "Result" event-args instance instead of allocating one on every
                // change.
                NotifyChange(_ResultArgs);
            }
        }
        #endregion PROPERTIES:
        #region WORKING_FUNCTIONS:

        /// <summary>
        /// Starts measuring the ambient noise
        /// </summary>
        public override void Run()
        {
            // Clearing Result first means bound views show no stale grade from a previous run.
            this.Result = null;
            this.State = TaskStates.Running;
            // A short first delay lets Run return before OnInitializePrograms creates the programs
            // on the dispatcher thread.
            _Timer = new DispatcherTimer();
            _Timer.Interval = new TimeSpan(0, 0, 0, 0, 100); // 10 FPS
            _Timer.Tick += new EventHandler(OnInitializePrograms);
            _Timer.Start();
            // Listeners get a 0 % report straight away, before any reading has happened.
            this.RaiseProgressChanged(new ProgressChangedEventArgs(0, null));
        }

        /// <summary>
        /// Dispose the resources held by this task
        /// </summary>
        public override void Dispose()
        {
            // The timer is only stopped, not released, so a pending tick is prevented from firing
            // after disposal.
            base.Dispose();
            if (_Timer != null)
            {
                _Timer.Stop();
            }
            if (_RightProgram != null)
            {
                _RightProgram.Dispose();
                _RightProgram = null;
            }
            if (_LeftProgram != null)
            {
                _LeftProgram.Dispose();
                _LeftProgram = null;
            }
        }

        /// <summary>
        /// Initializes the ambient noise program
        /// </summary>
        /// <param name="side">Side of current ambient noise to be initialized</param>
        private void InitializeProgram(EarSide side)
        {
            // Each side gets a program only if its product exists and has the "AmbientNoise"
            // feature, so after this call either program field may still be null.
            IActiveProduct product = null;
            switch (side)
            {
                case EarSide.RIGHT_EAR:
                    product = _RightProduct;
                    if (product != null && product.GetFeatures("AmbientNoise").Count() > 0)
                    {
                        _RightProgram = new AmbientNoiseProgram(product);
                    }
                    break;
                case EarSide.LEFT_EAR:
                    product = _LeftProduct;
                    if (product != null && product.GetFeatures("AmbientNoise").Count() > 0)
                    {
                        _LeftProgram = new AmbientNoiseProgram(product);
                    }
                    break;
                // BOTH_EARS recurses once per side, so both fields are filled by the single-side
                // branches.
                case EarSide.BOTH_EARS:
                    InitializeProgram(EarSide.RIGHT_EAR);
                    InitializeProgram(EarSide.LEFT_EAR);
                    break;
            }
        }

        /// <summary>
        /// Read ambient noise from hearing instruments
        /// </summary>
        /// <returns>Result of communication to hearing instruments</returns>
        private CommunicationStatusMessage ReadAmbientNoise()
        {
            // Starts as GeneralFailure so an exception caught below is reported as a failure.
            CommunicationStatusMessage result = CommunicationStatusMessage.GeneralFailure;
            AmbientNoiseProgram program = null;
            try
            {
                // Any side other than RIGHT_EAR selects the left program.
                if (_SideToRead == EarSide.RIGHT_EAR)
                {
                    program = _RightProgram;
                }
                else
                {
                    program = _LeftProgram;
                }
                // No program for the selected side ends the reading loop in OnReadAmbientNoise,
                // because that handler stops on anything but Success.
                if (program == null)
                {
                    return CommunicationStatusMessage.GeneralFailure;
                }
                // A failed device read only skips recording; the method still returns Success, so
                // the loop goes on with the other side.
                if (program.ReadAmbientNoise() == CommunicationStatusMessage.Success)
                {
                    _NormalizedNoise.Record(program.NoiseMonitorLevel, program.PowerMonitorLevel, program.ProbabilityMonitorLevel);
                }
                // Flips to the other ear but falls back to the same ear when that ear has no
                // program. Example: only a right program, so RIGHT gives next LEFT, which is null,
                // so RIGHT is kept.
                EarSide nextSideToRead = _SideToRead == EarSide.RIGHT_EAR ? EarSide.LEFT_EAR : EarSide.RIGHT_EAR;
                if (nextSideToRead == EarSide.RIGHT_EAR)
                {
                    if (_RightProgram != null)
                    {
                        _SideToRead = nextSideToRead;
                    }
                    else
                    {
                        _SideToRead = EarSide.LEFT_EAR;
                    }
                }
                // Checks nextSideToRead, not _SideToRead, so only one of the two blocks runs per
                // call.
                if (nextSideToRead == EarSide.LEFT_EAR)
                {
                    if (_LeftProgram != null)
                    {
                        _SideToRead = nextSideToRead;
                    }
                    else
                    {
                        _SideToRead = EarSide.RIGHT_EAR;
                    }
                }
                result = CommunicationStatusMessage.Success;
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex);
            }
            return result;
        }

        /// <summary>
        /// Finalize reading environment
        /// </summary>
        /// <param name="result">Result of communication to hearing instruments</param>
        private void FinalizeReading(CommunicationStatusMessage result)
        {
            // Resets the start time so a later run measures its elapsed time from its own start.
            _Start = DateTime.MinValue;
            try
            {
                if (_RightProgram != null)
                {
                    _RightProgram.Dispose();
                    _RightProgram = null;
                }
                if (_LeftProgram != null)
                {
                    _LeftProgram.Dispose();
                    _LeftProgram = null;
                }
            }
            catch
            {
                // A disposal error turns a successful reading into a failure, but an existing
                // failure keeps its code.
                if (result == CommunicationStatusMessage.Success)
                {
                    result = CommunicationStatusMessage.GeneralFailure;
                }
            }
            // Grades the normalized power level against the thresholds. Defaults: 60 or less gives
            // Success and low noise, 61 to 65 gives Warning and moderate noise, above 65 gives
            // Warning and excessive noise, and only a level above UnacceptableDbSPL gives Failed.
            if (result == CommunicationStatusMessage.Success)
            {
                this.State = TaskStates.Success;
                // This is not guarded; it relies on _NormalizedNoise being created in
                // OnInitializePrograms before any successful reading.
                int noiseLevel = _NormalizedNoise.GetNormalizedPowerMonitor();
                if (noiseLevel <= this.MaxQuietDbSPL)
                {
                    this.State = TaskStates.Success;
                    this.Result = _StringService.GetString(LocalStringIDs.LowNoise);
                }
                else if (noiseLevel <= this.MaxModerateDbSPL)
                {
                    this.State = TaskStates.Warning;
                    this.Result = _StringService.GetString(LocalStringIDs.ModerateNoise);
                }
                else
                {
                    //The noise at unacceptable level can be intended by the client in case of experiencing the patient's hear instruments in noisy environment
                    if (noiseLevel <= this.UnacceptableDbSPL)
                    {
                        this.State = TaskStates.Warning;
                    }
                    else
                    {
                        this.State = TaskStates.Failed;
                    }
                    this.Result = _StringService.GetString(LocalStringIDs.ExcessiveNoise);
                }
            }
            else
            {
                this.State = TaskStates.Failed;
                this.Result = _StringService.GetString(LocalStringIDs.FailedMessage);
            }
            // The null check matters when initialization failed before the collector was created.
            if (_NormalizedNoise != null)
            {
                _NormalizedNoise.Clear();
            }
            // Dropping the collector forces the next Run to start from a fresh one.
            _NormalizedNoise = null;
            // Throw the completed event
            this.RaiseCompletedEvent(null);
        }

        /// <summary>
        /// Occurs when time has elapsed and time to initilize hearing instruments
        /// </summary>
        void OnInitializePrograms(object sender, EventArgs e)
        {
            // Skips the tick if no timer is set.
            if (_Timer != null)
            {
                try
                {
                    // The timer is stopped while the programs are built, so a slow setup cannot
                    // trigger a second initialization tick.
                    this._Timer.Stop();
                    InitializeProgram(EarSide.BOTH_EARS);
                    // Reading starts on the right ear when it has a program, otherwise on the
                    // left.
                    if (_RightProgram != null)
                    {
                        _SideToRead = EarSide.RIGHT_EAR;
                    }
                    else
                    {
                        _SideToRead = EarSide.LEFT_EAR;
                    }
                    _NormalizedNoise = new NormalizedAmbientNoise();
                    _Start = DateTime.Now;
                    // After the first fast tick the timer runs at Interval, 200 ms by default, for
                    // the readings.
                    _Timer.Interval = new TimeSpan(0, 0, 0, 0, this.Interval);
                    // Removing a newly created delegate works because delegates for the same
                    // method and target compare equal.
                    _Timer.Tick -= new EventHandler(OnInitializePrograms);
                    _Timer.Tick += new EventHandler(OnReadAmbientNoise);
                    _Timer.Start();
                }
                catch (Exception ex)
                {
                    ExceptionHandler.HandleException(ex);
                    this.FinalizeReading(CommunicationStatusMessage.GeneralFailure);
                }
            }
        }

        /// <summary>
        /// Occurs when time has elapsed and time to read hearing instruments
        /// </summary>
        void OnReadAmbientNoise(object sender, EventArgs e)
        {
            // Elapsed time is taken before the read, so a read that pushes past Duration is still
            // recorded before the loop ends.
            double timePassed = DateTime.Now.Subtract(_Start).TotalMilliseconds;
            if (_Timer != null)
            {
                try
                {
                    // The timer is paused during the read so a slow device call cannot overlap the
                    // next tick.
                    this._Timer.Stop();
                    CommunicationStatusMessage message = this.ReadAmbientNoise();
                    // Continues only while reads succeed and time remains. Example: 7500 ms passed
                    // of 15000 gives a 50 % progress report.
                    if (message == CommunicationStatusMessage.Success && timePassed < this.Duration)
                    {
                        int percentage = int.Parse(Math.Round(100 * (timePassed / Duration), 0).ToString());
                        this.RaiseProgressChanged(new ProgressChangedEventArgs(percentage, null));
                        _Timer.Start();
                    }
                    else
                    {
                        // On either exit the handler is detached and 100 % is reported before the
                        // result is graded.
                        _Timer.Tick -= new EventHandler(OnReadAmbientNoise);
                        this.RaiseProgressChanged(new ProgressChangedEventArgs(100, null));
                        this.FinalizeReading(message);
                    }
                }
                catch (Exception ex)
                {
                    ExceptionHandler.HandleException(ex);
                    this.FinalizeReading(CommunicationStatusMessage.GeneralFailure);
                }
            }
        }
        #endregion WORKING_FUNCTIONS:
        #endregion METHODS:
        #endregion PUBLIC:
        #region PRIVATE:
        #region VARIABLES:

        /// <summary>
        /// Per-side programs exist only between the first tick and FinalizeReading or Dispose.
        /// </summary>
        private AmbientNoiseProgram _RightProgram;
        private AmbientNoiseProgram _LeftProgram;
        private IActiveProduct _RightProduct;
        private IActiveProduct _LeftProduct;
        private IStringServiceManager _StringService;
        /// <summary>
        /// Collects the levels from each successful read for grading in FinalizeReading.
        /// </summary>
        private NormalizedAmbientNoise _NormalizedNoise;
        private DispatcherTimer _Timer;

        /// <summary>
        /// Side used by the next ReadAmbientNoise call; OnInitializePrograms sets it before the
        /// first read.
        /// </summary>
        private EarSide _SideToRead = EarSide.RIGHT_EAR;
        /// <summary>
        /// DateTime.MinValue marks that no measurement is running.
        /// </summary>
        private DateTime _Start = DateTime.MinValue;
        #endregion VARIABLES:

        #region PROPERTIES:

        /// <summary>
        /// This class contains all local Ids for text resources.
        /// </summary>
        private static class LocalStringIDs
        {
            /// <summary>
            /// Resource keys passed to the string service for the task's texts and error messages.
            /// </summary>
            public const string Name = "5771";
            public const string Description = "5772";
            public const string ExcessiveNoise = "5773";
            public const string ModerateNoise = "5774";
            public const string LowNoise = "5775";
            public const string FailedMessage = "5777";
            public const string OneDeviceRequiredException = "5784";
            public const string AmbientNoiseNotSupported = "5785";
        }

        /// <summary>
        /// Shared by all instances because the event args hold only the property name.
        /// </summary>
        private static readonly PropertyChangedEventArgs _ResultArgs = new PropertyChangedEventArgs("Result");
        private ObjectName _Result;
        #endregion PROPERTIES:
        #endregion PRIVATE:
    }
}
