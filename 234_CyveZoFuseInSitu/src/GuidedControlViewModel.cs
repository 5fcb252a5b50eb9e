/*
 * Adds the guided test flow on top of the control panel view model. Play marks the panel active
 * and starts a one-shot DispatcherTimer with a random delay, and when it ticks the controller
 * plays a tone if the panel is still active. The listener then answers with Heard, Missed or Skip;
 * each clears IsActive, stops the tone or the pending delay, and raises UserResponse with the
 * controller's selected frequency and intensity. The _Delaying flag, shared by the timer handler
 * and the command checks, keeps Heard and Missed disabled until the delay has ended. Captions for
 * the three answer buttons and the tone length label come from the string service.
 */
using System;
using System.ComponentModel;
using System.Windows.Threading;
using CyveZo.Fuse.Common;
using CyveZo.Fuse.Domain.Interfaces;
using CyveZo.Fuse.Library.StringService;
using CyveZo.Fuse.UI.CustomWindows.DomainBase;
using CyveZo.Fuse.UI.Support;

namespace CyveZo.Fuse.InSitu
{
    // This class extends ControlPanelViewModel with some control actions used in guided mode
    public class GuidedControlViewModel : ControlPanelViewModelBase
    {
        #region Local Classes

        /// <summary>
        /// Keys passed to the string service in GetCaptions; each answer button has a plain key and
        /// a separate key used when keyboard shortcuts are shown.
        /// </summary>
        private class LocalStrings
        {
            public const string ToneLength = "7512";
            public const string Skip = "7513";
            public const string SkipWithShortCut = "7514";
            public const string Heard = "7515";
            public const string HeardWithShortCut = "7516";
            public const string Missed = "7517";
            public const string MissedWithShortCut = "7518";
        }

        private class LocalConstants
        {
            /// <summary>
            /// Passed unchanged to Controller.PlayTone in TimerTick for every guided tone.
            /// </summary>
            public const double ToneDuration = 1.5;
        }

        #endregion

        #region Private variables

        /// <summary>
        /// Used as a one-shot delay before each tone: StartToneTimer starts it and TimerTick stops
        /// it on its first tick, so one Play leads to at most one tone.
        /// </summary>
        private DispatcherTimer _Timer = new DispatcherTimer();

        /// <summary>
        /// True from StartToneTimer until the tick, while a tone is pending but not yet played;
        /// Heard and Missed are refused in this window, and Skip uses it to decide whether the
        /// pending timer must be stopped.
        /// </summary>
        private bool _Delaying;

        /// <summary>
        /// One generator per instance, reused for every delay so successive delays differ.
        /// </summary>
        private Random _Random = new Random();

        #endregion

        #region Constructor

        public GuidedControlViewModel(ISession session, IStringServiceManager strService) : base(session, strService)
        {
            this._Timer.Tick += this.TimerTick;

            this.Load();
            // Runs after Load, so the command properties stay null until the constructor finishes.
            this.CreateCommands();
        }

        #endregion

        #region Public

        /// <summary>
        /// Raised on Heard, Missed or Skip, but only when the controller has both a selected
        /// frequency and a selected intensity; see OnUserResponse.
        /// </summary>
        public event EventHandler<GuidedModeResponseEventArgs> UserResponse;

        /// <summary>
        /// Static and reused on every set, so all instances share it; the string must match the
        /// property name for WPF bindings to refresh.
        /// </summary>
        private static readonly PropertyChangedEventArgs _ToneLengthCaptionEventArgs = new PropertyChangedEventArgs("ToneLengthCaption");
        private ObjectName _ToneLengthCaption;
        public ObjectName ToneLengthCaption
        {
            get { return this._ToneLengthCaption; }
            private set 
            { 
                this._ToneLengthCaption = value;
                this.OnPropertyChanged(_ToneLengthCaptionEventArgs);
            }
        }

        private static readonly PropertyChangedEventArgs _SkipButtonCaptionEventArgs = new PropertyChangedEventArgs("SkipButtonCaption");
        private ObjectName _SkipButtonCaption;
        public ObjectName SkipButtonCaption
        {
            get { return this._SkipButtonCaption; }
            private set 
            { 
                this._SkipButtonCaption = value;
                this.OnPropertyChanged(_SkipButtonCaptionEventArgs);
            }
        }

        private static readonly PropertyChangedEventArgs _HeardButtonCaptionEventArgs = new PropertyChangedEventArgs("HeardButtonCaption");
        private ObjectName _HeardButtonCaption;
        public ObjectName HeardButtonCaption
        {
            get { return this._HeardButtonCaption; }
            private set 
            { 
                this._HeardButtonCaption = value;
                this.OnPropertyChanged(_HeardButtonCaptionEventArgs);
            }
        }

        private static readonly PropertyChangedEventArgs _MissedButtonCaptionEventArgs = new PropertyChangedEventArgs("MissedButtonCaption");
        private ObjectName _MissedButtonCaption;
        public ObjectName MissedButtonCaption
        {
            get { return this._MissedButtonCaption; }
            private set 
            { 
                this._MissedButtonCaption = value;
                this.OnPropertyChanged(_MissedButtonCaptionEventArgs);
            }
        }

        /// <summary>
        /// Assigned once in CreateCommands; these auto-properties raise no change notification.
        /// </summary>
        public DelegateCommand Play { get; private set; }

        public DelegateCommand Stop { get; private set; }

        public DelegateCommand Skip { get; private set; }

        public DelegateCommand Heard { get; private set; }

        public DelegateCommand Missed { get; private set; }

        #endregion

        #region Commands

        private void ExecutePlay()
        {
            // IsActive is set before the timer starts so that TimerTick, which checks it, will
            // play the tone; it is also what enables Skip.
            this.IsActive = true;
            this.StartToneTimer();
        }

        private bool CanExecutePlay()
        {
            // Needs a controller that reports it can play; a repeated Play while a delay is
            // pending does not restart that delay, see StartToneTimer.
            return base.Controller != null && base.Controller.CanPlayTone();
        }

        private void ExecuteStop()
        {
            // No null check here; the command relies on CanExecuteStop having returned true, which
            // requires a controller.
            base.Controller.StopTone();
        }

        private bool CanExecuteStop()
        {
            return base.Controller != null && base.Controller.CanStopTone();
        }

        private void ExecuteSkip()
        {
            this.IsActive = false;

            // A Skip during the random delay cancels the pending tone; if the timer kept running,
            // TimerTick would still fire but would find IsActive false and play nothing.
            if (this._Delaying)
            {
                this._Timer.Stop();
            }

            // Only the skipped flag is set; in every call from this class exactly one of the three
            // flags is true.
            this.OnUserResponse(true, false, false);
        }

        private bool CanExecuteSkip()
        {
            // Skip is allowed during the delay but not while a tone is sounding, so a tone already
            // in progress cannot be skipped.
            return this.IsActive && base.Controller != null && !base.Controller.ToneIsPlaying;
        }

        private void ExecuteHeard()
        {
            this.IsActive = false;

            if (base.Controller != null)
            {
                // The tone stops as soon as the answer is given, so it does not keep sounding
                // after the response is sent.
                base.Controller.StopTone();
            }

            this.OnUserResponse(false, true, false);
        }

        private bool CanExecuteHeard()
        {
            // Answers are accepted only once the delay is over, that is after TimerTick has run,
            // so a press before the tone cannot be recorded as heard.
            return this.IsActive && !this._Delaying;
        }

        private void ExecuteMissed()
        {
            this.IsActive = false;
            
            if (base.Controller != null)
            {
                base.Controller.StopTone();
            }

            this.OnUserResponse(false, false, true);            
        }

        private bool CanExecuteMissed()
        {
            return this.IsActive && !this._Delaying;
        }

        #endregion

        #region Creates commands

        /// <summary>
        /// Each command forwards to its matching Execute and CanExecute pair; the command parameter
        /// p is ignored.
        /// </summary>
        private void CreateCommands()
        {
            this.Play = new DelegateCommand(p =>
                this.ExecutePlay(),
                p => CanExecutePlay());

            this.Stop = new DelegateCommand(p =>
                this.ExecuteStop(),
                p => CanExecuteStop());

            this.Skip = new DelegateCommand(p =>
                this.ExecuteSkip(),
                p => CanExecuteSkip());

            this.Heard = new DelegateCommand(p =>
                this.ExecuteHeard(),
                p => CanExecuteHeard());

            this.Missed = new DelegateCommand(p =>
                this.ExecuteMissed(),
                p => CanExecuteMissed());
        }

        #endregion

        #region Private 

        // Retrieve new strings from the Fitting Strings Service
        protected override void GetCaptions()
        {
            // Base captions are loaded first, then the guided captions below are set.
            base.GetCaptions();

            // Without a string service the guided captions keep their previous values, which are
            // null on the first load.
            if (this.StringSvcMgr != null)
            {
                // Tone length
                this.ToneLengthCaption = this.StringSvcMgr.GetString(LocalStrings.ToneLength);

                // ShowKeyShortCut chooses between the two key sets in LocalStrings; the tone
                // length caption has only one key.
                if (this.ShowKeyShortCut)
                {
                    this.SkipButtonCaption = this.StringSvcMgr.GetString(LocalStrings.SkipWithShortCut);
                    this.HeardButtonCaption = this.StringSvcMgr.GetString(LocalStrings.HeardWithShortCut);
                    this.MissedButtonCaption = this.StringSvcMgr.GetString(LocalStrings.MissedWithShortCut);
                }
                else
                {
                    this.SkipButtonCaption = this.StringSvcMgr.GetString(LocalStrings.Skip);
                    this.HeardButtonCaption = this.StringSvcMgr.GetString(LocalStrings.Heard);
                    this.MissedButtonCaption = this.StringSvcMgr.GetString(LocalStrings.Missed);
                }
            }            
        }

        // Starts the timer with a random number of seconds between 1 - 3 secs until the tone will pe played
        private void StartToneTimer()
        {
            // Guards against a second Play while waiting: the running delay is kept and is not
            // restarted with a new random value.
            if (this._Timer.IsEnabled)
            {
                return;
            }

            // Wait some time between 1-3 secs
            this._Delaying = true;
            // NextDouble returns a value in [0, 1), so the delay lies in [1, 3) seconds; for
            // example 0.25 gives 1.0 + 0.5 = 1.5 seconds.
            double value = 1.0 + (this._Random.NextDouble() * 2.0);
            this._Timer.Interval = TimeSpan.FromSeconds(value);
            this._Timer.Start();
        }

        // Raises a user response event
        protected virtual void OnUserResponse(bool skipped, bool heard, bool missed)
        {
            // Nothing is raised when there are no subscribers or no controller.
            if (this.UserResponse != null && base.Controller != null)
            {
                var selectedFrequency = base.Controller.SelectedFrequency;
                var selectedIntensity = base.Controller.SelectedIntensity;

                // Both selected values are nullable; if either is missing the response is dropped
                // silently, so a button press may produce no event.
                if (selectedFrequency == null || selectedIntensity == null)
                {
                    return;
                }

                // Create the data and send the response
                var args = new GuidedModeResponseEventArgs(selectedFrequency.Value, selectedIntensity.Value, skipped, heard, missed);
                // Handlers run synchronously on the thread that executed the command.
                this.UserResponse(this, args);
            }
        }

        #endregion

        #region Events

        private void TimerTick(object sender, EventArgs e)
        {
            // Stopping first makes the timer one-shot; clearing _Delaying re-enables Heard and
            // Missed whether or not a tone is then played.
            this._Timer.Stop();
            this._Delaying = false;

            // The tone plays only if the panel is still active and a controller exists; otherwise
            // the tick just ends the delay.
            if (this.IsActive && base.Controller != null)
            {
                double duration = LocalConstants.ToneDuration;
                base.Controller.PlayTone(duration);
            }
        }

        #endregion
    }
}
