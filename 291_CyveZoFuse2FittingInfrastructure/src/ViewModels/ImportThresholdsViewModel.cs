/*
 * Runs a modal dialog in which the user picks, for each ear, which stored threshold curve to
 * import, and then writes the chosen points back into the dialog context. Initialize reads the
 * modal context and the session handler. It builds a list of named audiogram options for each
 * available ear and selects the first option. Each selection refreshes the plotted curves and
 * starred frequencies and re-queries the import command's CanExecute. ImportAndFit records either
 * the session audiogram choice or a merge of the selected curve with the current in-situ points,
 * and then asks to close. A connection status change also closes the dialog, and Dispose drops
 * that subscription.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Prism.Commands;
using Prism.Events;
using Prism.Services.Dialogs;
using CyveZo.Fuse2.FittingFrameWorkAPI;
using CyveZo.Fuse2.Domain.Interfaces;
using CyveZo.Fuse2.FittingInfrastructure.Models;
using CyveZo.Fuse2.UICommon;
using CyveZo.Fuse3.Dialogs.Interfaces;
using CyveZo.Fuse3.DomainSupport;
using CyveZo.Fuse3.FittingFrameworkAPI.Interfaces;
using CyveZo.Fuse3.Logging.Interfaces;
using CyveZo.Fuse3.Shared.Common;
using CyveZo.Fuse2.StringService.Interfaces;
using CyveZo.XPlatform.Common;
using CyveZo.XPlatform.Curves;
using CyveZo.XPlatform.Logging.Interfaces;

namespace CyveZo.Fuse2.FittingInfrastructure.ViewModels
{
    public class ImportThresholdsViewModel : BaseViewModel
    {
        /// <summary>
        /// Runtime string IDs registered through AddStrings and resolved with GetString; only some
        /// of them are read directly in this class.
        /// </summary>
        internal class RunTimeStringIDs
        {
            public const string ImportThreshHolds = "5849";
            public const string RightInstrument = "7569";
            public const string LeftInstrument = "7570";
            public const string NoneInSitu = "5852";
            public const string PreviousInSitu = "10890";
            public const string CurrentInSitu = "5854";
            public const string ConventionalAudiogram = "5847";
            public const string SessionAudiogram = "11397";
            public const string ThresholdsBeingImportedText = "5850";
            public const string ImportAndFit = "5851";
            public const string Cancel = "7726";
            public const string FrequencyTitle = "2836";
            public const string DecibleTitle = "9893";
            public const string Continue = "4135";
            public const string InsituAudiogram = "9875";
        }

        /// <summary>
        /// Pairs used in place of the runtime IDs when IsInDesignMode is true, so the designer has
        /// readable text without the string service.
        /// </summary>
        internal class DesignTimeStringIDs
        {
            public static readonly Tuple<string, ObjectName> ImportThreshHolds = new Tuple<string, ObjectName>("ImportThreshHolds", new ObjectName(-1L, "ImportThreshHolds"));
            public static readonly Tuple<string, ObjectName> RightEarText = new Tuple<string, ObjectName>("RightEarText", new ObjectName(-1L, "RightEarText"));
            public static readonly Tuple<string, ObjectName> LeftEarText = new Tuple<string, ObjectName>("LeftEarText", new ObjectName(-1L, "LeftEarText"));
            public static readonly Tuple<string, ObjectName> ThresholdsBeingImportedText = new Tuple<string, ObjectName>("ThresholdsBeingImportedText", new ObjectName(-1L, "ThresholdsBeingImportedText"));
            public static readonly Tuple<string, ObjectName> ImportAndFit = new Tuple<string, ObjectName>("ImportAndFit", new ObjectName(-1L, "ImportAndFit"));
            public static readonly Tuple<string, ObjectName> Cancel = new Tuple<string, ObjectName>("Cancel", new ObjectName(-1L, "Cancel"));
            public static readonly Tuple<string, ObjectName> FrequencyTitle = new Tuple<string, ObjectName>("Frequency (Hz)", new ObjectName(-1L, "Frequency (Hz)"));
            public static readonly Tuple<string, ObjectName> DecibleTitle = new Tuple<string, ObjectName>("Intensity (dB)", new ObjectName(-1L, "Intensity (dB)"));

        }

        /// <summary>
        /// Shared threshold: an importable curve needs at least this many points at required
        /// frequencies, or this many non-NaN intensities for a conventional curve.
        /// </summary>
        private const int MinimumAudiogramPoints = 2;

        private readonly IEventAggregator _EventAggregator;
        private readonly IFittingAPISessionPropertiesHandler _SessionHandler;
        private readonly ICyveZoLogger _Logger;

        /// <summary>
        /// Holds the DialogContext cast so later reads skip the type test.
        /// </summary>
        private ModalDialogContext _ModalDialogContext;

        private ModalDialogContext ModalDialogContext
        {
            get
            {
                // The cast result is only kept once it is non-null; if DialogContext is not yet a
                // ModalDialogContext, the cast is retried on the next access.
                _ModalDialogContext ??= DialogContext as ModalDialogContext;
                return _ModalDialogContext;
            }
        }

        private ObservableCollection<NamedAudiogram> _RightNamedAudiograms;
        private ObservableCollection<NamedAudiogram> _LeftNamedAudiograms;
        private bool _IsRightImportAudiogramEnabled;
        private bool _IsLeftImportAudiogramEnabled;
        private NamedAudiogram _RightNamedAudiogramSelected;
        private NamedAudiogram _LeftNamedAudiogramSelected;

        private ObservableCollection<ICurve> _RightCurrentInSituCurve;
        private ObservableCollection<ICurve> _LeftCurrentInSituCurve;
        private ObservableCollection<ICurve> _RightAudiogramCurves;
        private ObservableCollection<ICurve> _LeftAudiogramCurves;

        private ObservableCollection<IPoint> _CurrentRightInSituPoints = new();
        private ObservableCollection<IPoint> _CurrentLeftInSituPoints = new();
        private bool _IsInExpressMode;
        private ObservableCollection<short> _RightStarredFrequencies;
        private ObservableCollection<short> _LeftStarredFrequencies;
        private bool _IsAudiogramSelectMode;
        private bool _isRightDeviceAvailable;
        private bool _isLeftDeviceAvailable;

        enum AudiogramIndex
        {
            CurrentInSitu = 0,
            ConventionalAudiogram = 1,
            PreviousInSitu = 2
        }

        /// <summary>
        /// Falls back to CurveConstants.AudiogramFrequencies when there is no modal context or when
        /// the context supplies a null list.
        /// </summary>
        private short[] AllowedFrequences => ModalDialogContext?.AllowedFrequences ?? CurveConstants.AudiogramFrequencies;

        /// <summary>
        /// Created lazily on first read, so callers never see null; InitializeAudiograms appends to
        /// these lists.
        /// </summary>
        public ObservableCollection<NamedAudiogram> RightNamedAudiograms => _RightNamedAudiograms ??= new ObservableCollection<NamedAudiogram>();
        public ObservableCollection<NamedAudiogram> LeftNamedAudiograms => _LeftNamedAudiograms ??= new ObservableCollection<NamedAudiogram>();

        public bool IsRightImportAudiogramEnabled
        {
            get => _IsRightImportAudiogramEnabled;
            set
            {
                SetProperty(ref _IsRightImportAudiogramEnabled, value);
            }
        }
        public bool IsLeftImportAudiogramEnabled
        {
            get => _IsLeftImportAudiogramEnabled;
            set
            {
                SetProperty(ref _IsLeftImportAudiogramEnabled, value);
            }
        }

        /// <summary>
        /// The field is assigned inside SetProperty before the body runs, so
        /// StarImportedFrequencies (through ReplaceMissingPoints) already sees the new selection. A
        /// null value clears the plotted curves.
        /// </summary>
        public NamedAudiogram RightNamedAudiogramSelected
        {
            get => _RightNamedAudiogramSelected;
            set
            {
                if (SetProperty(ref _RightNamedAudiogramSelected, value))
                {
                    RightAudiogramCurves = value?.AudiogramCurves;
                    RightStarredFrequencies = StarImportedFrequencies(EarSide.Right);
                    // CanImportCurrentSelection depends on the selected curve, so the command must
                    // re-query it after every selection change.
                    ImportAndFitCommand?.RaiseCanExecuteChanged();
                }
            }
        }

        /// <summary>
        /// Mirror of the right-ear setter; the same ordering applies.
        /// </summary>
        public NamedAudiogram LeftNamedAudiogramSelected
        {
            get => _LeftNamedAudiogramSelected;
            set
            {
                if (SetProperty(ref _LeftNamedAudiogramSelected, value))
                {
                    LeftAudiogramCurves = value?.AudiogramCurves;
                    LeftStarredFrequencies = StarImportedFrequencies(EarSide.Left);
                    ImportAndFitCommand?.RaiseCanExecuteChanged();
                }
            }
        }
        /// <summary>
        /// Returns null in select or express mode, which leaves no frequencies starred. Otherwise
        /// it builds the merged curve and stars each frequency whose point is not in the current
        /// set. Example: current holds points at 1000 and 2000 Hz and the selection adds 500 Hz.
        /// The merged curve reuses the two current point objects, so only 500 is starred.
        /// </summary>
        private ObservableCollection<short> StarImportedFrequencies(EarSide side) // Find the intersect of the imported audiogram and the current, then take the difference imported-current as the starring frequencies
        {
            if (IsAudiogramSelectMode || IsInExpressMode) return null;
            IAudiogramCurve importedAG = ReplaceMissingPoints(side);
            var currentPoints = ((side == EarSide.Right) ?  CurrentRightInSituPoints : CurrentLeftInSituPoints);
            var tempCollection = new ObservableCollection<short>();
            // Contains uses the default equality of IPoint, so points that ReplaceMissingPoints
            // copied straight from the current collection match as the same instances.
            foreach (var point in importedAG.CurvePoints.Where(x => !currentPoints.Contains(x))) tempCollection.Add(point.Frequency);
            return tempCollection;

        }

        public ObservableCollection<ICurve> RightCurrentInSituCurve
        {
            get => _RightCurrentInSituCurve;
            set
            {
                SetProperty(ref _RightCurrentInSituCurve, value);
            }
        }

        public ObservableCollection<ICurve> LeftCurrentInSituCurve
        {
            get => _LeftCurrentInSituCurve;
            set
            {
                SetProperty(ref _LeftCurrentInSituCurve, value);
            }
        }

        public ObservableCollection<ICurve> RightAudiogramCurves
        {
            get => _RightAudiogramCurves;
            set
            {
                SetProperty(ref _RightAudiogramCurves, value);
            }
        }

        public ObservableCollection<ICurve> LeftAudiogramCurves
        {
            get => _LeftAudiogramCurves;
            set
            {
                SetProperty(ref _LeftAudiogramCurves, value);
            }
        }

        /// <summary>
        /// An ear with no active product counts as importable. In select or express mode only ears
        /// whose device is available are checked, and the result is false when neither ear is
        /// available. Example: express mode with only the right device available and no right
        /// product gives rightOk true, so the result is true. In the other mode both ears must
        /// pass.
        /// </summary>
        public bool CanImportCurrentSelection()
        {
            bool result = false;

            bool rightOk = _SessionHandler.RightActiveProduct is null || CanImportCurrentAudiogram(EarSide.Right);
            bool leftOk = _SessionHandler.LeftActiveProduct is null || CanImportCurrentAudiogram(EarSide.Left);

            if (IsAudiogramSelectMode || IsInExpressMode)
            {
                if (IsRightDeviceAvailable && IsLeftDeviceAvailable)
                {
                    result = rightOk && leftOk;
                }
                else if (IsRightDeviceAvailable)
                {
                    result = rightOk;
                }
                else if (IsLeftDeviceAvailable)
                {
                    result = leftOk;
                }
            }
            else
            {
                result = rightOk && leftOk;
            }

            return result;
        }

        /// <summary>
        /// Setting new points also wraps them in a fresh single-curve collection built over the
        /// allowed frequencies. The chart binding then gets a replaced RightCurrentInSituCurve
        /// instead of an in-place edit.
        /// </summary>
        public ObservableCollection<IPoint> CurrentRightInSituPoints
        {
            get => _CurrentRightInSituPoints;
            internal set
            {
                if(SetProperty(ref _CurrentRightInSituPoints, value))
                {
                    var curve = new AudiogramCurve(AudiogramCurveType.AC_insitu, AllowedFrequences, double.NaN)
                    {
                        CurvePoints = value
                    };

                    var virtualCurve = new ObservableCollection<ICurve>();
                    virtualCurve.Add(curve);

                    RightCurrentInSituCurve = virtualCurve;
                }
            }
        }

        /// <summary>
        /// Left-ear counterpart of CurrentRightInSituPoints, with the same rebuild of the
        /// single-curve collection on change.
        /// </summary>
        public ObservableCollection<IPoint> CurrentLeftInSituPoints
        {
            get => _CurrentLeftInSituPoints;
            internal set
            {
                if(SetProperty(ref _CurrentLeftInSituPoints, value))
                {
                    var curve = new AudiogramCurve(AudiogramCurveType.AC_insitu, AllowedFrequences, double.NaN)
                    {
                        CurvePoints = value
                    };

                    var virtualCurve = new ObservableCollection<ICurve>();
                    virtualCurve.Add(curve);

                    LeftCurrentInSituCurve = virtualCurve;
                }
            }
        }

        public bool IsInExpressMode
        {
            get => _IsInExpressMode;
            set
            {
                if (SetProperty(ref _IsInExpressMode, value))
                {
                    RaisePropertyChanged(nameof(ShowImportedThresholds));
                }
            }

        }

        /// <summary>
        /// Depends only on IsAudiogramSelectMode; both mode setters raise its change notification.
        /// </summary>
        public bool ShowImportedThresholds
        {
            get => !IsAudiogramSelectMode;
        }

        public ObservableCollection<short> RightStarredFrequencies
        {
            get => _RightStarredFrequencies;
            set => SetProperty(ref _RightStarredFrequencies, value);
        }

        public ObservableCollection<short> LeftStarredFrequencies
        {
            get => _LeftStarredFrequencies;
            set => SetProperty(ref _LeftStarredFrequencies, value);
        }

        public bool IsAudiogramSelectMode
        {
            get => _IsAudiogramSelectMode;
            set
            {
                if (SetProperty(ref _IsAudiogramSelectMode, value))
                {
                    RaisePropertyChanged(nameof(ShowImportedThresholds));
                }
            }
        }

        public bool IsRightDeviceAvailable
        {
            get => _isRightDeviceAvailable;
            set
            {
                SetProperty(ref _isRightDeviceAvailable, value);
            }
        }

        public bool IsLeftDeviceAvailable
        {
            get => _isLeftDeviceAvailable;
            set
            {
                SetProperty(ref _isLeftDeviceAvailable, value);
            }
        }

        public ICommand CloseInteractionCommand { get; private set; }

        public DelegateCommand ImportAndFitCommand { get; }

        /// <summary>
        /// The string table is chosen by design mode before the commands are built. ImportAndFit is
        /// gated by CanImportCurrentSelection, so the button state follows the selected audiograms.
        /// </summary>
        public ImportThresholdsViewModel(
          ICyveZoDialogService cyvezoDialogService,
          IStringServiceManager stringService,
          IFittingAPISessionPropertiesHandler sessionPropertiesHandler,
          IEventAggregator eventAggregator,
          ICyveZoLogger logger)
          : base(stringService, cyvezoDialogService)
        {
            _Logger = logger;
            _SessionHandler = sessionPropertiesHandler;
            _EventAggregator = eventAggregator;

            AddStrings(IsInDesignMode ? typeof(DesignTimeStringIDs) : typeof(RunTimeStringIDs));

            CloseInteractionCommand = new DelegateCommand(() => CloseInteraction().Await());
            ImportAndFitCommand = new DelegateCommand(() => ImportAndFit().Await(), CanImportCurrentSelection);
            _Logger.Log("ImportThresholdsViewModel created", Category.Debug);
        }

        /// <summary>
        /// Express mode is set first because IsDeviceAvailable reads it. At that point
        /// IsAudiogramSelectMode still holds its earlier value, but express mode alone satisfies
        /// that condition. The context points must be assigned before InitializeAudiograms, which
        /// reads them to offer the current in-situ option.
        /// </summary>
        public override void Initialize()
        {
            base.Initialize();

            IsInExpressMode = true;
            // Every connection change then closes the dialog; Dispose removes this handler.
            _EventAggregator.GetEvent<ConnectionStatusChangedEvent>()?.Subscribe(OnConnectionStatusChanged);

            IsRightDeviceAvailable = IsDeviceAvailable(EarSide.Right);
            IsLeftDeviceAvailable = IsDeviceAvailable(EarSide.Left);

            if (DialogContext is ModalDialogContext context)
            {
                if (context.RightCollection != null)
                {
                    CurrentRightInSituPoints = context.RightCollection;
                }
                if (context.LeftCollection != null)
                {
                    CurrentLeftInSituPoints = context.LeftCollection;
                }
                // Set before InitializeAudiograms because that method uses the mode to decide
                // which options to add and how to label the stored in-situ curve.
                IsAudiogramSelectMode = context.IsAudiogramSelectMode;
            }

            if (IsRightDeviceAvailable)
            {
                InitializeAudiograms(EarSide.Right);
            }
            if (IsLeftDeviceAvailable)
            {
                InitializeAudiograms(EarSide.Left);
            }
            // Recomputed once both ears are loaded, since the earlier selection setters may have
            // run while only one ear was populated.
            ImportAndFitCommand.RaiseCanExecuteChanged();
        }

        public override void Dispose()
        {
            _EventAggregator.GetEvent<ConnectionStatusChangedEvent>()?.Unsubscribe(OnConnectionStatusChanged);
            base.Dispose();
        }


        /// <summary>
        /// True only when the session holds an audiogram for the side and either a product is
        /// active or select or express mode is on. In addition, the conventional AC curve must have
        /// assigned frequencies or the active product must support in-situ.
        /// </summary>
        private bool IsDeviceAvailable(EarSide side)
        {
            bool result = false;
            var activeProduct = (side == EarSide.Left) ? _SessionHandler?.LeftActiveProduct : _SessionHandler.RightActiveProduct;
            var audiogram = (side == EarSide.Left) ? _SessionHandler?.LeftAudiogram : _SessionHandler.RightAudiogram;
            if (audiogram is not null)
            {
                if( activeProduct is not null || IsAudiogramSelectMode || IsInExpressMode)
                {
                    result = (GetAudiogram(side, AudiogramCurveType.AirConduction)?.AssignedFrequencies?.Any() == true || activeProduct?.ProductStore?.IsInSituSupported == true);
                }
                
            }
            return result;
        }

        /// <summary>
        /// Options are appended in a fixed order: the current in-situ points (express mode outside
        /// select mode, when points exist), then the session's conventional curve, then the stored
        /// in-situ curve. The first one becomes the default selection. Each call appends, so it is
        /// meant to run once per side.
        /// </summary>
        private void InitializeAudiograms(EarSide side)
        {
            var named = (side == EarSide.Right) ? RightNamedAudiograms : LeftNamedAudiograms;

            if (IsInExpressMode && !IsAudiogramSelectMode)
            {
                var virtualPoints = side == EarSide.Right ? CurrentRightInSituPoints : CurrentLeftInSituPoints;
                if (virtualPoints is not null && virtualPoints.Any())
                {
                    var virtualCurve = new AudiogramCurve(AudiogramCurveType.AC_insitu);
                    virtualCurve.CurvePoints = virtualPoints;
                    named.Add(new NamedAudiogram { ImportOptionName = GetString(RunTimeStringIDs.NoneInSitu), AudiogramCurves = new ObservableCollection<ICurve> { virtualCurve }, IsCurrentInSitu = true });
                }
            }


            var conventionalAudiogram = GetAudiogram(side, AudiogramCurveType.AirConduction);
            if (conventionalAudiogram?.AssignedFrequencies?.Any() == true)
            {
                named.Add(new NamedAudiogram { ImportOptionName = GetString(RunTimeStringIDs.SessionAudiogram), AudiogramCurves = new ObservableCollection<ICurve> { conventionalAudiogram }, IsConventionalAudiogram = true });
            }

            // The same stored in-situ curve is labelled as current in select mode and as previous
            // otherwise.
            var modeString = IsAudiogramSelectMode ? RunTimeStringIDs.CurrentInSitu : RunTimeStringIDs.PreviousInSitu;
            var audiogramInSitu = GetAudiogram(side, AudiogramCurveType.AC_insitu);
            if (audiogramInSitu?.AssignedFrequencies?.Any() == true )
            {
                named.Add(new NamedAudiogram { ImportOptionName = GetString(modeString), AudiogramCurves = new ObservableCollection<ICurve> { audiogramInSitu } });
            }

            // Both ears' flags are recomputed on each call, so after the second call both reflect
            // the final option counts. An ear without an active product stays disabled even when
            // it has options.
            IsRightImportAudiogramEnabled = RightNamedAudiograms.Count > 0 && _SessionHandler.RightActiveProduct is not null;
            IsLeftImportAudiogramEnabled = LeftNamedAudiograms.Count > 0 && _SessionHandler.LeftActiveProduct is not null;

            if (named is not null && named.Any())
            {
                if (side == EarSide.Right)
                {
                    RightNamedAudiogramSelected = named[0];
                }
                if (side == EarSide.Left)
                {
                    LeftNamedAudiogramSelected = named[0];
                }
            }

            _Logger.Log($"ImportThresholds audiograms are loaded for {side}", Category.Debug);
        }

        /// <summary>
        /// False whenever there is no modal context, so in that case ReplaceMissingPoints adds no
        /// imported points next to the current ones. Otherwise the frequency must lie in the
        /// inclusive min to max range and appear in the allowed list.
        /// </summary>
        private bool IsValidFrequency(short frequency)
        {
            return ModalDialogContext != null && (frequency >= ModalDialogContext.MinFrequency && frequency <= ModalDialogContext.MaxFrequency)
             && (AllowedFrequences?.Contains(frequency) == true);
        }

        /// <summary>
        /// Accepts 1000 to 4000 Hz inclusive. A null allowed list makes the Contains check null,
        /// which != false treats as accepted, while a list that lacks the frequency rejects it.
        /// Example: 1500 is rejected when the list holds only octave steps.
        /// </summary>
        private bool IsRequiredFrequency(short frequency)
        {
            return frequency >= 1000 && frequency <= 4000 && (AllowedFrequences?.Contains(frequency) != false);
        }

        /// <summary>
        /// EarSide values other than Right or Left yield null rather than an exception.
        /// </summary>
        public IAudiogramCurve GetAudiogram(EarSide side, AudiogramCurveType type)
        {
            if (side == EarSide.Right)
            {
                return GetAudiogram(_SessionHandler.RightAudiogram, type);
            }
            else if (side == EarSide.Left)
            {
                return GetAudiogram(_SessionHandler.LeftAudiogram, type);
            }
            return null;
        }



        /// <summary>
        /// Only conventional AC and in-situ AC are supported. Any other type is logged and throws
        /// ArgumentException, while a null audiogram simply returns null.
        /// </summary>
        private IAudiogramCurve GetAudiogram(IAudiogram audiogram, AudiogramCurveType type)
        {
            if (audiogram is null) return null;

            switch (type)
            {
                case AudiogramCurveType.AirConduction:
                    return audiogram.GetConventionalACCurve();
                case AudiogramCurveType.AC_insitu:
                    return audiogram.GetInSituACCurve();
                default:
                    _Logger.Log($"Tried to get {type} audiogram when Audiogram Import can only support AirConduction or InSituAirConduction", Category.Error);
                    throw new ArgumentException("Wrong AudiogramCurveType requested in AudiogramReader.GetAudiogram");
            }
        }

        /// <summary>
        /// The side argument is ignored; a change on either ear closes the dialog.
        /// </summary>
        protected void OnConnectionStatusChanged(EarSide obj)
        {
            CloseInteraction().Await();
        }

        /// <summary>
        /// In select or express mode the selected curve is checked directly, and only for a side
        /// whose device is available. An in-situ curve needs two points at required frequencies;
        /// any other curve needs two non-NaN intensities. In the other mode the merged curve from
        /// ReplaceMissingPoints is checked for required frequencies.
        /// </summary>
        private bool CanImportCurrentAudiogram(EarSide side)
        {
            bool result = false;
            if (IsAudiogramSelectMode || IsInExpressMode)
            {
                IAudiogramCurve curve = side == EarSide.Right && IsRightDeviceAvailable? RightNamedAudiogramSelected?.AudiogramCurve : side == EarSide.Left && IsLeftDeviceAvailable? LeftNamedAudiogramSelected?.AudiogramCurve : null;
                if (curve != null)
                {
                    if (curve.Type == AudiogramCurveType.AC_insitu)
                    {
                        result = DoesSideHaveRequiredFreqs(curve.CurvePoints);
                    }
                    else
                    {
                        // If CurvePoints is null the lifted int? comparison is false. Example:
                        // points at 250, 500 (NaN) and 1000 Hz give two valid intensities, which
                        // is enough.
                        result = curve.CurvePoints?.Where(p => !double.IsNaN(p.Intensity)).Count() >= MinimumAudiogramPoints;
                    }
                }
            }
            else
            {
                var bufferingCurve = ReplaceMissingPoints(side);
                result = DoesSideHaveRequiredFreqs(bufferingCurve?.CurvePoints);
            }
            return result;
        }

        /// <summary>
        /// Counts points at required frequencies and stops at the second hit; null or empty input
        /// gives false. Example: 500, 1000 and 2000 Hz reach the threshold at 2000.
        /// </summary>
        private bool DoesSideHaveRequiredFreqs(ObservableCollection<IPoint> curve)
        {
            bool result = false;
            if (curve != null)
            {
                int counter = 0;
                foreach (var point in curve)
                {
                    if (IsRequiredFrequency(point.Frequency))
                    {
                        counter += 1;
                        if (counter >= MinimumAudiogramPoints)
                        {
                            result = true;
                            break;
                        }
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Exceptions from either handler are logged and swallowed, and a close request is raised
        /// in every case, so a failed import still closes the dialog.
        /// </summary>
        private Task ImportAndFit()
        {
            try
            {
                if (IsAudiogramSelectMode)
                {
                    HandleAudiogramSelectMode();
                }
                else
                {
                    HandleImportThresholds();
                }

            }
            catch (Exception e)
            {
                _Logger.Log("ImportThresholdsViewModel.ImportAndFitCommandEx Exception: " + e.Message, Category.Exception);
            }

            return RaiseRequestClose();
        }

        /// <summary>
        /// A null selection makes the ?? yield true, which is then negated, so false is passed
        /// exactly as for a conventional selection. Any other selection passes true.
        /// </summary>
        private void SelectSessionAudiograms()
        {
            if (_SessionHandler.LeftAudiogram is not null)
            {
                //When we choose the current imported, we shouldn't want the session audiogram.
                _SessionHandler.SetInSituAudiogramTypeToUse(EarSide.Left, !(LeftNamedAudiogramSelected?.IsConventionalAudiogram ?? true), true);
            }
            if (_SessionHandler.RightAudiogram is not null)
            {
                //When we choose the current imported, we shouldn't want the session audiogram.
                _SessionHandler.SetInSituAudiogramTypeToUse(EarSide.Right, !(RightNamedAudiogramSelected?.IsConventionalAudiogram ?? true), true);
            }
        }

        private void HandleAudiogramSelectMode()
        {
            SelectSessionAudiograms();

            // Both flags are set to true whatever was selected for each ear.
            if (ModalDialogContext is not null)
                ModalDialogContext.WasLeftAudiogramImported = ModalDialogContext.WasRightAudiogramImported = true;

        }

        /// <summary>
        /// Handles only ears with an active product. The merged curve is written only when its
        /// point count differs from the context collection's count. Example: 3 existing points and
        /// 5 merged points clear the collection, refill it with 5 and set the flag. Equal counts
        /// write nothing, even if values differ.
        /// </summary>
        private void HandleImportThresholds()
        {
            if (ModalDialogContext is not null)
            {
                IAudiogramCurve bufferingCurve;
                if (_SessionHandler.RightActiveProduct is not null)
                {
                    bufferingCurve = ReplaceMissingPoints(EarSide.Right);
                    if (bufferingCurve?.CurvePoints?.Any() == true)
                    {
                        if (bufferingCurve.CurvePoints.Count != ModalDialogContext.RightCollection?.Count)
                        {
                            // The existing collection instance is cleared and refilled rather than
                            // replaced, and it is only created when absent.
                            if (ModalDialogContext.RightCollection == null)
                                ModalDialogContext.RightCollection = new ObservableCollection<IPoint>();
                            else
                                ModalDialogContext.RightCollection.Clear();
                            ModalDialogContext.RightCollection.AddRange(bufferingCurve.CurvePoints);
                            ModalDialogContext.WasRightAudiogramImported = true;
                        }
                    }
                }
                if (_SessionHandler.LeftActiveProduct is not null)
                {
                    bufferingCurve = ReplaceMissingPoints(EarSide.Left);
                    if (bufferingCurve?.CurvePoints?.Any() == true)
                    {
                        if (bufferingCurve.CurvePoints.Count != ModalDialogContext.LeftCollection?.Count)
                        {
                            if (ModalDialogContext.LeftCollection == null)
                                ModalDialogContext.LeftCollection = new ObservableCollection<IPoint>();
                            else
                                ModalDialogContext.LeftCollection.Clear();
                            ModalDialogContext.LeftCollection.AddRange(bufferingCurve.CurvePoints);
                            ModalDialogContext.WasLeftAudiogramImported = true;
                        }
                    }
                }

            }
        }


        /// <summary>
        /// Builds the curve to import for one ear. A non-monaural side returns null. It copies the
        /// selection into a fresh in-situ curve and drops points whose frequency is unassigned. If
        /// current points exist, it starts from them and adds only imported points at valid
        /// frequencies not yet present. Example: current {1000:30, 2000:40} and selection {500:20,
        /// 1000:35} give {1000:30, 2000:40, 500:20}.
        /// </summary>
        private IAudiogramCurve ReplaceMissingPoints(EarSide es)
        {
            if (!es.IsMonaural()) return null;

            IAudiogramCurve inputCurve = (es == EarSide.Right) ? RightNamedAudiogramSelected?.AudiogramCurve : LeftNamedAudiogramSelected?.AudiogramCurve;
            IAudiogramCurve mergeCurve = new AudiogramCurve(AudiogramCurveType.AC_insitu);
            if (inputCurve?.CurvePoints?.Any() == true)
            {
                mergeCurve.CopyValues(inputCurve);
            }

            //Don't use extrapolation for insitu import 
            if ((mergeCurve.AssignedFrequencies?.Count ?? 0) != (mergeCurve.AllFrequencies?.Count ?? 0))
            {
                // remove unassigned points
                mergeCurve.CurvePoints?.Where(p => !mergeCurve.AssignedFrequencies.Contains(p.Frequency)).ToList().ForEach(p => mergeCurve.CurvePoints.Remove(p));
            }

            var currentPoints = (es == EarSide.Right) ? CurrentRightInSituPoints : CurrentLeftInSituPoints;
            var bufferingCurve = new AudiogramCurve(AudiogramCurveType.AC_insitu);

            // With no current points the cleaned selection is returned as is, with no frequency
            // validity check.
            if (currentPoints is null || !currentPoints.Any())
            {
                if (mergeCurve?.CurvePoints != null)
                {
                    bufferingCurve.CopyValues(mergeCurve);
                }
                return bufferingCurve;
            }
            bufferingCurve.CurvePoints.AddRange(currentPoints);
            // Current points win at any shared frequency; imported points are only added at
            // frequencies not yet covered.
            var sideImportPoints = mergeCurve.CurvePoints?.Where(p => IsValidFrequency(p?.Frequency ?? -1) && !bufferingCurve.CurvePoints.Any(cp => cp.Frequency == p.Frequency)).ToList();
            if (sideImportPoints != null && sideImportPoints.Any())
            {
                bufferingCurve.CurvePoints.AddRange(sideImportPoints);
            }
            return bufferingCurve;
        }

        /// <summary>
        /// Shared by the close command and the connection-change handler. It logs the close, and
        /// the returned task is awaited by the command lambdas.
        /// </summary>
        private Task CloseInteraction()
        {
            _Logger.Log("Closing ImportThresholds window", Category.Debug);

            return RaiseRequestClose();
        }
    }
}
