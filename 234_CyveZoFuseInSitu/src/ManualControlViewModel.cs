/*
 * Backs a manual tone control panel. It builds a list of tone durations, picks a default from
 * session preferences, and exposes frequency, intensity, play, stop and response-marking commands
 * that pass through to the Controller from the base class. Construction runs Load, which fills and
 * selects the durations, and then CreateCommands, so the command properties are null until the
 * constructor finishes. Every can-execute check returns false while Controller is null. Marking a
 * response raises PatientResponse with the controller's current frequency and intensity values.
 * Tone start and stop notifications from the base switch IsActive on and off.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text;
using System.Windows.Controls;
using System.Windows;
using System.ComponentModel;

using CyveZo.Fuse.Common;
using CyveZo.Fuse.Domain;
using CyveZo.Fuse.DomainSupport;
using CyveZo.Fuse.Library.StringService;

using CyveZo.Fuse.Charting;

using Preference = CyveZo.Fuse.DomainSupport.Preference;
using CyveZo.Fuse.UI.Support;

namespace CyveZo.Fuse.InSitu
{
    public class ManualControlViewModel : ControlPanelViewModelBase
    {
        // fields
        static readonly PropertyChangedEventArgs _ToneDurationsEventArgs = new PropertyChangedEventArgs("ToneDurations");
        /// <summary>
        /// Each cached argument object, including the one above, is reused on every notification;
        /// its string must match the property name exactly or bound views will not refresh.
        /// </summary>
        static readonly PropertyChangedEventArgs _SelectedToneDurationEventArgs = new PropertyChangedEventArgs("SelectedToneDuration");

        static readonly PropertyChangedEventArgs _UpButtonStyleEventArgs = new PropertyChangedEventArgs("UpButtonStyle");
        static readonly PropertyChangedEventArgs _DownButtonStyleEventArgs = new PropertyChangedEventArgs("DownButtonStyle");
        static readonly PropertyChangedEventArgs _LeftButtonStyleEventArgs = new PropertyChangedEventArgs("LeftButtonStyle");
        static readonly PropertyChangedEventArgs _RightButtonStyleEventArgs = new PropertyChangedEventArgs("RightButtonStyle");
        static readonly PropertyChangedEventArgs _MarkButtonStyleEventArgs = new PropertyChangedEventArgs("MarkButtonStyle");

        static readonly PropertyChangedEventArgs _UpButtonCaptionEventArgs = new PropertyChangedEventArgs("UpButtonCaption");
        static readonly PropertyChangedEventArgs _LeftButtonCaptionEventArgs = new PropertyChangedEventArgs("LeftButtonCaption");
        static readonly PropertyChangedEventArgs _MarkButtonCaptionEventArgs = new PropertyChangedEventArgs("MarkButtonCaption");
        static readonly PropertyChangedEventArgs _RightButtonCaptionEventArgs = new PropertyChangedEventArgs("RightButtonCaption");
        static readonly PropertyChangedEventArgs _DownButtonCaptionEventArgs = new PropertyChangedEventArgs("DownButtonCaption");

        /// <summary>
        /// Keys passed to the string service to look up localized captions; the values are lookup
        /// keys, not display text.
        /// </summary>
        private class LocalStrings
        {
            public const string ManualToneLength = "5756";
            public const string Mark = "5758";
            public const string MarkWithShortCut = "5883";

            public const string Left = "5760";

            public const string Right = "5760";

            public const string Seconds = "5762";

            public const string Up = "5880";
            public const string Down = "5880";
        }

        #region Private Members

        /// <summary>
        /// Set once in the constructor after the null check; GetToneDurations and GetCaptions read
        /// it.
        /// </summary>
        private IStringServiceManager _StrSvcManager;
        private ToneDuration _SelectedToneDuration;
        private Style _UpButtonStyle;
        private Style _DownButtonStyle;
        private Style _LeftButtonStyle;
        private Style _RightButtonStyle;
        private Style _MarkButtonStyle;

        private ObjectName _UpButtonCaption;
        private ObjectName _LeftButtonCaption;
        private Object _MarkButtonCaption;
        private ObjectName _RightButtonCaption;
        private ObjectName _DownButtonCaption;

        /// <summary>
        /// Fixed tone lengths in seconds. GetToneDurations lists them in this order after the
        /// manual entry, and GetDefaultToneDuration maps preference IDs to them by index, so index
        /// 0 must stay 1 second, index 1 1.5 seconds and so on for those IDs to select the matching
        /// entry.
        /// </summary>
        double[] _FixedDurations = { 1, 1.5, 2, 3 };
        #endregion
        #region Constructors

        public ManualControlViewModel(Session session, IStringServiceManager strSvcMgr)
            : base(session, strSvcMgr)
        {
            // The base constructor has already run with strSvcMgr by the time this check throws,
            // so the check guards only this class's own use of the field.
            if (strSvcMgr == null)
                throw new ArgumentNullException("You must provide a ConfigMan instance to use this class.");
            _StrSvcManager = strSvcMgr;

            // Load fills and selects the tone durations before any command exists, so Play can
            // never run against an unfilled list; the command properties stay null until
            // CreateCommands returns.
            this.Load();
            this.CreateCommands();
        }

        #endregion

        #region Public Members

        #region Events

        /// <summary>
        /// Raised by OnPatientResponse with the selected frequency and intensity values; the flag
        /// in the arguments is true for a no-response mark.
        /// </summary>
        public event EventHandler<ToneResponseEventArgs> PatientResponse;

        #endregion

        #region DataBinding
        private ObservableCollection<ToneDuration> _ToneDurations = new ObservableCollection<ToneDuration>();
        /// <summary>
        /// GetToneDurations clears and refills this collection in place, so bindings see
        /// collection-change notifications rather than a property change.
        /// </summary>
        public ObservableCollection<ToneDuration> ToneDurations
        {
            get
            {
                return _ToneDurations;
            }
            private set
            {
                _ToneDurations = value;
                OnPropertyChanged(ManualControlViewModel._ToneDurationsEventArgs);
            }
        }

        /// <summary>
        /// Play reads Value from this selection; a Value of -1 marks the manual entry.
        /// </summary>
        public ToneDuration SelectedToneDuration
        {
            get
            {
                return _SelectedToneDuration;
            }
            set
            {
                _SelectedToneDuration = value;
                OnPropertyChanged(ManualControlViewModel._SelectedToneDurationEventArgs);
            }
        }

        public Style UpButtonStyle
        {
            get
            {
                return _UpButtonStyle;
            }
            set
            {
                _UpButtonStyle = value;
                OnPropertyChanged(ManualControlViewModel._UpButtonStyleEventArgs);
            }
        }

        public Style DownButtonStyle
        {
            get
            {
                return _DownButtonStyle;
            }
            set
            {
                _DownButtonStyle = value;
                OnPropertyChanged(ManualControlViewModel._DownButtonStyleEventArgs);
            }
        }

        public Style LeftButtonStyle
        {
            get
            {
                return _LeftButtonStyle;
            }
            set
            {
                _LeftButtonStyle = value;
                OnPropertyChanged(ManualControlViewModel._LeftButtonStyleEventArgs);
            }
        }

        public Style RightButtonStyle
        {
            get
            {
                return _RightButtonStyle;
            }
            set
            {
                _RightButtonStyle = value;
                OnPropertyChanged(ManualControlViewModel._RightButtonStyleEventArgs);
            }
        }

        public Style MarkButtonStyle
        {
            get
            {
                return _MarkButtonStyle;
            }
            set
            {
                _MarkButtonStyle = value;
                OnPropertyChanged(ManualControlViewModel._MarkButtonStyleEventArgs);
            }
        }

        /// <summary>
        /// Caption setters are private; GetCaptions fills them from the string service.
        /// </summary>
        public ObjectName UpButtonCaption
        {
            get
            {
                return _UpButtonCaption;
            }
            private set
            {
                _UpButtonCaption = value;
                OnPropertyChanged(ManualControlViewModel._UpButtonCaptionEventArgs); 
            }
        }

        public ObjectName LeftButtonCaption
        {
            get
            {
                return _LeftButtonCaption;
            }
            private set
            {
                _LeftButtonCaption = value;
                OnPropertyChanged(ManualControlViewModel._LeftButtonCaptionEventArgs); 
            }
        }

        public Object MarkButtonCaption
        {
            get
            {
                return _MarkButtonCaption;
            }
            private set
            {
                _MarkButtonCaption = value;
                OnPropertyChanged(ManualControlViewModel._MarkButtonCaptionEventArgs); 
            }
        }

        public ObjectName RightButtonCaption
        {
            get
            {
                return _RightButtonCaption;
            }
            private set
            {
                _RightButtonCaption = value;
                OnPropertyChanged(ManualControlViewModel._RightButtonCaptionEventArgs); 
            }
        }

        public ObjectName DownButtonCaption
        {
            get
            {
                return _DownButtonCaption;
            }
            private set
            {
                _DownButtonCaption = value;
                OnPropertyChanged(ManualControlViewModel._DownButtonCaptionEventArgs);
            }
        }

        #endregion

        #region Commands

        /// <summary>
        /// Each command below pairs an execute method that calls Controller with a can-execute
        /// method that returns false while Controller is null, so the execute methods expect a
        /// non-null Controller.
        /// </summary>
        public DelegateCommand IncrementFrequency { get; private set; }

        private void ExecuteIncrementFrequency()
        {
            this.Controller.IncrementFrequency();
        }
        private bool CanExecuteIncrementFrequency()
        {
            if (this.Controller == null)
                return false;
            return this.Controller.CanIncrementFrequency();
        }

        public DelegateCommand DecrementFrequency { get; private set; }

        private void ExecuteDecrementFrequency()
        {
            this.Controller.DecrementFrequency();
        }
        private bool CanExecuteDecrementFrequency()
        {
            if (this.Controller == null)
                return false;
            return this.Controller.CanDecrementFrequency();
        }

        public DelegateCommand IncrementIntensity { get; private set; }

        private void ExecuteIncrementIntensity()
        {
            this.Controller.IncrementIntensity();
        }
        private bool CanExecuteIncrementIntensity()
        {
            if (this.Controller == null)
                return false;
            return this.Controller.CanIncrementIntensity();
        }

        public DelegateCommand DecrementIntensity { get; private set; }

        private void ExecuteDecrementIntensity()
        {
            this.Controller.DecrementIntensity();
        }
        private bool CanExecuteDecrementIntensity()
        {
            if (this.Controller == null)
                return false;
            return this.Controller.CanDecrementIntensity();
        }

        public DelegateCommand Play { get; private set; }

        private void ExecutePlay()
        {
            // Turns the selection into seconds for PlayTone: a fixed entry passes its value, for
            // example 1.5, while the manual entry's -1 becomes 6. The can-execute check does not
            // look at SelectedToneDuration, so a selection is expected to exist, which Load
            // provides.
            double duration = SelectedToneDuration.Value;
            if (duration == -1)
                duration = 6;
            this.Controller.PlayTone(duration);
        }
        private bool CanExecutePlay()
        {
            return this.Controller != null && this.Controller.CanPlayTone();
        }

        public DelegateCommand Stop { get; private set; }

        private void ExecuteStop()
        {
            this.Controller.StopTone();
        }
        private bool CanExecuteStop()
        {
            return this.Controller != null && this.Controller.CanStopTone();
        }

        public DelegateCommand MarkResponse { get; private set; }

        private void ExecuteMarkResponse()
        {
            // Marking a response sends noResponse as false; MarkNoResponse below sends true.
            this.OnPatientResponse(false);
        }
        private bool CanMarkResponse()
        {
            // Both marking commands are enabled only when the controller has a frequency and an
            // intensity selected, the same conditions OnPatientResponse checks again before
            // raising the event.
            return this.Controller != null && this.Controller.SelectedFrequency != null && this.Controller.SelectedIntensity != null;
        }

        public DelegateCommand MarkNoResponse { get; private set; }

        private void ExecuteMarkNoResponse()
        {
            this.OnPatientResponse(true);
        }
        private bool CanMarkNoResponse()
        {
            return this.Controller != null && this.Controller.SelectedFrequency != null && this.Controller.SelectedIntensity != null;
        }
        #endregion

        /// <summary>
        /// base.Load runs first, then the duration list is rebuilt and a default chosen.
        /// GetToneDurations always adds the manual entry, so the count check passes after it; for
        /// an empty list the selection would be left unchanged.
        /// </summary>
        protected override void Load()
        {
            base.Load();
            this.GetToneDurations();
            if (ToneDurations.Count > 0)
                SelectedToneDuration = GetDefaultToneDuration();
        }
        #endregion

        #region Private members

        /// <summary>
        /// Each DelegateCommand takes an execute delegate and a can-execute delegate; both ignore
        /// the command parameter and forward to the matching private method.
        /// </summary>
        private void CreateCommands()
        {
            this.IncrementFrequency = new DelegateCommand(
                delegate(object p) { this.ExecuteIncrementFrequency(); },
                delegate(object p) { return this.CanExecuteIncrementFrequency(); }
            );

            this.DecrementFrequency = new DelegateCommand(
                delegate(object p) { this.ExecuteDecrementFrequency(); },
                delegate(object p) { return this.CanExecuteDecrementFrequency(); }
            );

            this.IncrementIntensity = new DelegateCommand(
                delegate(object p) { this.ExecuteIncrementIntensity(); },
                delegate(object p) { return this.CanExecuteIncrementIntensity(); }
            );

            this.DecrementIntensity = new DelegateCommand(
                delegate(object p) { this.ExecuteDecrementIntensity(); },
                delegate(object p) { return this.CanExecuteDecrementIntensity(); }
            );

            this.Play = new DelegateCommand(
                delegate(object p) { this.ExecutePlay(); },
                delegate(object p) { return this.CanExecutePlay(); }
            );

            this.Stop = new DelegateCommand(
                delegate(object p) { this.ExecuteStop(); },
                delegate(object p) { return this.CanExecuteStop(); }
            );

            this.MarkResponse = new DelegateCommand(
                delegate(object p) { this.ExecuteMarkResponse(); },
                delegate(object p) { return this.CanMarkResponse(); }
            );

            this.MarkNoResponse = new DelegateCommand(
                delegate(object p) { this.ExecuteMarkNoResponse(); },
                delegate(object p) { return this.CanMarkNoResponse(); }
            );

        }

        /// <summary>
        /// Rebuilds the list so that index 0 is the manual entry with Value -1, followed by one
        /// entry per fixed duration in array order.
        /// </summary>
        private void GetToneDurations()
        {
            ToneDuration toneDuration;

            this.ToneDurations.Clear();

            // add the manual tone duration
            toneDuration = new ToneDuration()
            {
                DisplayName = _StrSvcManager.GetString(LocalStrings.ManualToneLength),
                Value = -1
            };
            this.ToneDurations.Add(toneDuration);

            // add the fixed tone durations
            ObjectName seconds = _StrSvcManager.GetString(LocalStrings.Seconds);
            // Falls back to the text sec when the string service returns null for the seconds key.
            String measureString = seconds != null ? seconds.StringValue : "sec";
            for (int i = 0; i < this._FixedDurations.Length; i++)
            {
                double duration = _FixedDurations[i];
                toneDuration = new ToneDuration()
                {
                    DisplayName = new ObjectName(0, String.Format("{0:F1} " + measureString, duration)),
                    Value = duration
                };
                this.ToneDurations.Add(toneDuration);
            }
        }

        /// <summary>
        /// Chooses the entry named by the default value of the InSituToneLength enum preference:
        /// Manual selects the -1 entry, and 1sec, 1.5sec, 2sec and 3sec select _FixedDurations at
        /// index 0 to 3. A missing preference, a non-enum preference, an unrecognized ID or a
        /// too-short array all fall through to the first entry, which after GetToneDurations is the
        /// manual entry. It reads DefaultValue, not a user-chosen value.
        /// </summary>
        private ToneDuration GetDefaultToneDuration()
        {
            Preference pref = Session.Preferences.FirstOrDefault(p => p.ID == "InSituToneLength");
            if (pref != null)
            {
                PreferenceEnum enumPref = pref as PreferenceEnum;
                if (enumPref != null)
                {
                    PreferenceValue enumValue = enumPref.DefaultValue;
                    if (enumValue.ID == "Manual")
                    {
                        // Exact double comparison finds the entry because each Value came from the
                        // same source: the literal -1 here, or the same array element in the
                        // branches below.
                        return this.ToneDurations.FirstOrDefault(p => p.Value == -1);
                    }
                    else if (enumValue.ID == "1sec")
                    {
                        // The length guards let the array shrink without an index error; a missing
                        // slot falls through to the first entry.
                        if (_FixedDurations.Length >= 1)
                            return this.ToneDurations.FirstOrDefault(p => p.Value == _FixedDurations[0]);
                    }
                    else if (enumValue.ID == "1.5sec")
                    {
                        if (_FixedDurations.Length >= 2)
                            return this.ToneDurations.FirstOrDefault(p => p.Value == _FixedDurations[1]);
                    }
                    else if (enumValue.ID == "2sec")
                    {
                        if (_FixedDurations.Length >= 3)
                            return this.ToneDurations.FirstOrDefault(p => p.Value == _FixedDurations[2]);
                    }
                    else if (enumValue.ID == "3sec")
                    {
                        if (_FixedDurations.Length >= 4)
                            return this.ToneDurations.FirstOrDefault(p => p.Value == _FixedDurations[3]);
                    }
                }
            }

            // Returns null only for an empty list; otherwise the first entry.
            if (this.ToneDurations.Any() == false)
                return null;
            else
                return ToneDurations[0];
        }

        protected override void GetCaptions()
        {
            // The base captions are set first. The null check skips these captions if this runs
            // before the constructor body has assigned _StrSvcManager. The mark caption uses the
            // shortcut variant when the base's ShowKeyShortCut is true.
            base.GetCaptions();

            if (_StrSvcManager != null)
            {
                UpButtonCaption = _StrSvcManager.GetString(LocalStrings.Up);
                LeftButtonCaption = _StrSvcManager.GetString(LocalStrings.Left);
                RightButtonCaption = _StrSvcManager.GetString(LocalStrings.Right);
                DownButtonCaption = _StrSvcManager.GetString(LocalStrings.Down);

                if (ShowKeyShortCut)
                    MarkButtonCaption = _StrSvcManager.GetString(LocalStrings.MarkWithShortCut);
                else
                    MarkButtonCaption = _StrSvcManager.GetString(LocalStrings.Mark);

            }
        }

        /// <summary>
        /// Repeats the can-execute conditions so that a call without a controller or without both
        /// selections raises nothing instead of failing; the event carries the selections' Value
        /// properties, not the selection objects.
        /// </summary>
        private void OnPatientResponse(bool noResponse)
        {
            if (this.Controller == null)
                return;

            var frequency = this.Controller.SelectedFrequency;
            var intensity = this.Controller.SelectedIntensity;

            if (frequency == null || intensity == null)
                return;

            if (PatientResponse != null)
                PatientResponse(this, new ToneResponseEventArgs(frequency.Value, intensity.Value, noResponse));
        }

        protected override void OnToneStarted(ToneEventArgs e)
        {
            base.OnToneStarted(e);
            // IsActive follows the tone: it is set true after the base handles the start, and
            // false after the base handles the stop below.
            this.IsActive = true;
        }

        protected override void OnToneStopped(ToneEventArgs e)
        {
            base.OnToneStopped(e);
            this.IsActive = false;
        }
        #endregion
    }
}
