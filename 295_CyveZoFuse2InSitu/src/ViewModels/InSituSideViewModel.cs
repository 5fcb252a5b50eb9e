/*
 * Drives one ear's side of an in-situ audiometry screen. It holds the crosshair frequency and
 * level at which a tone is presented, the chart curves for that side, and a per-frequency text
 * editor, and keeps all three in step. Curves are read from the session and in-situ program
 * handlers when the side's product is connected, and users edit the in-situ threshold and
 * discomfort curves by marking, importing or removing points, or by typing in the editor. Point
 * and collection events push curve changes into editor rows, and a 500 ms edit timer pushes typed
 * values back, with listeners detached during each write so the two directions do not feed each
 * other. Levels of 100 or more go through a debounced extended-range dialog whose answer is stored
 * on the parent, and the constructor's call order matters because later steps read lists, commands
 * and rows built by earlier ones.
 */
namespace CyveZo.Fuse2.InSitu.ViewModels
{
    using CyveZo.Fuse2.Controls.Chart.Support;
    using CyveZo.Fuse2.InSitu.Models;
    using CyveZo.Fuse2.UICommon;
    using CyveZo.Fuse2.FittingInfrastructure.Models;

    using DRANOZA.Fitting.Preferences;

    using Prism.Commands;
    using Prism.Events;
    using Prism.Regions;
    using Prism.Services.Dialogs;

    using CyveZo.Fuse2.Domain.Interfaces;
    using CyveZo.Fuse2.FittingFrameWorkAPI;
    using CyveZo.Fuse2.FittingFrameWorkAPI.Interfaces;
    using CyveZo.Fuse2.StringService.Interfaces;
    using CyveZo.Fuse3.Configuration.Interfaces;
    using CyveZo.Fuse3.Dialogs.Interfaces;
    using CyveZo.Fuse3.DomainSupport;
    using CyveZo.Fuse3.DomainSupport.Interfaces;
    using CyveZo.Fuse3.FittingFrameworkAPI.Interfaces;
    using CyveZo.Fuse3.Logging.Interfaces;
    using CyveZo.Fuse3.Shared.Common;
    using CyveZo.Fuse2.StringService;
    using CyveZo.XPlatform.BleIdentifier;
    using CyveZo.XPlatform.Common;
    using CyveZo.XPlatform.Curves;
    using CyveZo.XPlatform.HardwareExtensions;
    using CyveZo.XPlatform.Logging.Interfaces;

    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Collections.Specialized;
    using System.ComponentModel;
    using System.Globalization;
    using System.Linq;
    using System.Threading.Tasks;
    using System.Windows.Input;
    using System.Windows.Threading;

    public partial class InSituSideViewModel : BaseViewModel
    {
        /// <summary>
        /// Intensity at or above this value counts as extended range and goes through the
        /// extended-range dialog. ExtendedRangeTimer also uses this value as its interval, which
        /// makes that interval 100 ms.
        /// </summary>
        private const double EXTENDED_RANGE_THRESHOLD = 100;
        /// <summary>
        /// Level used when extended range is declined, both in GuardExtendedRange and in the reset
        /// that follows DisplayExtendedRangeDialog.
        /// </summary>
        private const Decibels SAFE_INTENSITY_LEVEL = Decibels.Db95;

        /// <summary>
        /// Gap in level that DevicesNeedCleaning treats as a change: a difference of 10 or more at
        /// a shared frequency counts, so 40 against 49 passes and 40 against 50 does not.
        /// </summary>
        private const double CURVE_TOLERANCE = 10;

        /// <summary>
        /// Copy of the constructor flag, assigned after SetExtendedBandwidthMode has already used
        /// the argument to adjust the frequency lists.
        /// </summary>
        private readonly bool _IsExtendedBandWidthSupported;

        /// <summary>
        /// Pair passed together with EXTENDED_RANGE_THRESHOLD to build the extra DomainCurve of
        /// type Unknown that SetAudiogramValues adds to the chart.
        /// </summary>
        private readonly short[] _ExtendedRange = new short[] { 0, 10000 };

        /// <summary>
        /// Highest and lowest tone frequencies that IsFrequencyAtMax and IsFrequencyAtMin treat as
        /// the ends. SetExtendedBandwidthMode and Disable6KFrequency move the maximum to the last
        /// entry of AllowedFrequencies. InitializeEditorFrequencies raises the minimum for custom
        /// devices.
        /// </summary>
        private short _MaxToneFrequency = 6000;
        private short _MinToneFrequency = 250;

        private readonly ICyveZoLogger _Logger;
        private readonly IRegionManager _RegionManager;
        private readonly IEventAggregator _EventAggregator;

        private readonly IPreferenceService _PreferenceService;

        private readonly IFittingAPIProgramsHandler _ProgramHandler;
        private readonly IFittingAPIInSituProgramHandler _InSituProgramHandler;
        private readonly IFittingAPISessionPropertiesHandler _SessionPropertiesHandler;
        private readonly IFittingAPIConnectionHandler _ConnectionHandler;
        private readonly IFittingAPISatisfyHandler _FittingAPISatisfyHandler;
        private readonly IFittingAPIFittingRuleHandler _FittingRuleHandler;
        private readonly IFittingAPICrosBiCrosHandler _CrosBiCrosHandler;

        /// <summary>
        /// Owning view model shared by both sides. The selected curve type, manual mode, dirty
        /// state and the extended-range answers are read from it or written to it.
        /// </summary>
        public InSituAudiometryViewModel Parent { get; private set; }
        public GuidedModeViewModel GuidedModeViewModel { get; private set; }
        public ManualModeViewModel ManualModeViewModel { get; private set; }
        /// <summary>
        /// Selects which session audiogram, device information and active product every lookup in
        /// this class uses.
        /// </summary>
        public EarSide Side { get; private set; }

        /// <summary>
        /// Text resolved once in InitializeEditorFrequencies and null before that call.
        /// </summary>
        public string WarningFor6K { get; private set; }

        #region Bindable properties

        private bool _IsDeviceConnected;
        /// <summary>
        /// Setting this re-raises IsSelected, because the IsSelected getter depends on it.
        /// </summary>
        public bool IsDeviceConnected
        {
            get => _IsDeviceConnected;
            set
            {
                if (SetProperty(ref _IsDeviceConnected, value))
                {
                    RaisePropertyChanged(nameof(IsSelected));
                }
            }
        }

        private bool _IsSelected;
        public bool IsSelected
        {
            // A side reads as selected only while its device is connected. The stored flag is
            // kept, so it shows again once the device reconnects.
            get => IsDeviceConnected && _IsSelected;
            set => SetProperty(ref _IsSelected, value);
        }

        /// <summary>
        /// False when no parent is set.
        /// </summary>
        public bool IsManualMode => Parent?.IsManualMode ?? false;

        public bool IsCrosFitting { get; private set; }
        public bool IsTxSide { get; private set; }

        /// <summary>
        /// Callback, set from outside, that runs after the extended-range dialog closes.
        /// </summary>
        internal Action SetInSituFocus { get; set; }

        public ICommand GuidedModeCommand { get; set; }

        /// <summary>
        /// Context-menu commands created in InitializeContextMenu. Their CanExecute results are
        /// re-queried through InvalidateContextMenu each time ContextPoint is set.
        /// </summary>
        public DelegateCommand ContextMarkResponseCommand { get; set; }
        public DelegateCommand ContextMarkAsNoResponseCommand { get; set; }
        public DelegateCommand ContextRemovePointCommand { get; set; }
        public DelegateCommand ContextRemoveAllPointsCommand { get; set; }
        public DelegateCommand ContextImportACPointCommand { get; set; }

        /// <summary>
        /// Chart curves for this side, replaced as a whole collection by SetAudiogramValues. The
        /// collection is empty while the device is not connected.
        /// </summary>
        private ObservableCollection<ICurve> _Audiograms;
        public ObservableCollection<ICurve> Audiograms
        {
            get => _Audiograms;
            private set => SetProperty(ref _Audiograms, value);
        }

        private ObservableCollection<short> _AllowedFrequencies;

        /// <summary>
        /// Point the user opened the context menu on. The mark, remove and import commands act only
        /// when its frequency matches the crosshair's.
        /// </summary>
        private IPoint _ContextPoint = new AudiogramPoint(0, 0);

        public IPoint ContextPoint
        {
            get => _ContextPoint;
            set
            {
                // A point inside the frequency options, and inside the floor-to-MPO range at its
                // frequency, moves the crosshair there. Any other point stays as set. In both
                // cases the menu commands are re-queried.
                if (SetProperty(ref _ContextPoint, value) && _ContextPoint != null)
                {
                    // Ensure only available frequency and intensity positions can be selected.
                    var frequency = _ContextPoint.Frequency;
                    var minFrequency = (short)FrequencyOptions.Min();
                    var maxFrequency = (short)FrequencyOptions.Max();
                    if (frequency >= minFrequency && frequency <= maxFrequency)
                    {
                        var intensity = _ContextPoint.Intensity;
                        var minIntensity = MinIntensity(frequency);
                        var maxIntensity = MaxIntensity(frequency);
                        if (intensity >= minIntensity && intensity <= maxIntensity)
                        {
                            // Snaps to the nearest option. Because the comparison is strict, a tie
                            // goes to the later option, so a point at 875 between options at 750
                            // and 1000 picks 1000. Setting Frequency and Decibels rebuilds
                            // CrossPoint, and the context point is then made equal to it so the
                            // menu checks see matching frequencies.
                            Frequency = FrequencyOptions.Aggregate((min, x) => Math.Abs((short) min - frequency) < Math.Abs((short) x - frequency) ? min : x);
                            Decibels = Value2Decibels(intensity);
                            _ContextPoint = CrossPoint;
                        }	
                    }		
                }
                InvalidateContextMenu();
            }
        }

        private IPoint _CrossPoint = new AudiogramPoint(0, 0);

        public IPoint CrossPoint
        {
            get => _CrossPoint;
            set
            {
                // Changing the crosshair also moves the context point. It does so through the
                // field, which skips the ContextPoint setter's snapping and menu refresh.
                if (SetProperty(ref _CrossPoint, value))
                {
                    _ContextPoint = CrossPoint;
                }
                // Frequency and Decibels are pulled from the point even when the reference did not
                // change. Their setters rebuild CrossPoint from the current values, and that
                // nested pass stops because both values already match.
                if ((short)Frequency != CrossPoint.Frequency)
                {
                    Frequency = (Hertz)CrossPoint.Frequency;
                }

                // The point's intensity is rounded to a multiple of 5 and clamped into
                // DecibelOptions, so a point at 47 moves Decibels to 45.
                var decibels = Value2Decibels(value.Intensity);
                if (Decibels != decibels)
                {
                    Decibels = decibels;
                }
            }
        }

        /// <summary>
        /// Each accessor returns the points of the one curve of its type in Audiograms. It returns
        /// null when the list is null, empty or lacks that curve. SingleOrDefault throws if two
        /// curves share a type, and the type patterns skip null entries.
        /// </summary>
        public ObservableCollection<IPoint> InSituPoints => Audiograms?.SingleOrDefault(x => x is AudiogramCurve d && d.Type.Equals(AudiogramCurveType.AC_insitu))?.CurvePoints;
        public ObservableCollection<IPoint> ConventionalPoints => Audiograms?.SingleOrDefault(x => x is AudiogramCurve d && d.Type.Equals(AudiogramCurveType.AirConduction))?.CurvePoints;
        public ObservableCollection<IPoint> InSituUCLPoints => Audiograms?.SingleOrDefault(x => x is AudiogramCurve d && d.Type.Equals(AudiogramCurveType.UCL_insitu))?.CurvePoints;
        public ObservableCollection<IPoint> UncomfortablePoints => Audiograms?.SingleOrDefault(x => x is AudiogramCurve d && d.Type.Equals(AudiogramCurveType.UCL))?.CurvePoints;
        public ObservableCollection<IPoint> MPOPoints => Audiograms?.SingleOrDefault(x => x is DomainCurve d && d.CurveType.Equals(CurveType.MaximumToneAmplitude))?.CurvePoints;
        public ObservableCollection<IPoint> FloorPoints => Audiograms?.SingleOrDefault(x => x is DomainCurve d && d.CurveType.Equals(CurveType.MinimumToneAmplitude))?.CurvePoints;

        /// <summary>
        /// None when there is no parent. The mark, remove and editor-sync paths then find no
        /// editable curve.
        /// </summary>
        private AudiogramCurveType SelectedAudiogramCurveType => Parent?.SelectedAudiogramCurveType ?? AudiogramCurveType.None;

        private IAudiogramCurve GetAudiogram(AudiogramCurveType type)
        {
            // Reads the session audiogram for this side. A missing audiogram or an unlisted curve
            // type returns null.
            var audiogram = Side == EarSide.Right ? _SessionPropertiesHandler.RightAudiogram : _SessionPropertiesHandler.LeftAudiogram;
            if (audiogram != null)
            {
                switch(type)
                {
                    case AudiogramCurveType.AirConduction:
                        return audiogram.GetConventionalACCurve();
                    case AudiogramCurveType.UCL:
                        return audiogram.GetConventionalLDLCurve();
                    case AudiogramCurveType.AC_insitu:
                        return audiogram.GetInSituACCurve();
                    case AudiogramCurveType.UCL_insitu:
                        return audiogram.GetInSituLDLCurve();
                    case AudiogramCurveType.BoneConduction:
                        return audiogram.BoneConduction;
                }				
            }
            return null;
        }

        private DomainCurve GetInSituAudioGram(CurveType type)
        {
            // Tone amplitude curves come from the in-situ program handler rather than from the
            // session audiogram. SetAudiogramValues uses them as the MPO and floor curves.
            return _InSituProgramHandler.GetToneAmplitudeCurve(Side, type);
        }

        /// <summary>
        /// Caps every point of the selected in-situ curve at db, then moves the crosshair level
        /// there. When AC_insitu is not selected, the in-situ UCL curve is used. With db at 95,
        /// points at 80, 100 and 110 become 80, 95 and 95.
        /// </summary>
        public void ResetIntensities(Decibels db)
        {
            var intensitiesChanged = false;
            var intensity = (double)(short)db;
            var points = SelectedAudiogramCurveType == AudiogramCurveType.AC_insitu 
                ? InSituPoints 
                : InSituUCLPoints;
            if (points != null && points.Any())
            {
                // Point listeners are detached while levels are lowered, so OnCurvePointChanged
                // does not run once per point and move the crosshair and editor each time. The
                // editor is refreshed once afterwards, and only if a level changed.
                StopListeningToCurvePointChanged(points);
                foreach (var x in points)
                {
                    if (x != null && x.Intensity > intensity)
                    {
                        x.Intensity = (short)db;
                        intensitiesChanged = true;
                    }
                }

                if (intensitiesChanged)
                {
                    UpdateEditorFromCurve(points);
                }

                ListenToCurvePointChanged(points);
            }

            // The Decibels setter clamps db to DecibelOptions, so the crosshair can end up lower
            // than db.
            Decibels = db;
        }

        internal bool IgnoreAudiogramEvents { get; set; }

        private void OnSessionAudiogramChanged(EventArgs<EarSide> obj)
        {
            // While this flag is set, session audiogram events do not rebuild this side's curves.
            if (IgnoreAudiogramEvents)
            {
                return;
            }
            InitializeAudiograms();
        }

        private void OnProductActivated(EventArgs<EarSide> args)
        {
            // A product activated on this side: its connection, fitting type and curves are read again.
            if (args != null && args.Value.ContainsSide(Side))
            {
                InitializeProduct();
            }
        }

        private void OnReceiverConnectionStatusChanged(EarSide side)
        {
            // The side comes from the event, not from Side, so a status change on either ear sets
            // the parent's shared enable flag.
            Parent.AreControlsEnabled = !IsReceiverDisconnected(side);
        }

        /// <summary>
        /// Checks if receiver is disconnected after probe failure
        /// </summary>
        /// <param name="side">SIDE under the context to check</param>
        /// <returns>TRUE if null receiver is detected</returns>
        private bool IsReceiverDisconnected(EarSide side)
        {
            // Only a receiver record that exists but has no current receiver counts as
            // disconnected. Missing device information yields false.
            var receiverData = _ConnectionHandler.GetDeviceInformation(side)?.ReceiverData;

            return receiverData != null && receiverData.CurrentReceiverData == null;
        }

        internal void SelectNextPoint(InSituPoint point)
        {
            // The Decibels setter clamps its value, so the selected level can differ from
            // point.Intensity.
            Frequency = point.Frequency;
            Decibels = point.Intensity;
            // Raised so that bindings on InSituPoints read the curve again.
            RaisePropertyChanged(nameof(InSituPoints));
        }

        /// <summary>
        /// Frequencies as shorts, used by the editor and the required-frequency checks.
        /// FrequencyOptions starts with the same nine frequencies as Hertz values and is used for
        /// navigation and snapping. Both lists are built on first use and then edited in place by
        /// SetExtendedBandwidthMode, InitializeEditorFrequencies and Disable6KFrequency, so the
        /// order of their entries decides which one counts as highest.
        /// </summary>
        public ObservableCollection<short> AllowedFrequencies => _AllowedFrequencies ??= new ObservableCollection<short>
        {
            (short)Hertz.F250Hz,
            (short)Hertz.F500Hz,
            (short)Hertz.F750Hz,
            (short)Hertz.F1000Hz,
            (short)Hertz.F1500Hz,
            (short)Hertz.F2000Hz,
            (short)Hertz.F3000Hz,
            (short)Hertz.F4000Hz,
            (short)Hertz.F6000Hz
        };

        private List<Hertz> _FrequencyOptions;
        public List<Hertz> FrequencyOptions => _FrequencyOptions ??= new List<Hertz>
        {
            Hertz.F250Hz,
            Hertz.F500Hz,
            Hertz.F750Hz,
            Hertz.F1000Hz,
            Hertz.F1500Hz,
            Hertz.F2000Hz,
            Hertz.F3000Hz,
            Hertz.F4000Hz,
            Hertz.F6000Hz
        };

        /// <summary>
        /// Removes the extended frequencies from both lists first, so calling this again never
        /// duplicates them. When supported, it then appends them at the end, which places them
        /// after the base frequencies in navigation order. GuidedModeViewModel must already exist
        /// when this runs.
        /// </summary>
        public void SetExtendedBandwidthMode(bool isExtendedBandWidthSupported, List<Hertz> extendedBandwidthFrequences)
        {
            extendedBandwidthFrequences.ForEach(frequency =>
            {
                FrequencyOptions.Remove(frequency);
                AllowedFrequencies.Remove((short)frequency);
            });

            if ( isExtendedBandWidthSupported )
            {
                FrequencyOptions.AddRange(extendedBandwidthFrequences);
                extendedBandwidthFrequences.ForEach(frequency => AllowedFrequencies.Add((short)frequency));
            }
            GuidedModeViewModel.SetExtendedBandwidthMode(isExtendedBandWidthSupported, extendedBandwidthFrequences);
            // The last allowed entry becomes the highest tone frequency: the final extended
            // frequency when those were added, otherwise the last base frequency. An empty list
            // gives 0.
            _MaxToneFrequency = AllowedFrequencies.LastOrDefault();
        }

        public Hertz Frequency 
        {
            get => _Frequency;
            set
            {
                // Decibel options are narrowed for the new frequency before the crosshair is
                // rebuilt, so the crosshair uses the level after clamping.
                if (SetProperty(ref _Frequency, value))
                {
                    UpdateDecibelOptionsBasedOnFrequency();
                    UpdateCrossHairProperties();
                }
            }
        }

        private void SetFrequency(short frequency)
        {
            // Picks the option nearest to frequency. As in ContextPoint, a tie goes to the later
            // option.
            Frequency = FrequencyOptions.Aggregate((x, y) => Math.Abs((short)x - frequency) < Math.Abs((short)y - frequency) ? x : y);
        }

        private Dictionary<Hertz, Hertz> _GuidedModeFrequencyFallbackDictionary;
        /// <summary>
        /// Lazily built map with three entries, each pairing a frequency with another frequency
        /// from the base list.
        /// </summary>
        private Dictionary<Hertz, Hertz> GuidedModeFrequencyFallbackDictionary => _GuidedModeFrequencyFallbackDictionary ??= new Dictionary<Hertz, Hertz>()
        {
            { Hertz.F500Hz, Hertz.F750Hz },
            { Hertz.F2000Hz, Hertz.F1500Hz },
            { Hertz.F4000Hz, Hertz.F3000Hz }
        };

        public bool IsFrequencyAtMax
        {
            get
            {
                // True when the MPO curve has no point at or above the current frequency, which
                // includes having no MPO curve at all. Also true once the frequency reaches
                // _MaxToneFrequency.
                var frequency = (short)Frequency;
                var point = MPOPoints?.LastOrDefault(x => x.Frequency >= frequency);
                var result = point == null || (frequency >= _MaxToneFrequency);
                return result;
            }
        }

        public bool IsFrequencyAtMin
        {
            get
            {
                // True when no MPO point lies at or below the current frequency, or once the
                // frequency reaches _MinToneFrequency.
                var frequency = (short)Frequency;
                var point = MPOPoints?.FirstOrDefault(x => x.Frequency <= frequency);
                var result = point == null || (frequency <= _MinToneFrequency);
                return result;
            }
        }

        /// <summary>
        /// Starts at a value that is not in FrequencyOptions. The constructor sets 1000 Hz, and
        /// that change is what first fills DecibelOptions.
        /// </summary>
        private Hertz _Frequency = Hertz.F125Hz;

        public ObjectName FrequencyLabel => StringService.Description(Frequency);

        /// <summary>
        /// Last editor row that raised a change. The edit timer syncs only this row, so edits to
        /// several rows within 500 ms sync only the last one.
        /// </summary>
        private FrequencyEditorItem FrequencyEdited { get; set; }

        /// <summary>
        /// One row per audiogram frequency, holding conventional and in-situ text values. Only
        /// InitializeEditorFrequencies replaces this collection.
        /// </summary>
        public ObservableCollection<FrequencyEditorItem> FrequencyEditor { get; private set; }

        private void InitializeEditorFrequencies()
        {
            FrequencyEditor = new ObservableCollection<FrequencyEditorItem>();

            var minFrequency = AllowedFrequencies.Min();
            // Custom in-situ devices lose the lowest allowed frequency and the lowest option, and
            // _MinToneFrequency rises to the new lowest allowed value.
            if (IsCustomInSitu())
            {
                AllowedFrequencies.Remove(minFrequency);
                minFrequency = AllowedFrequencies.Min();
                _MinToneFrequency = minFrequency;

                // remove extended bandwidth minimum frequency from the valid frequency range
                var minExtFreq = FrequencyOptions.Min();
                FrequencyOptions.Remove(minExtFreq);
            }

            // The limits are taken before the rows are built, so editing is enabled only between
            // the lowest and highest allowed frequency. The full span of the Decibels enum is
            // passed to each row here. UpdateEditorPoints later passes the floor and MPO to
            // SetRange.
            var maxFrequency = AllowedFrequencies.Max();
            var minIntensity = (short)Enum.GetValues(typeof(Decibels)).Cast<short>().Min();
            var maxIntensity = (short)Enum.GetValues(typeof(Decibels)).Cast<short>().Max();

            WarningFor6K = $"{GetString(InSituSideViewModel.StringIDs.WarningFor6K)}";
            foreach (var frequency in CurveConstants.AudiogramFrequencies)
            {
                var isEditingEnabled = frequency >= minFrequency && frequency <= maxFrequency;
                var isEditingRequired = IsRequiredFrequency(frequency);
                FrequencyEditor.Add(new FrequencyEditorItem(frequency, isEditingEnabled, isEditingRequired, minIntensity, maxIntensity));
            }
            // Listeners are attached last. IsInitialized is still false during construction, so
            // OnFrequencyChanged ignores row changes until the constructor finishes.
            ListenToFrequencyChanged();
        }

        internal bool IsCustomInSitu()
        {
            // True only when an active product exists and reports a custom device.
            return _SessionPropertiesHandler.GetActiveProduct(this.Side)?.ProductStore.IsCustomDevice() == true;
        }

        /// <summary>
        /// Determines whether or not to disable the 6k frequency menu option
        /// due to device specific requirements
        /// </summary>
        private bool ShouldDisable6KFrequency()
        {
            // Three device cases restrict the top frequency: a custom or mini form factor in the
            // NormalPowerClosed configuration, battery size 13, or a device for which
            // IsDooku3SPBTEDevice is true. Having no active product means no restriction.
            var ap = _SessionPropertiesHandler.GetActiveProduct(this.Side);
            if (ap != null)
            {
                var isCustomDevice = ap.ProductStore.IsCustomDevice();
                var isAidTypeMini = ap.ProductStore.AidType == FormFactor.MiniBehindTheEar ||
                                    ap.ProductStore.AidType == FormFactor.MiniRecieverInTheEar ||
                                    ap.ProductStore.AidType == FormFactor.MicroReceiverInTheEar;

                var is6KRestrictedDevice = (isCustomDevice || isAidTypeMini) && ap.ProductStore.CurrentDeviceConfig == DeviceConfiguration.NormalPowerClosed;
                var isSize13Device = ap.ProductStore.BatterySize == BatterySize.Size13;
                var is6KRestrictedOnDevice = ap.ProductStore.IsDooku3SPBTEDevice();

                return is6KRestrictedDevice || isSize13Device || is6KRestrictedOnDevice;
            }

            return false;
        }

        /// <summary>
        /// Disable 6K frequency
        /// </summary>
        private void Disable6KFrequency()
        {
            // Disables the editor row at the current highest tone frequency and drops that
            // frequency from AllowedFrequencies. It lowers _MaxToneFrequency to the new last
            // entry, then removes the highest FrequencyOptions entry and passes it to
            // RemoveGuidedModeFrequencyOrderEntry. It acts on whatever entries are highest when it
            // runs, so its effect depends on SetExtendedBandwidthMode having run first.
            if (ShouldDisable6KFrequency())
            {
                var frequency6K = FrequencyEditor?.FirstOrDefault(i => i.FrequencyKey == _MaxToneFrequency);
                if (frequency6K != null)
                {
                    frequency6K.IsEditingEnabled = false;
                }

                AllowedFrequencies.Remove(_MaxToneFrequency);
                _MaxToneFrequency = AllowedFrequencies.LastOrDefault();
                var displayed6KFrequency = FrequencyOptions.Max();
                FrequencyOptions.Remove(displayed6KFrequency);
                this.GuidedModeViewModel.RemoveGuidedModeFrequencyOrderEntry(displayed6KFrequency);
            }
        }

        /// <summary>
        /// Levels that can be selected at the current frequency. The Decibels setter and
        /// Value2Decibels read its minimum and maximum and throw while the list is null or empty,
        /// so it must be filled before the first Decibels assignment.
        /// </summary>
        private List<Decibels> _DecibelOptions;
        public List<Decibels> DecibelOptions
        {
            get => _DecibelOptions;
            private set => SetProperty(ref _DecibelOptions, value);
        }

        private Decibels _Decibels;
        public Decibels Decibels
        {
            get => _Decibels;
            set
            {
                // Values out of range are clamped to the ends rather than rejected. With options
                // spanning 10 to 90, a value of 120 becomes the top option.
                if ((short)value < (short)DecibelOptions.Min())
                {
                    value = DecibelOptions.Min();
                }
                else if ((short)value > (short)DecibelOptions.Max())
                {
                    value = DecibelOptions.Max();
                }

                if (SetProperty(ref _Decibels, value))
                {
                    UpdateCrossHairProperties();
                }
            }
        }

        /// <summary>
        /// Runs the extended-range guard first, then clamps to the floor and MPO at the current
        /// frequency and rounds to a multiple of 5. For example, 103 with the dialog declined
        /// becomes 95. With an MPO of 92, that 95 is clamped to 92, which rounds to 90.
        /// </summary>
        public async Task SetDecibels(double decibels)
        {
            decibels = await GuardExtendedRange(decibels);

            // clamp intensity values outside curve
            decibels = Math.Max(Math.Min(decibels, MaxIntensity()),
                                MinIntensity());

            Decibels = Value2Decibels(decibels);
        }

        public bool IsDecibelAtCeiling 
        {
            get
            {
                // A getter with a side effect: the MPO is rounded down to a multiple of 5, and a
                // crosshair level at or above it is pulled down to it. With an MPO of 92 the
                // ceiling is 90, so a level of 95 becomes 90 and the getter returns true.
                // UpdateCrossHairProperties raises this property, so a bound view that reads it
                // can move Decibels.
                var maxIntensity = Math.Floor(MaxIntensity() / 5.0) * 5.0;
                if ((short) Decibels >= maxIntensity)
                {
                    Decibels = Value2Decibels(maxIntensity);
                    return true;
                }

                return false;
            }
        }

        public bool IsDecibelAtFloor
        {
            get
            {
                // Mirrors the ceiling check: the floor is rounded up to a multiple of 5, so a
                // floor of 12 gives 15, and any lower level is raised to that value.
                var minIntensity = Math.Ceiling(MinIntensity() / 5.0) * 5.0;
                if ((short)Decibels <= minIntensity)
                {
                    Decibels = Value2Decibels(minIntensity);
                    return true;
                }
                return false;
            }
        }

        /// <summary>
        /// Limits the input to the short range first. A huge default such as double.MaxValue from
        /// MaxIntensity therefore ends up as 32765.
        /// </summary>
        private static short RoundValueTo5(double value)
        {
            if (value > short.MaxValue)
            {
                value = short.MaxValue;
            }
            else if (value < short.MinValue)
            {
                value = short.MinValue;
            }

            // Math.Round uses banker's rounding here, so halves go to the even multiple: 12.5
            // gives 10 and 17.5 gives 20, while 47 gives 45.
            return (short)(Math.Round(value / 5) * 5);
        }

        /// <summary>
        /// Rounds to a multiple of 5 and clamps into the DecibelOptions range. Values inside the
        /// range are cast directly, so the result is the rounded number whether or not it is a
        /// listed option.
        /// </summary>
        private Decibels Value2Decibels(double value)
        {
            var intValue = RoundValueTo5(value);

            var minIntensity = DecibelOptions.Min(d => (short)d);
            
            if (intValue < minIntensity)
            {
                return (Decibels)minIntensity;
            }

            var maxIntensity = DecibelOptions.Max(d => (short)d);

            if (intValue > maxIntensity)
            {
                return (Decibels)maxIntensity;
            }

            return (Decibels)intValue;
        }

        /// <summary>
        /// Rebuilds the level list from every Decibels value between the floor and MPO at the
        /// current frequency, in the order Enum.GetValues returns. Without curves, both limits are
        /// unbounded and every enum value is kept.
        /// </summary>
        private void UpdateDecibelOptionsBasedOnFrequency()
        {
            var minIntensity = MinIntensity();
            var maxIntensity = MaxIntensity();

            var options = new List<Decibels>();
            foreach (Decibels decibelValue in Enum.GetValues(typeof(Decibels)))
            {
                var dbVal = (short)decibelValue;
                if (dbVal >= minIntensity && dbVal <= maxIntensity)
                {
                    options.Add(decibelValue);
                }
            }

            var decibels = Decibels;
            var idx = options.IndexOf(decibels);
            // A level missing from the new list moves to the nearer end: a level below the lowest
            // option takes the lowest, and any other takes the highest. An empty list makes Min
            // throw, so at least one option must lie between the floor and the MPO.
            if (idx < 0)
            {
                if ((short)decibels < (short)options.Min())
                {
                    decibels = options.Min();
                }
                else
                {
                    decibels = options.Max();
                }
            }

            // The list is assigned before the level because the Decibels setter clamps against the
            // list.
            DecibelOptions = options;
            Decibels = decibels;
        }

        #endregion

        #region Context Menu

        private List<CyveZoMenuItem> _InsituContextMenu;
        public List<CyveZoMenuItem> InsituContextMenu
        {
            get => _InsituContextMenu;
            private set => SetProperty(ref _InsituContextMenu, value);
        }

        /// <summary>
        /// Creates the five context commands and the menu that shows them. This must run before
        /// InvalidateContextMenu, which the ContextPoint setter calls. Items with a null Title
        /// carry no ID and no command.
        /// </summary>
        private void InitializeContextMenu()
        {
            ContextMarkResponseCommand = new DelegateCommand(MarkResponse, CanMarkPoint);
            ContextMarkAsNoResponseCommand = new DelegateCommand(MarkAsNoResponse, CanMarkPoint);
            ContextRemovePointCommand = new DelegateCommand(RemovePoint, CanRemovePoint);
            ContextRemoveAllPointsCommand = new DelegateCommand(RemoveAllPoints, CanRemoveAllPoints);
            ContextImportACPointCommand = new DelegateCommand(ImportACPoint, CanImportACPoint);

            InsituContextMenu = new List<CyveZoMenuItem>
            {
                new CyveZoMenuItem() { ID = "MarkResponse",  Title = GetString(StringIDs.MarkResponse), SortIndex = 1, Command = ContextMarkResponseCommand },
                new CyveZoMenuItem() { ID = "NoResponse",    Title = GetString(StringIDs.NoResponse),   SortIndex = 2, Command = ContextMarkAsNoResponseCommand },
                new CyveZoMenuItem() { Title = null },
                new CyveZoMenuItem() { ID = "RemovePoint",   Title = GetString(StringIDs.RemovePoint),  SortIndex = 4, Command = ContextRemovePointCommand },
                new CyveZoMenuItem() { ID = "RemoveAllPoints", Title = GetString(StringIDs.RemoveAllPoints),SortIndex = 6, Command = ContextRemoveAllPointsCommand },
                new CyveZoMenuItem() { Title = null },
                new CyveZoMenuItem() { ID = "ImportACPoint", Title = GetString(StringIDs.ImportACPoint), SortIndex = 1, Command = ContextImportACPointCommand }
            };
        }

        /// <summary>
        /// Makes the menu evaluate every command's CanExecute again. For CanImportACPoint this also
        /// rewrites its menu title.
        /// </summary>
        private void InvalidateContextMenu()
        {
            ContextMarkResponseCommand.RaiseCanExecuteChanged();
            ContextMarkAsNoResponseCommand.RaiseCanExecuteChanged();
            ContextRemovePointCommand.RaiseCanExecuteChanged();
            ContextRemoveAllPointsCommand.RaiseCanExecuteChanged();
            ContextImportACPointCommand.RaiseCanExecuteChanged();
        }

        private bool CanImportACPoint()
        {
            // A CanExecute check with a side effect, since it also rewrites the menu title. The
            // command is enabled only when the context point is on the crosshair frequency,
            // AC_insitu is selected, the in-situ curve exists, and the conventional AC curve has a
            // non-NaN point at that frequency. The title then carries that point's frequency and
            // level; otherwise it falls back to the plain text.
            var item = InsituContextMenu.LastOrDefault(i => i.ID == "ImportACPoint");
            if (item != null)
            {
                var txt = GetString(InSituSideViewModel.StringIDs.ImportACPoint);
                if (CrossPoint.Frequency == ContextPoint.Frequency && 
                    SelectedAudiogramCurveType == AudiogramCurveType.AC_insitu &&
                    InSituPoints != null)
                {
                    var ac = GetAudiogram(AudiogramCurveType.AirConduction);
                    var pt = ac?.AssignedFrequencies?.Any() == true
                        ? ac.CurvePoints.FirstOrDefault(p => p.Frequency == CrossPoint.Frequency)
                        : null;
                    if (pt != null && !double.IsNaN(pt.Intensity))
                    {
                        item.Title = GetString(txt, " (", pt.Frequency, ", ", pt.Intensity, ")");
                        return true;
                    }
                }
                item.Title = txt;
            }
            return false;
        }

        /// <summary>
        /// Copies the conventional AC level at the current frequency into the in-situ AC curve. An
        /// existing point has its masked and no-response flags cleared; otherwise a new point is
        /// added. The crosshair moves to the level rounded to 5, while the stored point keeps the
        /// unrounded value, so an AC point at 47 puts the crosshair at 45 and stores 47.
        /// </summary>
        private void ImportACPoint()
        {
            if (SelectedAudiogramCurveType == AudiogramCurveType.AC_insitu &&
                InSituPoints != null)
            {
                var ac = GetAudiogram(AudiogramCurveType.AirConduction);
                if (ac?.AssignedFrequencies?.Any() == true)
                {
                    var pt = ac.CurvePoints?.FirstOrDefault(x => x.Frequency == (short)Frequency);
                    if (pt != null && !double.IsNaN(pt.Intensity))
                    {
                        var db = Value2Decibels(pt.Intensity);
                        if (db != Decibels)
                        {
                            Decibels = db;
                        }

                        var inSituPoint = InSituPoints.FirstOrDefault(x => x.Frequency == (short)Frequency) as AudiogramPoint;
                        if (inSituPoint != null)
                        {
                            if (inSituPoint.Intensity != pt.Intensity)
                            {
                                // Changing an existing point's intensity raises its
                                // PropertyChanged event, and OnCurvePointChanged turns that into
                                // an editor update.
                                inSituPoint.Intensity = pt.Intensity;
                            }

                            inSituPoint.IsMasked = false;
                            inSituPoint.IsNoResponse = false;
                        }
                        else
                        {
                            inSituPoint = new AudiogramPoint((short)Frequency, pt.Intensity);
                            // Adding raises CollectionChanged, whose handler attaches listeners,
                            // moves the crosshair and refreshes the editor.
                            InSituPoints.Add(inSituPoint);
                        }

                        // Both this check and the event handlers can call ShowExtendedRangeDialog.
                        // Restarting the timer folds such calls into one tick.
                        if (inSituPoint.Intensity >= EXTENDED_RANGE_THRESHOLD)
                        {
                            ShowExtendedRangeDialog();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Marking needs the context point on the crosshair frequency, and the crosshair level
        /// between the floor and the MPO at that frequency.
        /// </summary>
        private bool CanMarkPoint()
        {
            var result = CrossPoint.Frequency == ContextPoint.Frequency;
            if (result)
            {
                result = CrossPoint.Intensity >= MinIntensity(CrossPoint.Frequency)
                         && CrossPoint.Intensity <= MaxIntensity(CrossPoint.Frequency);
            }
            return result;
        }

        private void MarkResponse()
        {
            MarkPoint();
        }

        /// <summary>
        /// Writes the current crosshair level into the selected in-situ curve, AC_insitu or
        /// UCL_insitu, and returns that curve's point at the current frequency. It returns null
        /// when neither curve is selected or the curve is missing. An existing point is overwritten
        /// and its flags cleared; otherwise a new point is added.
        /// </summary>
        public AudiogramPoint MarkPoint()
        {
            var points = SelectedAudiogramCurveType == AudiogramCurveType.AC_insitu 
                ? InSituPoints 
                : SelectedAudiogramCurveType == AudiogramCurveType.UCL_insitu 
                    ? InSituUCLPoints 
                    : null;
            if (points != null)
            {
                var point = points.FirstOrDefault(x => x.Frequency == (short)Frequency) as AudiogramPoint;
                if (point != null)
                {
                    point.Intensity = (short)Decibels;
                    point.IsMasked = false;
                    point.IsNoResponse = false;
                }
                else
                {
                    point = new AudiogramPoint((short)Frequency, (short)Decibels);
                    points.Add(point);

                    // Only new points are checked here. A change to an existing point reaches
                    // OnCurvePointChanged, which runs the same check.
                    if ( point.Intensity >= EXTENDED_RANGE_THRESHOLD )
                    {
                        ShowExtendedRangeDialog();
                    }
                }
                return points.FirstOrDefault(x => x.Frequency == (short)Frequency) as AudiogramPoint;
            }
            return null;
        }

        /// <summary>
        /// Removal needs a point on the crosshair frequency within 5 of the crosshair level. A
        /// point at 40 can be removed from a crosshair at 45 but not from one at 50.
        /// </summary>
        private bool CanRemovePoint()
        {
            var result = CrossPoint.Frequency == ContextPoint.Frequency;
            if (result)
            {
                var points = SelectedAudiogramCurveType == AudiogramCurveType.AC_insitu
                    ? InSituPoints
                    : SelectedAudiogramCurveType == AudiogramCurveType.UCL_insitu
                        ? InSituUCLPoints
                        : null;
                var point = points?.FirstOrDefault(x => x.Frequency == CrossPoint.Frequency);
                result = point != null && (Math.Abs(point.Intensity - CrossPoint.Intensity) <= 5);
            }
            return result;
        }

        /// <summary>
        /// Removes the selected curve's point at the current frequency and refreshes the editor.
        /// Outside manual mode it also calls RemoveGuidedModeEntries for that frequency.
        /// </summary>
        private void RemovePoint()
        {
            var points = SelectedAudiogramCurveType == AudiogramCurveType.AC_insitu
                    ? InSituPoints
                    : SelectedAudiogramCurveType == AudiogramCurveType.UCL_insitu
                        ? InSituUCLPoints
                        : null;

            if (points != null)
            {
                var point = points.FirstOrDefault(x => x.Frequency == (short)Frequency);
                if (point != null)
                {
                    points.Remove(point);
                }

                UpdateEditorFromCurve(points);

                if (!IsManualMode)
                {
                    GuidedModeViewModel.RemoveGuidedModeEntries(Frequency);
                }
            }

            Parent?.UpdateCanHandlers();
        }

        /// <summary>
        /// Enabled only when the selected in-situ curve has at least one point.
        /// </summary>
        private bool CanRemoveAllPoints()
        {
            switch( SelectedAudiogramCurveType )
            {
                case AudiogramCurveType.AC_insitu:
                    return (InSituPoints?.Count ?? 0) > 0;
                case AudiogramCurveType.UCL_insitu:
                    return (InSituUCLPoints?.Count ?? 0) > 0;
            }

            return false;
        }

        /// <summary>
        /// Clearing a curve raises CollectionChanged, whose handler refreshes the editor and blanks
        /// every row because no points remain. For AC_insitu the rows are also blanked directly,
        /// and guided mode entries are removed with a null frequency.
        /// </summary>
        private void RemoveAllPoints()
        {
            switch( SelectedAudiogramCurveType )
            {
                case AudiogramCurveType.AC_insitu:
                    InSituPoints?.Clear();
					if (!IsManualMode)
					{
						GuidedModeViewModel.RemoveGuidedModeEntries(null);
					}
					FrequencyEditor.ToList().ForEach(p => p.IntensityInSitu = string.Empty);
                    break;
                case AudiogramCurveType.UCL_insitu:
                    InSituUCLPoints?.Clear();
                    break;
            }

            Parent.UpdateCanHandlers();
        }

        private void MarkAsNoResponse()
        {
            UpdateAudiogramCurvePointMaskingMode(MaskingMode.NoResponse);
        }

        /// <summary>
        /// Marks the point first, then sets its flags from the mode. Masked or MaskedAndNoResponse
        /// sets IsMasked; NoResponse or MaskedAndNoResponse sets IsNoResponse. Its one caller here
        /// passes NoResponse, which gives IsMasked false and IsNoResponse true.
        /// </summary>
        private void UpdateAudiogramCurvePointMaskingMode(MaskingMode maskingMode)
        {
            var point = MarkPoint();
            if (point != null)
            {
                point.Intensity = (short)Decibels;
                point.IsMasked = maskingMode.Equals(MaskingMode.Masked) || maskingMode.Equals(MaskingMode.MaskedAndNoResponse);
                point.IsNoResponse = maskingMode.Equals(MaskingMode.NoResponse) || maskingMode.Equals(MaskingMode.MaskedAndNoResponse);
            }
        }

        #endregion

        #region ExtendedRange timer

        private DispatcherTimer _ExtendedRangeTimer;
        /// <summary>
        /// Built on first use. ShowExtendedRangeDialog restarts it, so calls made within 100 ms of
        /// each other produce a single tick.
        /// </summary>
        private DispatcherTimer ExtendedRangeTimer
        {
            get
            {
                if (_ExtendedRangeTimer == null)
                {
                    _ExtendedRangeTimer = new DispatcherTimer();
                    _ExtendedRangeTimer.Interval = TimeSpan.FromMilliseconds(EXTENDED_RANGE_THRESHOLD);
                    _ExtendedRangeTimer.Tick += OnExtendedRangeTimerTick;
                }

                return _ExtendedRangeTimer;
            }
        }

        private void ShowExtendedRangeDialog()
        {
            if (ExtendedRangeTimer.IsEnabled)
            {
                ExtendedRangeTimer.Stop();
            }
            ExtendedRangeTimer.Start();
        }

        private void OnExtendedRangeTimerTick(object sender, EventArgs e)
        {
            ExtendedRangeTimer.Stop();
            // When both sides hold extended-range levels and the parent already has the
            // once-for-both flag set, this side shows nothing. Otherwise it claims the flag and
            // shows the dialog.
            if (Parent.BothSidesHaveExtendedRangeIntensity && Parent.DisplayExtendedRangeDialogOnceForBothSides)
            {
                return;
            }

            Parent.DisplayExtendedRangeDialogOnceForBothSides = true;
            DisplayExtendedRangeDialog().Await();
        }

        #endregion

        #region EditTimer

        private DispatcherTimer _EditTimer;
        /// <summary>
        /// Debounces typing in the editor: each row change restarts the timer, and only a 500 ms
        /// pause syncs the curve.
        /// </summary>
        private DispatcherTimer EditTimer
        {
            get
            {
                if (_EditTimer == null)
                {
                    _EditTimer = new DispatcherTimer();
                    _EditTimer.Interval = TimeSpan.FromMilliseconds(500);
                    _EditTimer.Tick += OnEditTimerTick;
                }

                return _EditTimer;
            }
        }

        private void OnEditTimerTick(object sender, EventArgs e)
        {
            try
            {
                EditTimer.Stop();
                // Listeners are removed while syncing, so property changes raised on the row
                // during the sync do not restart the timer.
                StopListeningToFrequencyChanged();
                SyncInSituAudioGramWithFrequencyEditor(FrequencyEdited);
                ListenToFrequencyChanged();
            }
            catch (Exception ex)
            {
                _Logger.Log(ex.Message, Category.Exception);
            }
        }

        /// <summary>
        /// Syncs every editor row into the selected curve at once, with listeners removed for the
        /// same reason as in the timer tick.
        /// </summary>
        internal void SyncInSituAudioGramWithFrequencyEditors()
        {
            StopListeningToFrequencyChanged();
            foreach (var frequencyEditor in FrequencyEditor)
            {
                SyncInSituAudioGramWithFrequencyEditor(frequencyEditor);
            }
            ListenToFrequencyChanged();
        }

        /// <summary>
        /// Pushes one editor row into the selected in-situ curve. Empty text removes the point at
        /// that frequency. Otherwise EnforceLimits is applied, the text is parsed as a whole
        /// number, and the value is written to the existing point or added as a new one. Text such
        /// as 45.5 fails the parse, and the thrown exception is caught below and logged, leaving
        /// the curve unchanged.
        /// </summary>
        private void SyncInSituAudioGramWithFrequencyEditor(FrequencyEditorItem frequencyEditor)
        {
            try
            {
                switch (SelectedAudiogramCurveType)
                {
                    case AudiogramCurveType.AC_insitu:
                        if (InSituPoints != null)
                        {
                            var point = InSituPoints.FirstOrDefault(x => x.Frequency == frequencyEditor.FrequencyKey);
                            if (string.IsNullOrEmpty(frequencyEditor.IntensityInSitu))
                            {
                                if (point != null)
                                {
                                    InSituPoints.Remove(point);
                                }
                            }
                            else
                            {
                                frequencyEditor.EnforceLimits(AudiogramCurveType.AC_insitu);
                                if (!int.TryParse(frequencyEditor.IntensityInSitu, out var value))
                                {
                                    throw new ArgumentException("InSituAudiometryViewModel.SyncInSituAudioGramWithFrequencyEditor: Can't parse IntensityInSitu");
                                }
                                if (point != null)
                                {
                                    if (point.Intensity != value)
                                    {
                                        point.Intensity = value;
                                    }
                                }
                                else
                                {
                                    point = new AudiogramPoint(frequencyEditor.FrequencyKey, value);
                                    InSituPoints.Add(point);
                                    if (point.Intensity >= EXTENDED_RANGE_THRESHOLD)
                                    {
                                        ShowExtendedRangeDialog();
                                    }
                                }
                            }
                        }
                        break;
                    case AudiogramCurveType.UCL_insitu:
                        if (InSituUCLPoints != null)
                        {
                            var point = InSituUCLPoints?.FirstOrDefault(x => x.Frequency == frequencyEditor.FrequencyKey);
                            if (string.IsNullOrEmpty(frequencyEditor.UncomfortableInSitu))
                            {
                                if (point != null)
                                {
                                    InSituUCLPoints.Remove(point);
                                }
                            }
                            else
                            {
                                frequencyEditor.EnforceLimits(AudiogramCurveType.UCL_insitu);
                                if (!int.TryParse(frequencyEditor.UncomfortableInSitu, out var value))
                                {
                                    throw new ArgumentException("InSituAudiometryViewModel.SyncInSituAudioGramWithFrequencyEditor: Can't parse UncomfortableInSitu");
                                }
                                if (point != null)
                                {
                                    point.Intensity = value;
                                }
                                else if (InSituUCLPoints != null)
                                {
                                    point = new AudiogramPoint(frequencyEditor.FrequencyKey, value);
                                    InSituUCLPoints.Add(point);
                                    if (point.Intensity >= EXTENDED_RANGE_THRESHOLD)
                                    {
                                        ShowExtendedRangeDialog();
                                    }
                                }
                            }
                        }
                        break;
                }
            }
            catch (Exception ex)
            {
                _Logger.Log(ex.Message, Category.Exception);
            }
        }

        #endregion

        #region Constructor
        /// <summary>
        /// Acknowledgement and acceptance are stored on the parent, so both sides share one answer.
        /// Without a parent they read false and writes are dropped.
        /// </summary>
        public bool IsExtendedRiskAcknowledged
        {
            get => Parent?.IsExtendedRiskAcknowledged == true;
            set
            {
                if (Parent != null)
                {
                    Parent.IsExtendedRiskAcknowledged = value;
                }
            }
        }
        public bool WasExtendedRangeAccepted
        {
            get => Parent?.WasExtendedRangeAccepted == true;
            set
            {
                if (Parent != null)
                {
                    Parent.WasExtendedRangeAccepted = value;
                }
            }
        }

        public InSituSideViewModel(InSituAudiometryViewModel parent,
            EarSide side,
            IPreferenceService preferenceService,
            IFittingAPIFittingRuleHandler fittingRuleHandler,
            IFittingAPIInSituProgramHandler inSituProgramHandler,
            IFittingAPISessionPropertiesHandler sessionHandler,
            IFittingAPIConnectionHandler connectionHandler,
            IFittingAPIProgramsHandler ifapHandler,
            IFittingAPISatisfyHandler fittingAPISatisfyHandler,
            IFittingAPICrosBiCrosHandler crosBiCrosHandler,
            IEventAggregator eventAggregator,
            ICyveZoLogger logger,
            IRegionManager regionManager,
            IStringServiceManager stringServiceManager,
            ICyveZoDialogService cyvezoDialogService,
            bool isExtendedBandWidthSupported,
            List<Hertz> extendedBandwidthFrequences)
            : base(stringServiceManager, cyvezoDialogService)
        {
            Parent = parent;
            Side = side;
			// Kept false during construction so editor changes are ignored; the last line of the
			// constructor sets it to true.
			IsInitialized = false;
			_EventAggregator = eventAggregator;
			_InSituProgramHandler = inSituProgramHandler;
			_Logger = logger;
            _RegionManager = regionManager;
            _SessionPropertiesHandler = sessionHandler;
            _ConnectionHandler = connectionHandler;
            _ProgramHandler = ifapHandler;
            _PreferenceService = preferenceService;
            _FittingAPISatisfyHandler = fittingAPISatisfyHandler;
            _FittingRuleHandler = fittingRuleHandler;
            _CrosBiCrosHandler = crosBiCrosHandler;

            // String IDs are registered before InitializeEditorFrequencies and
            // InitializeContextMenu look up texts.
            AddStrings(typeof(StringIDs));
            AddCommands();

            // Frequency is set before Decibels because its change fills DecibelOptions, which the
            // Decibels setter reads. No curves exist yet, so every enum level is allowed at this
            // point.
            Frequency = Hertz.F1000Hz;
            Decibels = Decibels.Db40;
            // The mode view models are created before SetExtendedBandwidthMode and
            // Disable6KFrequency, because both call into GuidedModeViewModel.
            GuidedModeViewModel = new GuidedModeViewModel(this);
            ManualModeViewModel = new ManualModeViewModel(this);
            
            SetExtendedBandwidthMode(isExtendedBandWidthSupported, extendedBandwidthFrequences);
            _IsExtendedBandWidthSupported = isExtendedBandWidthSupported;

            // The editor is built after the bandwidth change, so extended frequencies fall inside
            // its editable span. It is built before InitializeProduct because InitializeAudiograms
            // fills its rows.
            InitializeEditorFrequencies();

            InitializeProduct();
            Disable6KFrequency();
            InitializeContextMenu();

            // Each subscription is matched by an Unsubscribe call in Dispose.
            _EventAggregator?.GetEvent<SessionAudiogramChangedEvent>().Subscribe(OnSessionAudiogramChanged);
            _EventAggregator?.GetEvent<ReceiverConnectionStatusChangedEvent>().Subscribe(OnReceiverConnectionStatusChanged);
            _EventAggregator?.GetEvent<ProductActivatedEvent>().Subscribe(OnProductActivated);

            CanModify = _SessionPropertiesHandler.CanModifySession;
            // Runs again now that the floor and MPO curves are loaded, narrowing the levels
            // allowed at the starting frequency.
            UpdateDecibelOptionsBasedOnFrequency();
            IsInitialized = true;
        }

        /// <summary>
        /// The connection is read first because SetAudiogramValues builds curves only for a
        /// connected device. OnProductActivated repeats the same sequence.
        /// </summary>
        private void InitializeProduct()
        {
            CheckIfProductIsConnected();
            InitializeToFittingType();
            InitializeAudiograms();
        }

        private void InitializeToFittingType()
        {
            IsCrosFitting = IsSessionCrosFitting();
            IsTxSide = _CrosBiCrosHandler.IsTxSide(Side);
        }
        /// <summary>
        /// During auto-fit, a session counts as CROS only when it is binaural with a forced
        /// transmitter side. Otherwise the session's fitting type decides.
        /// </summary>
        private bool IsSessionCrosFitting()
        {
            if (_SessionPropertiesHandler.IsInAutoFit)
            {
                return IsForcedCrosFitting();
            }

            return _SessionPropertiesHandler.FittingType == FittingTypes.CROS;
        }

        private bool IsForcedCrosFitting()
        {
            if (!_SessionPropertiesHandler.IsBinaural)
            { 
                return false;
            }

            return _CrosBiCrosHandler.IsCrosWithForcedTxSide();
        }

        private void CheckIfProductIsConnected()
        {
            // Both the device information and the active product are required. The side counts as
            // connected when the product reports it or the connection handler lists this side, and
            // either source supports in-situ.
            var deviceData = _ConnectionHandler.GetProductFromDeviceInformation(Side);
            var ap = _SessionPropertiesHandler.GetActiveProduct(Side);
            if (ap != null && deviceData != null)
            {
                IsDeviceConnected = (ap.IsConnected || _ConnectionHandler.ConnectedSide.ContainsSide(Side)) && (deviceData.IsInSituSupported || ap.ProductStore.IsInSituSupported);
            }
            else
            {
                IsDeviceConnected = false;
            }
        }
        #endregion

        internal void InitializeAudiograms()
        {
            SetAudiogramValues();
            UpdateCrossHairProperties();
            UpdateEditorPoints();
        }

        /// <summary>
        /// A connected side gets seven curves: new in-situ AC and UCL curves filled from the
        /// session, the conventional AC and UCL curves as the session returns them, the MPO and
        /// floor curves from the in-situ program handler, and the extended-range curve. A
        /// disconnected side gets an empty list, so the point accessors return null and the
        /// intensity limits fall back to their defaults.
        /// </summary>
        private void SetAudiogramValues()
        {
            var curves = new ObservableCollection<ICurve>();

            if (IsDeviceConnected)
            {
                // The in-situ curves are separate objects from the session's curves, which lets
                // DevicesNeedCleaning compare the edited curves against the session ones.
                var inSituCurve = new AudiogramCurve(AudiogramCurveType.AC_insitu);
                inSituCurve.CopyValues(GetAudiogram(AudiogramCurveType.AC_insitu));
                curves.Add(inSituCurve);

                var inSituDiscomfortCurve = new AudiogramCurve(AudiogramCurveType.UCL_insitu);
                inSituDiscomfortCurve.CopyValues(GetAudiogram(AudiogramCurveType.UCL_insitu));
                curves.Add(inSituDiscomfortCurve);

                // GetAudiogram can return null, so the list may hold null entries. The accessors'
                // type patterns pass over them.
                curves.Add(GetAudiogram(AudiogramCurveType.AirConduction));
                curves.Add(GetAudiogram(AudiogramCurveType.UCL));
                curves.Add(GetInSituAudioGram(CurveType.MaximumToneAmplitude));
                curves.Add(GetInSituAudioGram(CurveType.MinimumToneAmplitude));
                curves.Add(new DomainCurve(CurveType.Unknown, _ExtendedRange, default(InputLevel), EXTENDED_RANGE_THRESHOLD));

                _Logger.Log($"InSituAudiometryViewModel.InitializeAudiogramsForSide: {Side} audiograms loaded", Category.Info);
            }

            Audiograms = curves;
            // Handlers are attached to the new in-situ collections after Audiograms has been
            // replaced.
            InitializeAudiogramEventHandlers();
        }

        private void UpdateCrossHairProperties()
        {
            // Rebuilds the crosshair from the current frequency and level, then raises the limit
            // flags that depend on them. Raising IsDecibelAtCeiling and IsDecibelAtFloor lets
            // bindings read getters that can move Decibels.
            CrossPoint = new AudiogramPoint((short)Frequency, (short)Decibels);
            RaisePropertyChanged(nameof(IsFrequencyAtMax));
            RaisePropertyChanged(nameof(IsFrequencyAtMin));
            RaisePropertyChanged(nameof(IsDecibelAtCeiling));
            RaisePropertyChanged(nameof(IsDecibelAtFloor));
            RaisePropertyChanged(nameof(FrequencyLabel));
        }

        /// <summary>
        /// Reports whether either edited in-situ curve differs from the session's in-situ curve by
        /// CURVE_TOLERANCE or more at a frequency both curves hold. For example, a session point at
        /// 40 edited to 50 returns true. A missing session audiogram returns false.
        /// </summary>
        internal bool DevicesNeedCleaning()
        {
            bool devicesNeedCleaning = false;
            bool usRangeChanged = false;

            var session = Side == EarSide.Right ? _SessionPropertiesHandler.RightAudiogram : _SessionPropertiesHandler.LeftAudiogram;
            if ( session != null )
            {
                var ac = Audiograms?.OfType<IAudiogramCurve>().SingleOrDefault(x => x is AudiogramCurve d && d.Type.Equals(AudiogramCurveType.AC_insitu)) as AudiogramCurve;
                var ucl = Audiograms?.OfType<IAudiogramCurve>().SingleOrDefault(x => x is AudiogramCurve d && d.Type.Equals(AudiogramCurveType.UCL_insitu)) as AudiogramCurve;

                if (ac != null)
                {
                    var clinic = GetAudiogram(AudiogramCurveType.AC_insitu) as AudiogramCurve;
                    if (clinic != null)
                    {
                        devicesNeedCleaning = !IsCurveWithinTolerance(ac, clinic, CURVE_TOLERANCE, false);
                    }
                }

                if (ucl != null)
                {
                    var clinic = GetAudiogram(AudiogramCurveType.UCL_insitu) as AudiogramCurve;
                    if (clinic != null)
                    {
                        usRangeChanged = !IsCurveWithinTolerance(ucl, clinic, CURVE_TOLERANCE, false);
                    }
                }
            }

            return devicesNeedCleaning || usRangeChanged;
        }

        private void AddCommands()
        {
            // The command wraps the async OnGuidedModeCommand, which throws for a null parameter.
            GuidedModeCommand = new DelegateCommand<GuideModeCommands?>(p => OnGuidedModeCommand(p).Await());
        }

        /// <summary>
        /// Attaches point listeners and collection handlers to both in-situ curves. Dispose
        /// detaches the same ones.
        /// </summary>
        private void InitializeAudiogramEventHandlers()
        {
            ListenToCurvePointChanged(InSituPoints);
            if (InSituPoints != null)
            {
                InSituPoints.CollectionChanged += InSituPointsCollectionChanged;
            }

            ListenToCurvePointChanged(InSituUCLPoints);
            if (InSituUCLPoints != null)
            {
                InSituUCLPoints.CollectionChanged += InSituUCLPointsCollectionChanged;
            }
        }

        /// <summary>
        /// Any change to the in-situ AC collection marks the parent dirty and moves point listeners
        /// from removed points to added points. It also checks added points for extended range,
        /// moves the crosshair to the last added point, and refreshes every editor row.
        /// </summary>
        private void InSituPointsCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            Parent.IsDirty = true;
            if (e.OldItems != null)
            {
                var points = new ObservableCollection<IPoint>(e.OldItems.OfType<IPoint>());
                StopListeningToCurvePointChanged(points);
            }
            if (e.NewItems != null)
            {
                var points = new ObservableCollection<IPoint>(e.NewItems.OfType<IPoint>());
                ListenToCurvePointChanged(points);
                var maxPoint = points.Max(p => p.Intensity);
                if (maxPoint >= EXTENDED_RANGE_THRESHOLD)
                {
                    ShowExtendedRangeDialog();
                }

                var point = points.LastOrDefault();
                if (point != null)
                {
                    // Setting CrossPoint also moves Frequency and Decibels to the added point.
                    CrossPoint = point;
                }
            }

            UpdateEditorFromCurve(InSituPoints);
            Parent.UpdateCanHandlers();
        }

        /// <summary>
        /// Handles the in-situ UCL collection the same way the AC handler handles its curve.
        /// </summary>
        private void InSituUCLPointsCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        { 
            Parent.IsDirty = true;
            if (e.OldItems != null)
            {
                var points = new ObservableCollection<IPoint>(e.OldItems.OfType<IPoint>());
                StopListeningToCurvePointChanged(points);
            }
            if (e.NewItems != null)
            {
                var points = new ObservableCollection<IPoint>(e.NewItems.OfType<IPoint>());
                ListenToCurvePointChanged(points);
                var maxPoint = points.Max(p => p.Intensity);
                if (maxPoint >= EXTENDED_RANGE_THRESHOLD)
                {
                    ShowExtendedRangeDialog();
                }

                var point = points.LastOrDefault();
                if (point != null)
                {
                    CrossPoint = point;
                }
            }

            UpdateEditorFromCurve(InSituUCLPoints);
            Parent.UpdateCanHandlers();
        }

        /// <summary>
        /// Required means allowed and between Hertz.F1000Hz and Hertz.F4000Hz inclusive, so a
        /// frequency removed from AllowedFrequencies is never required.
        /// </summary>
        private bool IsRequiredFrequency(short frequency)
        {
            return AllowedFrequencies.Contains(frequency) && frequency >= (short)Hertz.F1000Hz && frequency <= (short)Hertz.F4000Hz;
        }

        /// <summary>
        /// True once two in-situ AC points sit on required frequencies. Counting stops at the
        /// second one.
        /// </summary>
        internal bool DoesSideHasRequiredFreqs()
        {
            var sideHasTwoRequiredFreqs = false;
            if (InSituPoints != null)
            {
                var freqCount = 0;
                foreach (var point in InSituPoints)
                {
                    if (IsRequiredFrequency(point.Frequency))
                    {
                        freqCount++;
                    }
                    if (freqCount >= 2)
                    {
                        sideHasTwoRequiredFreqs = true;
                        break;
                    }
                }
            }
            return sideHasTwoRequiredFreqs;
        }

        /// <summary>
        /// Adding the handler twice would make OnCurvePointChanged run twice per change, so callers
        /// pair this with StopListeningToCurvePointChanged.
        /// </summary>
        private void ListenToCurvePointChanged(ObservableCollection<IPoint> curvePoints)
        {
            if (curvePoints != null)
            {
                foreach (var point in curvePoints)
                {
                    if (point is INotifyPropertyChanged npc)
                    {
                        npc.PropertyChanged += OnCurvePointChanged;
                    }
                }
            }
        }

        private void StopListeningToCurvePointChanged(ObservableCollection<IPoint> curvePoints)
        {
            if (curvePoints != null)
            {
                foreach (var point in curvePoints)
                {
                    if (point is INotifyPropertyChanged npc)
                    {
                        npc.PropertyChanged -= OnCurvePointChanged;
                    }
                }
            }
        }

        /// <summary>
        /// Reacts only to Intensity or Frequency changes. It checks for extended range, updates the
        /// matching editor row, refreshes the parent's handlers and moves the crosshair onto the
        /// point.
        /// </summary>
        internal void OnCurvePointChanged(object sender, PropertyChangedEventArgs e)
        {
            // Update EDITOR when the user modifies curve points manually
            if (sender is IPoint point)
            {
                if (e.PropertyName == nameof(IPoint.Intensity) || e.PropertyName == nameof(IPoint.Frequency))
                {
                    if (point.Intensity >= EXTENDED_RANGE_THRESHOLD)
                    {
                        ShowExtendedRangeDialog();
                    }

                    UpdateEditorFromCurvePoint(point);
                    Parent.UpdateCanHandlers();
                    CrossPoint = point;
                }
            }
        }

        /// <summary>
        /// A negative argument means the current frequency. Without a floor curve the result is
        /// double.MinValue, so no lower limit applies.
        /// </summary>
        internal double MinIntensity(short frequency = -1)
        {
            if (frequency < 0)
            {
                frequency = (short)Frequency;
            }
            return GetIntensity(FloorPoints, (short)frequency, double.MinValue);
        }

        /// <summary>
        /// Returns -1 when there are no in-situ AC points.
        /// </summary>
        internal double InSituIntensity(short frequency = -1)
        {
            if (frequency < 0)
            {
                frequency = (short)Frequency;
            }
            return GetIntensity(InSituPoints, (short)frequency, -1);
        }

        /// <summary>
        /// Returns 0 when there are no in-situ UCL points.
        /// </summary>
        internal double InSituUCLIntensity(short frequency = -1)
        {
            if (frequency < 0)
            {
                frequency = (short)Frequency;
            }
            return GetIntensity(InSituUCLPoints, (short)frequency, 0);
        }

        /// <summary>
        /// Without an MPO curve the result is double.MaxValue, so no upper limit applies.
        /// </summary>
        internal double MaxIntensity(short frequency = -1)
        {
            if (frequency < 0)
            {
                frequency = (short)Frequency;
            }

            return GetIntensity(MPOPoints, (short)frequency, double.MaxValue);
        }

        /// <summary>
        /// Assumes the curve is in ascending frequency order. An exact match returns that point's
        /// level, and a frequency above every point takes the last point's level. A frequency below
        /// every point takes the first point's level, and anything in between is interpolated
        /// linearly on log10 of frequency. Points at 1000 with 40 and 2000 with 60 give about 51.7
        /// at 1500. A null or empty curve returns defaultIntensity.
        /// </summary>
        private static double GetIntensity(ObservableCollection<IPoint> curve, short frequency, double defaultIntensity)
        {
            var intensity = defaultIntensity;
            if (curve != null && curve.Any())
            {
                var point = curve.FirstOrDefault(x => x.Frequency == frequency);
                if (point != null)
                {
                    intensity = point.Intensity;
                }
                else
                {
                    var point2 = curve.FirstOrDefault(x => x.Frequency > frequency);
                    if (point2 == null)
                    {
                        intensity = curve.LastOrDefault().Intensity;
                    }
                    else
                    {
                        var point1 = curve.LastOrDefault(x => x.Frequency < frequency);
                        if (point1 == null) // this will happen when Freq is less than the first point of the curve
                        {
                            intensity = point2.Intensity;
                        }
                        else
                        {
                            var x0 = Math.Log10(point1.Frequency);
                            var y0 = point1.Intensity;

                            var x1 = Math.Log10(point2.Frequency);
                            var y1 = point2.Intensity;

                            var x = Math.Log10(frequency);
                            intensity = y0 + ((x - x0) * (y1 - y0) / (x1 - x0));
                        }
                    }
                }
            }
            return intensity;
        }

        /// <summary>
        /// Returns false as soon as one frequency held by both curves differs by threshold or more,
        /// and true otherwise. It also returns true when either curve is null or curve has no
        /// assigned frequencies. With useInterpolation set, every frequency of curve is compared,
        /// reading referenceCurve's indexer even where it has no point.
        /// </summary>
        internal static bool IsCurveWithinTolerance(AudiogramCurve curve, AudiogramCurve referenceCurve, double threshold, bool useInterpolation)
        {
            var isWithinTolerance = false;
            if (curve != null && referenceCurve != null)
            {
                isWithinTolerance = curve.AssignedFrequencies?.Any(freq =>
                {
                    var intensityOutsideTolerance = false;
                    if (useInterpolation || referenceCurve.AssignedFrequencies?.Contains(freq) == true)
                    {
                        intensityOutsideTolerance = Math.Abs(curve[freq] - referenceCurve[freq]) >= threshold;
                    }

                    return intensityOutsideTolerance;
                }) == true;
            }

            return !isWithinTolerance;
        }

        /// <summary>
        /// Writes the selected curve's levels into the editor rows as invariant-culture text and
        /// blanks rows that have no point. Listeners are removed so these writes do not start the
        /// edit timer and flow back into the curve.
        /// </summary>
        private void UpdateEditorFromCurve(ObservableCollection<IPoint> curvePoints)
        {
            StopListeningToFrequencyChanged();
            // Read once before the loop. Rows above _MaxToneFrequency are then shown blank while
            // the curve keeps its point.
            var disable6KFrequency = ShouldDisable6KFrequency();
            switch (SelectedAudiogramCurveType)
            {
                case AudiogramCurveType.AC_insitu:
                    foreach (var frequencyEditor in FrequencyEditor)
                    {
                        var pointDescriptor = curvePoints.FirstOrDefault(x => x.Frequency == frequencyEditor.FrequencyKey);
                        if (pointDescriptor != null)
                        {
                            frequencyEditor.IntensityInSitu = pointDescriptor.Intensity.ToString(CultureInfo.InvariantCulture);
                            
                            // Set 6k values to null when we want to disable 6k frequency and the frequency under inspection is a 6k frequency
                            if ( disable6KFrequency && frequencyEditor.FrequencyKey > _MaxToneFrequency )
                            {
                                frequencyEditor.IntensityInSitu = string.Empty;
                            }
                        }
                        else
                        {
                            frequencyEditor.IntensityInSitu = string.Empty;
                        }
                    }
                    break;
                case AudiogramCurveType.UCL_insitu:
                    foreach (var frequencyEditor in FrequencyEditor)
                    {
                        var pointDescriptor = curvePoints.FirstOrDefault(x => x.Frequency == frequencyEditor.FrequencyKey);
                        if (pointDescriptor != null)
                        {
                            frequencyEditor.UncomfortableInSitu = pointDescriptor.Intensity.ToString(CultureInfo.InvariantCulture);

                            // Set 6k values to null when we want to disable 6k frequency and the frequency under inspection is a 6k frequency
                            if ( disable6KFrequency && frequencyEditor.FrequencyKey > _MaxToneFrequency )
                            {
                                frequencyEditor.UncomfortableInSitu = string.Empty;
                            }
                        }
                        else
                        {
                            frequencyEditor.UncomfortableInSitu = string.Empty;
                        }
                    }
                    break;
            }
            ListenToFrequencyChanged();
        }

        /// <summary>
        /// Updates only the row for the point's frequency, with the level rounded to 5, so a point
        /// dragged to 47 shows 45. A point with no matching row changes nothing.
        /// </summary>
        private void UpdateEditorFromCurvePoint(IPoint point)
        {
            if (point == null)
            {
                _Logger.Log("InSituSideViewModel.UpdateEditorFromCurvePoint: point is null", Category.Exception);
                return;
            }

            var fe = FrequencyEditor.FirstOrDefault(x => x.FrequencyKey == point.Frequency);
            if (fe != null)
            {
                Parent.IsDirty = true;
                var value = RoundValueTo5(point.Intensity);
                StopListeningToFrequencyChanged();
                switch (SelectedAudiogramCurveType)
                {
                    case AudiogramCurveType.AC_insitu:
                        fe.IntensityInSitu = value.ToString(CultureInfo.InvariantCulture);
                        break;
                    case AudiogramCurveType.UCL_insitu:
                        fe.UncomfortableInSitu = value.ToString(CultureInfo.InvariantCulture);
                        break;
                }
                ListenToFrequencyChanged();
            }
        }

        /// <summary>
        /// Passes each row the floor and MPO at its frequency through SetRange, then fills its text
        /// from the four session-derived curves. Only the in-situ AC text is blanked when its point
        /// is missing; the other three keep their earlier text.
        /// </summary>
        private void UpdateEditorPoints()
        {
            foreach (var item in FrequencyEditor)
            {
                var minIntensity = (int)Math.Round(MinIntensity(item.FrequencyKey));
                var maxIntensity = (int)Math.Round(MaxIntensity(item.FrequencyKey));
                item.SetRange(minIntensity, maxIntensity);

                // Initialization for ConventionalAirConduction values
                var point = ConventionalPoints?.FirstOrDefault(x => x.Frequency == item.FrequencyKey);
                if (point != null)
                {
                    item.IntensityConventional = point.Intensity.ToString(CultureInfo.InvariantCulture);
                }

                // Initialization for UncomfortableConventional values
                point = UncomfortablePoints?.FirstOrDefault(x => x.Frequency == item.FrequencyKey);
                if (point != null)
                {
                    item.UncomfortableConventional = point.Intensity.ToString(CultureInfo.InvariantCulture);
                }

                // Initialization for InSituAirConduction values
                point = InSituPoints?.FirstOrDefault(x => x.Frequency == item.FrequencyKey);
                if (point != null)
                {
                    item.IntensityInSitu = point.Intensity.ToString(CultureInfo.InvariantCulture);
                }
                else
                {
                    item.IntensityInSitu = string.Empty;
                }

                // Initialization for UncomfortableInSitu values
                point = InSituUCLPoints?.FirstOrDefault(x => x.Frequency == item.FrequencyKey);
                if (point != null)
                {
                    item.UncomfortableInSitu = point.Intensity.ToString(CultureInfo.InvariantCulture);
                }
            }
        }

        private void ListenToFrequencyChanged()
        {
            if (FrequencyEditor != null)
            {
                // Detaches first, so repeated calls leave exactly one handler per row.
                StopListeningToFrequencyChanged();
                foreach (var item in FrequencyEditor)
                {
                    if (item != null)
                    {
                        item.PropertyChanged += OnFrequencyChanged;
                    }
                }
            }
        }

        private void StopListeningToFrequencyChanged()
        {
            if (FrequencyEditor != null)
            {
                foreach (var item in FrequencyEditor)
                {
                    if (item != null)
                    {
                        item.PropertyChanged -= OnFrequencyChanged;
                    }
                }
            }
        }

        private void OnFrequencyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Restarts the debounce on every row change and records the row. Before construction
            // finishes, or after Dispose, the change is dropped.
            EditTimer.Stop();
            if (!IsInitialized)
            {
                return;
            }
            EditTimer.Start();
            FrequencyEdited = sender as FrequencyEditorItem;
        }

        #region Dialog Handlers

        public bool DialogShown { get; set; }

        /// <summary>
        /// Works in manual mode only. It steps back through FrequencyOptions and wraps from the
        /// first entry to the last. A frequency not in the list gives index -2, which also wraps to
        /// the last entry.
        /// </summary>
        public void PrevFrequency()
        {
            if (IsManualMode == false)
            {
                return;
            }

            var index = FrequencyOptions.IndexOf(Frequency) - 1;
            if (index < 0)
            {
                index = FrequencyOptions.Count - 1;
            }
            Frequency = FrequencyOptions[index];
        }

        /// <summary>
        /// Steps forward and wraps to the first entry. A frequency not in the list gives index 0,
        /// the first entry.
        /// </summary>
        public void NextFrequency()
        {
            if (IsManualMode == false)
            {
                return;
            }

            var index = FrequencyOptions.IndexOf(Frequency) + 1;
            if (index >= FrequencyOptions.Count)
            {
                index = 0;
            }
            Frequency = FrequencyOptions[index];
        }

        /// <summary>
        /// Works in manual mode only and stops at the floor, where the IsDecibelAtFloor check may
        /// raise Decibels. Otherwise it steps one option down, never below the first.
        /// </summary>
        public void PrevDecible()
        {
            if (IsManualMode == false || IsDecibelAtFloor)
            {
                return;
            }

            var index = DecibelOptions.IndexOf(Decibels) - 1;
            if (index < 0)
            {
                index = 0;
            }
            Decibels = DecibelOptions[index];
        }

        /// <summary>
        /// Steps one option up, clamped at the last, and passes the new level through
        /// GuardExtendedRange. Stepping to 100 or above therefore asks first, and a declined dialog
        /// gives 95, which is then clamped to the options.
        /// </summary>
        public async Task NextDecible()
        {
            if (IsManualMode == false || IsDecibelAtCeiling)
            {
                return;
            }

            var index = DecibelOptions.IndexOf(Decibels) + 1;
            if (index >= DecibelOptions.Count)
            {
                index = DecibelOptions.Count - 1;
            }

            var intensity = await GuardExtendedRange((short) DecibelOptions[index]);

            Decibels = Value2Decibels(intensity);
        }

        /// <summary>
        /// A negative argument means the current Decibels. Levels of 100 or more need the dialog's
        /// acceptance, and when declined the level becomes SAFE_INTENSITY_LEVEL. Lower levels pass
        /// through unchanged.
        /// </summary>
        internal async Task<double> GuardExtendedRange(double intensity = -1)
        {
            if (intensity < 0)
            {
                intensity = (short) Decibels;
            }
            var isExtendedRange = intensity >= EXTENDED_RANGE_THRESHOLD;

            if (isExtendedRange && await DoDisplayExtendedRangeDialog() == false) // User cancelled
            {
                intensity = (short) SAFE_INTENSITY_LEVEL;
            }

            return intensity;
        }

        /// <summary>
        /// Shows the dialog only while the risk has not been acknowledged; otherwise it returns the
        /// stored acceptance. The dialog edits the parent passed as context, and acceptance is read
        /// from that parent after the dialog closes, not from the returned dialog result. Without a
        /// dialog service the call completes at once with a None result.
        /// </summary>
        private async Task<bool> DoDisplayExtendedRangeDialog()
        {
            if (!IsExtendedRiskAcknowledged)
            {
				var dialogContext = new ModalDialogContext() { Context = Parent };
				var dialogParameters = new DialogParameters
				{
					{ "Title", GetString(StringIDs.ExtendedRange) },
					{ "DialogContext", dialogContext }
				};
				var result = await (CyveZoDialogService?.ShowDialogAsync("DialogExtendedRange", dialogParameters) ?? Task.FromResult<IDialogResult>(new DialogResult(ButtonResult.None)));

    			WasExtendedRangeAccepted = ((dialogContext.Context as InSituAudiometryViewModel)?.WasExtendedRangeAccepted == true);

				SetInSituFocus?.Invoke();
            }
            return WasExtendedRangeAccepted;
        }

        /// <summary>
        /// Queues the dialog on the dispatcher. If the dialog is not accepted, levels are reset to
        /// the safe level: on both sides through the parent when both hold extended-range levels,
        /// otherwise on this side only. The once-for-both flag is then cleared, so a later extended
        /// level can show the dialog again.
        /// </summary>
        private Task DisplayExtendedRangeDialog()
        {
            return Dispatcher.BeginInvoke(() =>
            {
                DoDisplayExtendedRangeDialog().Await(() =>
                {
                    if (!WasExtendedRangeAccepted )
                    {
                        if ( Parent.BothSidesHaveExtendedRangeIntensity )
                        {
                            Parent.ResetBothSidesIntensities();
                        }
                        else
                        {
                            ResetIntensities(SAFE_INTENSITY_LEVEL);
                        }
                    }
                    Parent.DisplayExtendedRangeDialogOnceForBothSides = false;
                });
            });
        }
        #endregion

        /// <summary>
        /// A null command throws. Otherwise the parent first stops its running guided command for
        /// this value, and then guided mode handles it.
        /// </summary>
        internal async Task OnGuidedModeCommand(GuideModeCommands? arg)
        {
            if (arg == null)
            {
                throw new ArgumentNullException(nameof(arg));
            }

            await (Parent?.StopGuidedModeCommandAsync(arg.Value) ?? Task.CompletedTask);
            await GuidedModeViewModel.OnGuidedModeCommand(arg.Value);
        }

        #region Disposing

        /// <summary>
        /// Detaches every handler attached by InitializeAudiogramEventHandlers and by the
        /// constructor's subscriptions. It also clears IsInitialized so that late editor changes
        /// are ignored.
        /// </summary>
        public override void Dispose()
        {
            StopListeningToCurvePointChanged(InSituPoints);
            StopListeningToCurvePointChanged(InSituUCLPoints);
            if (InSituPoints != null)
            {
                InSituPoints.CollectionChanged -= InSituPointsCollectionChanged;
            }

            if (InSituUCLPoints != null)
            {
                InSituUCLPoints.CollectionChanged -= InSituUCLPointsCollectionChanged;
            }

            _EventAggregator?.GetEvent<SessionAudiogramChangedEvent>().Unsubscribe(OnSessionAudiogramChanged);
            _EventAggregator?.GetEvent<ReceiverConnectionStatusChangedEvent>().Unsubscribe(OnReceiverConnectionStatusChanged);
            _EventAggregator?.GetEvent<ProductActivatedEvent>().Unsubscribe(OnProductActivated);

            IsInitialized = false;

            base.Dispose();
        }

        #endregion

        #region Static Sting ids

        /// <summary>
        /// Keys registered with AddStrings in the constructor and passed to GetString. Several
        /// names share one value and so resolve to the same text.
        /// </summary>
        internal static class StringIDs
        {
            public const string RightEarSelected = "9644";
            public const string LeftEarSelected = "9645";
            public const string SelectRightEar = "9646";
            public const string SelectLeftEar = "9647";

            public const string InSituUCL = "7781";

            public const string InSituACToolTip = "5869";
            public const string Testing = "5879";
            public const string Mark = "5758";
            public const string MarkEnter = "5883";
            public const string MarkResponse = "6273";
            public const string NoResponse = "6012";
            public const string RemovePoint = "6275";
            public const string RemoveAllPoints = "6276";

            public const string FrequencyTitle = "2836";
            public const string DecibleTitle = "9893";

            public const string InSituTitle = "5869";

            public const string RightInstrument = "7560";
            public const string LeftInstrument = "7561";

            public const string LimitDueToNoise = "5874";
            public const string UntestableRegion = "5946";
            public const string ShowKeyboardShortcuts = "5761";

            public const string Volume = "1538";

            public const string Close = "2874";
            public const string Save = "2184";
            public const string AudiogramChangesSaved = "9235";
            public const string RequiredFreqMustBeEntered = "9594";
            public const string SaveAudiogram = "5015";
            public const string ApplyToFitting = "7545";

            public const string AutoFit = "2165";

            public const string AutoFitAcceptanceManager = "8977";

            public const string ConventionalAudiogram = "5834";
            public const string SessionAudiogram = "11397";

            public const string SpeechBanana = "226";
            public const string SpeechBananaTooltip = "226";
            public const string Phonemes = "227";
            public const string FamiliarSounds = "229";

            public const string TalkOver = "5751";
            public const string TalkOverALT = "5884";
            public const string Tone = "5757";
            public const string ToneSpace = "5882";
            public const string Skip = "8875";
            public const string SkipGT = "10989";
            public const string Heard = "7515";
            public const string HeardEnter = "7516";
            public const string Missed = "7517";
            public const string MissedShift = "7518";

            public const string RequiredFrequencies = "7523";
            public const string TalkToPatient = "9217";
            public const string ResetFittingData = "9258";
            public const string TalkOverModeEnabled = "9218";
            public const string TalkOverModeDisabled = "9219";
            public const string SkipToNextFrequency = "9220";
            public const string FreqHeardMissedCount = "9221";
            public const string TestMode = "9677";

            public const string Guided = "7521";
            public const string Manual = "7522";

            public const string GuidedMode = "5753";
            public const string ManualMode = "5752";
            public const string Thresholds = "5932";
            public const string UCL = "6998";

            public const string AudiogramChangeSaved = "9235";

            public const string ExtendedRange = "5860";
            public const string InstWarning = "5866";
            public const string InstCleanWarning = "5891";
            public const string MaskingRecommended = "5863";
            public const string MaskingIndicated = "5892";
            public const string MaskingTestingRecommended = "5864";
            public const string UnsavedChanges = "5868";

            public const string MoveUp = "5763";
            public const string MoveDown = "5764";
            public const string Previous = "5769";
            public const string Next = "5767";
            public const string Continue = "7575";

            public const string ImportACPoint = "9847";

            public const string WarningFor6K = "10113";
        }

        #endregion
    }
}
