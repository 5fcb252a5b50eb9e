/*
 * Holds the tone-test state for one ear: the frequencies that can be tested, the intensity steps
 * allowed at the selected frequency, and the tone type, and drives an IInSituCommunication program
 * to start and stop tones. The constructor fills every list and picks the starting selections.
 * Choosing a frequency rebuilds the intensity list for that frequency, so the intensity choice
 * always depends on the frequency choice. Selections change through the property setters,
 * SetPoint, or the increment and decrement commands, and each change raises PropertyChanged plus
 * FrequencyChanged or IntensityChanged. PlayTone and StopTone toggle ToneIsPlaying, which blocks
 * the stepping commands while a tone is playing.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows.Input;
using CyveZo.Fuse.Common;
using CyveZo.Fuse.Domain;
using CyveZo.Fuse.Domain.Interfaces;
using CyveZo.Fuse.DomainSupport;
using CyveZo.Fuse.Library.StringService;
using CyveZo.Fuse.Support;

namespace CyveZo.Fuse.InSitu
{
    /// <summary>
    /// Exposes selectable lists for binding through INotifyPropertyChanged, plus CanX/X method
    /// pairs that suit WPF command wiring.
    /// </summary>
    public class InSituController : IInSituController, INotifyPropertyChanged
    {
        #region Constructor

        /// <summary>
        /// Rejects null dependencies and any side other than a single ear, because tone data is
        /// read per ear from the session's active product.
        /// </summary>
        public InSituController(IInSituCommunication program, ISession session, EarSide side, IStringServiceManager strSvcMgr)
        {
            if (null == program)            { throw new ArgumentNullException("program"); }
            if (null == session)            { throw new ArgumentNullException("session"); }
            if (null == strSvcMgr)          { throw new ArgumentNullException("IStringServiceManager"); }
            if ((EarSide.BOTH_EARS == side) || (EarSide.NO_EARS == side)) { throw new ArgumentException(string.Format("{0} is not a valid value for the 'side' parameter.", side)); }

            _Program   = program;
            _Session   = session;
            _Side      = side;
            _StrSvcManager = strSvcMgr;

            // Initialize reads _Program, _Session, _Side and _StrSvcManager, so it must run after
            // all four fields are assigned.
            Initialize();
        }

        #endregion

        #region Members

        /// <summary>
        /// Cached event args, one per bindable property, so each notification reuses an instance
        /// instead of allocating a new one.
        /// </summary>
        private static readonly PropertyChangedEventArgs _FrequenciesEventArgs = new PropertyChangedEventArgs("Frequencies");
        private static readonly PropertyChangedEventArgs _SelectedFrequencyEventArgs = new PropertyChangedEventArgs("SelectedFrequency");
        private static readonly PropertyChangedEventArgs _IntensitiesEventArgs = new PropertyChangedEventArgs("Intensities");
        private static readonly PropertyChangedEventArgs _SelectedIntensityEventArgs = new PropertyChangedEventArgs("SelectedIntensity");
        private static readonly PropertyChangedEventArgs _ToneTypesEventArgs = new PropertyChangedEventArgs("ToneTypes");
        private static readonly PropertyChangedEventArgs _SelectedToneTypeEventArgs = new PropertyChangedEventArgs("SelectedToneType");
        private static readonly PropertyChangedEventArgs _ToneIsPlayingEventArgs = new PropertyChangedEventArgs("ToneIsPlaying");
        private readonly IInSituCommunication _Program;
        private readonly ISession _Session;
        private readonly EarSide _Side;
        private readonly IStringServiceManager _StrSvcManager;
        /// <summary>
        /// The helpers clear and refill these collection instances in place, so a bound view keeps
        /// the same object and picks up the changes through ObservableCollection's own item
        /// notifications.
        /// </summary>
        private ObservableCollection<ToneFrequency> _Frequencies = new ObservableCollection<ToneFrequency>();
        private ToneFrequency _SelectedFrequency;
        private ObservableCollection<ToneIntensity> _Intensities = new ObservableCollection<ToneIntensity>();
        private ToneIntensity _SelectedIntensity;
        private ObservableCollection<ToneType> _ToneTypes = new ObservableCollection<ToneType>();
        private ToneType _SelectedToneType;
        private bool _ToneIsPlaying;

        /// <summary>
        /// Intensity limits in the program's dB units; the defaults apply only when the program
        /// supplies no amplitude curve.
        /// </summary>
        private class LocalConstants
        {
            public const int DefaultMaxIntensity = 130;
            public const int DefaultMinIntensity = 0;
            public const int IntensityStepSize = 5;
            /// <summary>
            /// Steps above this value are undone by IncrementIntensity unless InSituManager reports
            /// the extended-range warning as acknowledged.
            /// </summary>
            public const int MaximunHarmlessIntensity = 95;
        }

        /// <summary>
        /// Keys handed to the string service manager to get the localized display names of the two
        /// tone types.
        /// </summary>
        private class LocalStrings
        {
            public const string PureTone = "5754";
            public const string WarbleTone = "5755";
        }

        #endregion

        #region Events

        public event EventHandler<ToneEventArgs> ToneStarted;
        public event EventHandler<ToneEventArgs> ToneStopped;
        public event EventHandler<ChangeEventArgs<double>> FrequencyChanged;
        public event EventHandler<ChangeEventArgs<double>> IntensityChanged;

        #endregion

        #region Properties

        /// <summary>
        /// Frequencies the program can produce for this ear, possibly narrowed to those the active
        /// product lists; set once during initialization.
        /// </summary>
        public double[] TestableFrequencies { get; private set; }

        public ObservableCollection<ToneFrequency> Frequencies
        {
            get { return _Frequencies; }
            private set
            {
                _Frequencies = value;
                OnPropertyChanged(_FrequenciesEventArgs);
            }
        }

        public ToneFrequency SelectedFrequency
        {
            get { return _SelectedFrequency; }
            // The reference check skips reselecting the same item; SetFrequency then also skips
            // any value equal to the current one.
            set
            {
                if (false == ReferenceEquals(value, _SelectedFrequency))
                {
                    SetFrequency(value);
                }
            }
        }

        public ObservableCollection<ToneIntensity> Intensities
        {
            get { return _Intensities; }
            private set
            {
                _Intensities = value;
                OnPropertyChanged(_IntensitiesEventArgs);
            }
        }

        public ToneIntensity SelectedIntensity
        {
            get { return _SelectedIntensity; }
            // Only a different instance reaches SetIntensity, which swaps the selection and raises
            // events even when the numeric value is unchanged.
            set
            {
                if (false == ReferenceEquals(value, _SelectedIntensity))
                {
                    SetIntensity(value);
                }
            }
        }

        public ObservableCollection<ToneType> ToneTypes
        {
            get { return _ToneTypes; }
            private set
            {
                _ToneTypes = value;
                OnPropertyChanged(_ToneTypesEventArgs);
            }
        }

        public ToneType SelectedToneType
        {
            get { return _SelectedToneType; }
            // Unlike the frequency and intensity setters, this setter has no equality check, so
            // every assignment raises PropertyChanged.
            set
            {
                _SelectedToneType = value;
                OnPropertyChanged(_SelectedToneTypeEventArgs);
            }
        }

        public bool ToneIsPlaying
        {
            get { return _ToneIsPlaying; }
            private set
            {
                _ToneIsPlaying = value;
                OnPropertyChanged(_ToneIsPlayingEventArgs);
            }
        }

        #endregion

        #region Initialization

        /// <summary>
        /// The order matters: display frequencies are built from TestableFrequencies, and
        /// intensities depend on the selected frequency.
        /// </summary>
        private void Initialize()
        {
            GetToneTypes();

            GetTestableFrequencies();

            GetDisplayFrequencies();

            // SelectedFrequency is still null at this point, so this call returns at once; the
            // intensity list is filled when the first frequency is selected below.
            GetIntensities();

            if (ToneTypes.Any())
            {
                SelectedToneType = GetDefaultToneType();
            }

            if (Frequencies.Any())
            {
                // Selecting the lowest frequency goes through SetFrequency, which rebuilds
                // Intensities for it, so the check right below sees the filled list.
                SelectedFrequency = Frequencies[0];
            }

            if (Intensities.Any())
            {
                SelectedIntensity = Intensities[0];
            }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Clamps a requested point into range, then selects it; a value takes effect only if it
        /// exactly matches a listed item, as SetFrequency and SetIntensity look for equality.
        /// </summary>
        public void SetPoint(double frequency, double intensity, bool raiseEvent = true)
        {
            var minFrequency = TestableFrequencies.Min();
            var maxFrequency = TestableFrequencies.Max();
            // Constrain the max and min for frequency
            var tmpFrequency = Math.Min(maxFrequency, Math.Max(frequency, minFrequency));
            SetFrequency(tmpFrequency, raiseEvent);

            // The intensity bounds come from the clamped frequency's curve, but SetIntensity
            // matches against whatever Intensities holds at that moment, and that list is rebuilt
            // only if the frequency selection actually changed.
            var minIntensity = GetMinIntensity(tmpFrequency);
            var maxIntensity = GetMaxIntensity(tmpFrequency);

            // Constrain the max and min for intensity
            var tmpIntensity = Math.Min(maxIntensity, Math.Max(intensity, minIntensity));
            SetIntensity(tmpIntensity, raiseEvent);
        }

        #endregion

        #region IInSituController Members

        #region Methods

        /// <summary>
        /// Does nothing unless CanPlayTone passes, which guarantees the three selections read below
        /// are not null.
        /// </summary>
        public void PlayTone(double duration)
        {
            if (false == CanPlayTone()) { return; }
            double frequency = SelectedFrequency.Value;
            double intensity = SelectedIntensity.Value;
            InSituToneMode toneType = SelectedToneType.Value;

            _Program.ToneMode = toneType;
            _Program.ToneFrequency = frequency;
            _Program.ToneAmplitude = intensity;
            // The duration left on the program when StartTone runs is duration * 1000 + 800; for a
            // duration of 2 that is 2800.
            _Program.ToneDuration = duration;
            _Program.ToneDuration = duration * 1000 + 800;
            _Program.StartTone();
            ToneIsPlaying = true;
            OnToneStarted();
            // Makes WPF requery CanExecute on commands, so the buttons bound to the play, stop and
            // stepping methods refresh now that ToneIsPlaying has changed.
            CommandManager.InvalidateRequerySuggested();
        }
        
        public bool CanPlayTone()
        {
            return (false == ToneIsPlaying) && (null != SelectedToneType) && (null != SelectedFrequency) && (null != SelectedIntensity);
        }

        public void StopTone()
        {
            if (false == CanStopTone()) { return; }
            _Program.StopTone();
            ToneIsPlaying = false;
            OnToneStopped();
            CommandManager.InvalidateRequerySuggested();
        }
        
        public bool CanStopTone()
        {
            // Stopping is refused when no tone is playing, or when InSituManager reports that the
            // main application has restarted.
            return (ToneIsPlaying) && (false == InSituManager.IsMainAppRestarted);
        }

        #endregion

        #endregion

        #region Helper Methods

        /// <summary>
        /// Adds PureTone first and WarbleTone second; GetDefaultToneType falls back to index 0, so
        /// this order decides the default.
        /// </summary>
        private void GetToneTypes()
        {
            ToneTypes.Clear();
            ToneType tt = new ToneType() { DisplayName = _StrSvcManager.GetString(LocalStrings.PureTone), Value = InSituToneMode.PureTone };
            ToneTypes.Add(tt);
            tt = new ToneType() { DisplayName = _StrSvcManager.GetString(LocalStrings.WarbleTone), Value = InSituToneMode.WarbleTone };
            ToneTypes.Add(tt);
        }

        /// <summary>
        /// Uses the session preference "InSituToneType" when it is a PreferenceEnum whose default
        /// value ID is "PureTone" or "WarbleTone"; in every other case the first tone type is
        /// returned.
        /// </summary>
        private ToneType GetDefaultToneType()
        {
            var prefToneType = _Session.Preferences.FirstOrDefault(p => p.ID == "InSituToneType");
            if (prefToneType != null)
            {
                var prefEnum = prefToneType as CyveZo.Fuse.DomainSupport.PreferenceEnum;
                if (prefEnum != null)
                {
                    var enumValue = prefEnum.DefaultValue;
                    if (enumValue.ID == "PureTone")
                    {
                        return ToneTypes.FirstOrDefault(p => p.Value == InSituToneMode.PureTone);
                    }
                    else if (enumValue.ID == "WarbleTone")
                    {
                        return ToneTypes.FirstOrDefault(p => p.Value == InSituToneMode.WarbleTone);
                    }
                }
            }
            if (false == ToneTypes.Any()) { return null; }
            return ToneTypes[0];
        }

        private void GetTestableFrequencies()
        {
            double[] programFrequencies = null;
            // The program's list drops 125 and 8000 before any intersection with the product's
            // frequencies.
            if (_Program != null)
                programFrequencies = _Program.AvailableFrequencies
                    .Where(f => f != 125)
                    .Where(f => f != 8000)
                    .ToArray();

            var ap = _Session.GetActiveProduct(_Side);
            var freqs = GetTestableFrequencies(ap);
            // When both lists exist, only program frequencies the product also lists are kept, in
            // the program's order; for example, program {250, 500, 1000} and product {500, 1000,
            // 2000} give {500, 1000}.
            if (freqs != null && programFrequencies != null)
            {
                var opFreqs = new List<double>();
                foreach (double f in programFrequencies.Where(p => freqs.Contains(p)))
                {
                    opFreqs.Add(f);
                }
                programFrequencies = opFreqs.ToArray();
            }
            else if (freqs != null)
            {
                programFrequencies = freqs.ToArray();
            }
            TestableFrequencies = programFrequencies;
        }

        /// <summary>
        /// Returns null for any missing link in the active-product chain and for an empty frequency
        /// list, so the caller treats "empty" the same as "absent".
        /// </summary>
        private IEnumerable<double> GetTestableFrequencies(ActiveProduct ap)
        {
            if (null == ap || null == ap.InSituDomeTypes || null == ap.InSituDomeTypes.Value || null == ap.InSituDomeTypes.Value.Frequencies || ap.InSituDomeTypes.Value.Frequencies.Count() < 1)
            {
                return null;
            }

            return ap.InSituDomeTypes.Value.Frequencies;
        }

        /// <summary>
        /// Rebuilds the display list in ascending order, labelled like "1000 Hz", and tries to keep
        /// the previous selection.
        /// </summary>
        private void GetDisplayFrequencies()
        {
            // -500 is a sentinel no real frequency equals, so with no prior selection nothing is
            // reselected here.
            double oldFrequency = (null != SelectedFrequency) ? SelectedFrequency.Value : -500;
            var frequencies = from f in TestableFrequencies.OrderBy(f => f)
                              select new ToneFrequency() { DisplayName = string.Format("{0} Hz", f), Value = f };

            Frequencies.Clear();
            foreach (ToneFrequency tf in frequencies)
            {
                Frequencies.Add(tf);
            }
            
            // The old selection is matched by value because the ToneFrequency objects are newly
            // created, so the old reference would no longer be in the list.
            var newFreq = Frequencies.FirstOrDefault(p => p.Value == oldFrequency);
            if (newFreq != null)
            {
                SelectedFrequency = newFreq;
            }
        }

        /// <summary>
        /// Refills Intensities for the selected frequency and keeps the chosen intensity when it
        /// still exists.
        /// </summary>
        private void GetIntensities()
        {
            if (null == SelectedFrequency) { return; }

            double oldIntensity = (null != SelectedIntensity) ? SelectedIntensity.Value : -500;
            double frequency = SelectedFrequency.Value;
            Intensities.Clear();
            IEnumerable<ToneIntensity> intensities = GetIntensities(frequency);

            foreach (ToneIntensity ti in intensities)
            {
                Intensities.Add(ti);
            }

            if(Intensities.Count > 0)
            {
                double maxVal = Intensities.Max(p => p.Value);
                var newIntensity = Intensities.FirstOrDefault(p => p.Value == oldIntensity);
                if (newIntensity != null)
                {
                    SelectedIntensity = newIntensity;
                }
                else
                {
                    // If the old level is above the new maximum, the highest remaining level is
                    // selected; for example, an old 110 with a new maximum of 95 selects 95. If
                    // the old level is below the new range, the selection is left as it was.
                    if(oldIntensity > maxVal)
                    {
                        SelectedIntensity = Intensities.Last();
                    }
                }
            }
        }

        /// <summary>
        /// Builds the levels from min to max in 5 dB steps. Example: curve values of 97.3 max and
        /// 12 min become 95 (floor of 19.46, times 5) and 15 (ceiling of 2.4, times 5), giving 15,
        /// 20, ..., 95, which is 17 items. The result is empty when the rounded max falls below the
        /// rounded min.
        /// </summary>
        private IEnumerable<ToneIntensity> GetIntensities(double frequency)
        {
            List<ToneIntensity> intensities = new List<ToneIntensity>();
            var maxIntensityCurve = _Program?.MaxToneAmplitude;
            var minIntensityCurve = _Program?.MinToneAmplitude;
            // Without an amplitude curve from the program, the range falls back to 0 to 130.
            double maxIntensity = maxIntensityCurve != null ? maxIntensityCurve[frequency] : LocalConstants.DefaultMaxIntensity;
            double minIntensity = minIntensityCurve != null ? minIntensityCurve[frequency] : LocalConstants.DefaultMinIntensity;
            maxIntensity = (int)(Math.Floor(maxIntensity / LocalConstants.IntensityStepSize)) * LocalConstants.IntensityStepSize;
            minIntensity = (int)(Math.Ceiling(minIntensity / LocalConstants.IntensityStepSize)) * LocalConstants.IntensityStepSize;

            for (int i = (int)minIntensity; i <= maxIntensity; i += LocalConstants.IntensityStepSize)
            {
                ToneIntensity iv = new ToneIntensity() { DisplayName = string.Format("{0} dB", i), Value = i };
                intensities.Add(iv);
            }
            return intensities;
        }

        private void SetFrequency(ToneFrequency frequency)
        {
            // A null item maps to 0, which only takes effect if a frequency of 0 is listed.
            double newValue = (null != frequency) ? frequency.Value : 0;
            SetFrequency(newValue);
        }

        /// <summary>
        /// Ignores values that are not in Frequencies or that equal the current value. Otherwise it
        /// swaps the selection, rebuilds the intensities, and then raises FrequencyChanged (if
        /// asked) and PropertyChanged.
        /// </summary>
        private void SetFrequency(double value, bool raiseEvent = true)
        {
            ToneFrequency item = Frequencies.FirstOrDefault(p => p.Value == value);
            if (item != null)
            {
                double newValue = value;
                double oldValue = (null != _SelectedFrequency) ? _SelectedFrequency.Value : 0;
                if (oldValue != newValue)
                {
                    _SelectedFrequency = item;
                    // Runs before the notifications, so listeners already see the intensity list
                    // for the new frequency.
                    GetIntensities();

                    if (raiseEvent)
                    {
                        OnFrequencyChanged(oldValue, newValue);
                    }
                    OnPropertyChanged(_SelectedFrequencyEventArgs);
                }
            }
        }

        private void SetIntensity(ToneIntensity intensity)
        {
            double newValue = (null != intensity) ? intensity.Value : 0;
            SetIntensity(newValue);
        }

        /// <summary>
        /// Values not in Intensities are ignored. There is no equal-value check, so SetPoint with
        /// the current intensity still raises IntensityChanged with equal old and new values.
        /// </summary>
        private void SetIntensity(double value, bool raiseEvent = true)
        {
            ToneIntensity item = Intensities.FirstOrDefault(p => p.Value == value);
            if (item != null)
            {
                double newValue = value;
                double oldValue = (null != _SelectedIntensity) ? _SelectedIntensity.Value : 0;
                _SelectedIntensity = item;

                if (raiseEvent)
                {
                    OnIntensityChanged(oldValue, newValue);
                }
                OnPropertyChanged(_SelectedIntensityEventArgs);
            }
        }

        /// <summary>
        /// Returns the lowest step of the frequency's intensity list, or 0.0 when that list is
        /// empty.
        /// </summary>
        public double GetMinIntensity(double frequency)
        {
            double rValue = 0.0;
            var intensities = GetIntensities(frequency);
            if (intensities.Count() > 0)
            {
                rValue = intensities.Min(p => p.Value);
            }
            return rValue;
        }

        /// <summary>
        /// Returns the highest step of the frequency's intensity list, or 130.0 when that list is
        /// empty.
        /// </summary>
        public double GetMaxIntensity(double frequency)
        {
            double rValue = 130.0;
            var intensities = GetIntensities(frequency);
            if (intensities.Count() > 0)
            {
                rValue = intensities.Max(p => p.Value);
            }
            return rValue;
        }

        /// <summary>
        /// Moves to the next higher frequency, since the list is sorted ascending; going through
        /// the setter rebuilds the intensity list.
        /// </summary>
        public void IncrementFrequency()
        {
            if (false == CanIncrementFrequency()) { return; }
            int i = Frequencies.IndexOf(SelectedFrequency);
            SelectedFrequency = Frequencies[++i];
        }

        /// <summary>
        /// Needs a selection found in a list of at least two items, no tone playing, and a
        /// selection that is not already the last item.
        /// </summary>
        public bool CanIncrementFrequency()
        {
            if (null == SelectedFrequency) { return false; }
            if (ToneIsPlaying) { return false; }

            int i = Frequencies.Count();
            if (i < 2) { return false; }

            int j = Frequencies.IndexOf(SelectedFrequency);
            if (-1 == j) { return false; }

            i -= 1;
            if (i == j) { return false; }

            return true;
        }
        
        public void DecrementFrequency()
        {
            if (false == CanDecrementFrequency()) { return; }
            int i = Frequencies.IndexOf(SelectedFrequency);
            SelectedFrequency = Frequencies[--i];
        }

        /// <summary>
        /// Mirrors CanIncrementFrequency, refusing at index 0 instead of the last index.
        /// </summary>
        public bool CanDecrementFrequency()
        {
            if (null == SelectedFrequency) { return false; }
            if (ToneIsPlaying) { return false; }

            int i = Frequencies.IndexOf(SelectedFrequency);
            if (0 == i) { return false; }
            if (-1 == i) { return false; }

            if (Frequencies.Count() < 2) { return false; }

            return true;
        }

        /// <summary>
        /// Moves up one 5 dB step. If the warning has not been acknowledged and the new level
        /// exceeds 95, it steps back down, so 95 to 100 ends at 95 again, but both moves still
        /// raise their change events.
        /// </summary>
        public void IncrementIntensity()
        {
            if (false == CanIncrementIntensity()) { return; }
            int i = Intensities.IndexOf(SelectedIntensity);
            SelectedIntensity = Intensities[++i];

            if(false == InSituManager.HasAcknowledgedExtRangeWarning && SelectedIntensity.Value > LocalConstants.MaximunHarmlessIntensity)
            {
                i = Intensities.IndexOf(SelectedIntensity);
                SelectedIntensity = Intensities[--i];
            }
        }

        /// <summary>
        /// Same rule as CanIncrementFrequency, applied to the intensity list.
        /// </summary>
        public bool CanIncrementIntensity()
        {
            if (null == SelectedIntensity) { return false; }
            if (ToneIsPlaying) { return false; }

            int i = Intensities.Count();
            if (i < 2) { return false; }

            int j = Intensities.IndexOf(SelectedIntensity);
            if (-1 == j) { return false; }

            i -= 1;
            if (i == j) { return false; }

            return true;
        }

        public void DecrementIntensity()
        {
            if (false == CanDecrementIntensity()) { return; }
            int i = Intensities.IndexOf(SelectedIntensity);
            SelectedIntensity = Intensities[--i];
        }

        /// <summary>
        /// Same rule as CanDecrementFrequency, applied to the intensity list.
        /// </summary>
        public bool CanDecrementIntensity()
        {
            if (null == SelectedIntensity) { return false; }
            if (ToneIsPlaying) { return false; }

            int i = Intensities.IndexOf(SelectedIntensity);
            if (0 == i) { return false; }
            if (-1 == i) { return false; }

            if (Intensities.Count() < 2) { return false; }

            return true;
        }

        /// <summary>
        /// Reads both selections without null checks; PlayTone only calls this after CanPlayTone
        /// has confirmed they are set.
        /// </summary>
        protected virtual void OnToneStarted()
        {
            if (ToneStarted != null)
            {
                ToneStarted(this, new ToneEventArgs(SelectedFrequency.Value, SelectedIntensity.Value));
            }
        }

        protected virtual void OnToneStopped()
        {
            if (ToneStopped != null)
            {
                ToneStopped(this, new ToneEventArgs(SelectedFrequency.Value, SelectedIntensity.Value));
            }
        }

        protected virtual void OnFrequencyChanged(double oldValue, double newValue)
        {
            if (FrequencyChanged != null)
            {
                FrequencyChanged(this, new ChangeEventArgs<double>(oldValue, newValue));
            }
        }

        protected virtual void OnIntensityChanged(double oldValue, double newValue)
        {
            if (IntensityChanged != null)
            {
                IntensityChanged(this, new ChangeEventArgs<double>(oldValue, newValue));
            }
        }

        #endregion

        #region INotifyPropertyChanged Members

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raises PropertyChanged with one of the cached argument instances declared above.
        /// </summary>
        protected void OnPropertyChanged(PropertyChangedEventArgs eventArgs)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, eventArgs);
            }
        }

        #endregion
    }
}
