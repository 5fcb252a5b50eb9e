/*
 * Backs an audiogram counseling page. For each ear it builds a list of chart curves from the
 * patient's stored audiogram, adult-equivalent curves from the fitting rule handler, and the
 * host's audiogram, and records which kinds were found as AudiogramStatus flags. Each overlay kind
 * has an Is…Enabled getter, computed from both ears' flags, paired with a Display… toggle;
 * UpdateAudiogramsStatus re-raises all of them after any rebuild. Initialize must run once before
 * use, and domain events and navigation rebuild the curves later. A stack of ear sides links
 * drawing changes on the per-ear canvases to undo, and a chosen sample audiogram is written into
 * each ear's HearingArea curve.
 */
using Prism.Commands;
using Prism.Events;
using Prism.Regions;
using CyveZo.Fuse2.Controls.Chart.Support;
using CyveZo.Fuse2.Controls.Support;
using CyveZo.Fuse2.Counseling.Models;
using CyveZo.Fuse2.FittingFrameWorkAPI.Interfaces;
using CyveZo.Fuse2.StringService.Interfaces;
using CyveZo.Fuse2.UICommon;
using CyveZo.Fuse3.Configuration.Interfaces;
using CyveZo.Fuse3.Dialogs.Interfaces;
using CyveZo.Fuse3.FittingFrameworkAPI.Interfaces;
using CyveZo.Fuse3.Logging.Interfaces;
using CyveZo.Fuse3.Shared.Common;
using CyveZo.Fuse3.Theme;
using CyveZo.XPlatform.Common;
using CyveZo.XPlatform.Curves;
using CyveZo.XPlatform.Logging.Interfaces;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text;
using System.Windows.Input;
namespace CyveZo.Fuse2.Counseling.ViewModels
{
    /// <summary>
    /// Prism calls the INavigationAware members when this view is navigated to or from. Those calls
    /// rebuild the curves, clear the drawings and can show the header bar.
    /// </summary>
    public class AudiogramViewModel : BaseViewModel, INavigationAware
    {

        /// <summary>
        /// Compared with SampleAudiogram.ID in Initialize to pick the default sample.
        /// </summary>
        protected static readonly string NORMAL_AUDIOGRAM = "Normal";
        /// <summary>
        /// Compared with SampleAudiogram.Type in AverageHearingLossCaption to choose between the
        /// two caption strings.
        /// </summary>
        protected static readonly string AGE_AUDIOGRAM = "Age";
        /// <summary>
        /// Keys that AddStrings registers and GetString resolves when not in design mode. The
        /// values are string-service IDs and are used only as lookup keys.
        /// </summary>
        internal static class RunTimeStringIDs
        {

            public const string FrequencyTitle = "2836";
            public const string DecibleTitle = "9893";
            public const string AudiogramText = "2927";
            public const string ConventionalText = "7785";
            public const string SessionText = "6818";
            public const string NoahText = "5357";
            public const string InSituText = "5869";
            public const string TestResultsText = "7787";
            public const string BoneConductionText = "3391";
            public const string UCLText = "3326";
            public const string InSituUCLText = "7781";
            public const string AudiogramOverlaysText = "5833";
            public const string SpeechBananaText = "226";
            public const string PhonemesText = "227";
            public const string SeverityOfLossText = "228";
            public const string FamiliarSoundsText = "229";
            public const string AverageHearingLossText = "7683";
            public const string TypicalLossText = "7685";
            public const string UndoText = "2939";
            public const string ClearText = "919";
            public const string DrawingToolsText = "3836";
            public const string LatestAudiogramText = "3726";
            public const string RightEar = "7569";
            public const string LeftEar = "7570";
            public const string AudiogramCreatedText = "3408";
            public const string SpeechBananaToolTip = "226";
            public const string AverageHearingLossTooltip = "3834";
            public const string SessionAudiogramTooltip = "9848";
            public const string InsituAudiogramTooltip = "9849";
            public const string NoahAudiogramTooltip = "9850";
            public const string MildText = "331";
            public const string ModerateText = "332";
            public const string SevereText = "333";
            public const string ProfoundText = "334";
            public const string EstimatedConventional = "10435";
            public const string EstimatedSession = "11406";
            public const string EstimatedInSitu = "10436";
            public const string EstimatedUCL = "10437";
            public const string EstimatedInSituUCL = "10438";
            public const string LatestNoah = "11409";
        }
        /// <summary>
        /// Registered in place of RunTimeStringIDs when IsInDesignMode is true. Each entry pairs a
        /// key with a fixed literal ObjectName, so the designer shows text without the string
        /// service.
        /// </summary>
        internal static class DesignTimeStringIDs
        {

            public static readonly Tuple<string, ObjectName> AudiogramText = new Tuple<string, ObjectName>("Audiogram", new ObjectName(-1, "Audiogram"));
            public static readonly Tuple<string, ObjectName> SessionText = new Tuple<string, ObjectName>("Session", new ObjectName(-1, "Session"));
            public static readonly Tuple<string, ObjectName> InSituText = new Tuple<string, ObjectName>("InSitu Fitting", new ObjectName(-1, "InSitu"));
            public static readonly Tuple<string, ObjectName> NoahText = new Tuple<string, ObjectName>("NOAH", new ObjectName(-1, "NOAH"));
            public static readonly Tuple<string, ObjectName> TestResultsText = new Tuple<string, ObjectName>("TestResults", new ObjectName(-1, "TestResults:"));
            public static readonly Tuple<string, ObjectName> BoneConductionText = new Tuple<string, ObjectName>("BoneConduction", new ObjectName(-1, "BoneConduction"));
            public static readonly Tuple<string, ObjectName> InSituUCLText = new Tuple<string, ObjectName>("InSituUCL", new ObjectName(-1, "InSituUCL"));
            public static readonly Tuple<string, ObjectName> AudiogramOverlaysText = new Tuple<string, ObjectName>("AudiogramOverlays", new ObjectName(-1, "AudiogramOverlays"));
            public static readonly Tuple<string, ObjectName> SpeechBananaText = new Tuple<string, ObjectName>("SpeechBanana", new ObjectName(-1, "SpeechBanana"));
            public static readonly Tuple<string, ObjectName> PhonemesText = new Tuple<string, ObjectName>("Phonemes", new ObjectName(-1, "Phonemes:"));
            public static readonly Tuple<string, ObjectName> SeverityOfLossText = new Tuple<string, ObjectName>("SeverityOfLoss", new ObjectName(-1, "SeverityOfLoss"));
            public static readonly Tuple<string, ObjectName> FamiliarSoundsText = new Tuple<string, ObjectName>("FamiliarSounds", new ObjectName(-1, "FamiliarSounds"));
            public static readonly Tuple<string, ObjectName> AverageHearingLossText = new Tuple<string, ObjectName>("AverageHearingLoss", new ObjectName(-1, "AverageHearingLoss"));
            public static readonly Tuple<string, ObjectName> TypicalLossText = new Tuple<string, ObjectName>("TypicalLossText", new ObjectName(-1, "TypicalLossText"));
            public static readonly Tuple<string, ObjectName> UndoText = new Tuple<string, ObjectName>("Undo", new ObjectName(-1, "Undo"));
            public static readonly Tuple<string, ObjectName> ClearText = new Tuple<string, ObjectName>("Clear", new ObjectName(-1, "Clear:"));
            public static readonly Tuple<string, ObjectName> DrawingToolsText = new Tuple<string, ObjectName>("DrawingTools", new ObjectName(-1, "DrawingTools:"));
            public static readonly Tuple<string, ObjectName> LatestAudiogramText = new Tuple<string, ObjectName>("LatestAudiogramText", new ObjectName(-1, "LatestAudiogramText:"));
            public static readonly Tuple<string, ObjectName> RightEar = new Tuple<string, ObjectName>("RightEarText", new ObjectName(-1, "RightEarText:"));
            public static readonly Tuple<string, ObjectName> LeftEar = new Tuple<string, ObjectName>("LeftEarText", new ObjectName(-1, "LeftEarText:"));
            public static readonly Tuple<string, ObjectName> AudiogramCreatedText = new Tuple<string, ObjectName>("AudiogramCreatedText", new ObjectName(-1, "AudiogramCreatedText:"));
            public static readonly Tuple<string, ObjectName> SpeechBananaToolTip = new Tuple<string, ObjectName>("SpeechBananaToolTip", new ObjectName(-1, "SpeechBananaToolTip"));
            public static readonly Tuple<string, ObjectName> AverageHearingLossTooltip = new Tuple<string, ObjectName>("AverageHearingLossTooltip", new ObjectName(-1, "AverageHearingLossTooltip"));
            public static readonly Tuple<string, ObjectName> SessionAudiogramTooltip = new Tuple<string, ObjectName>("SessionAudiogramTooltip", new ObjectName(-1, "SessionAudiogramTooltip"));
            public static readonly Tuple<string, ObjectName> InsituAudiogramTooltip = new Tuple<string, ObjectName>("InsituAudiogramTooltip", new ObjectName(-1, "InsituAudiogramTooltip"));
            public static readonly Tuple<string, ObjectName> NoahAudiogramTooltip = new Tuple<string, ObjectName>("NoahAudiogramTooltip", new ObjectName(-1, "NoahAudiogramTooltip"));
            public static readonly Tuple<string, ObjectName> MildText = new Tuple<string, ObjectName>("Mild", new ObjectName(-1, "Mild"));
            public static readonly Tuple<string, ObjectName> ModerateText = new Tuple<string, ObjectName>("Moderate", new ObjectName(-1, "Moderate"));
            public static readonly Tuple<string, ObjectName> SevereText = new Tuple<string, ObjectName>("Severe", new ObjectName(-1, "Severe"));
            public static readonly Tuple<string, ObjectName> ProfoundText = new Tuple<string, ObjectName>("Profound", new ObjectName(-1, "Profound"));

        }

        /// <summary>
        /// Supplies the session audiograms used for tooltip dates and the first-aid type passed
        /// into adult-equivalent calculations. It is also handed to AudiogramsStorage.
        /// </summary>
        readonly CyveZo.Fuse3.FittingFrameworkAPI.Interfaces.IFittingAPISessionPropertiesHandler _SessionHandler;
        /// <summary>
        /// Computes the adult-equivalent curves that InitializeAudiograms(side) adds next to each
        /// measured curve.
        /// </summary>
        readonly CyveZo.Fuse2.FittingFrameWorkAPI.Interfaces.IFittingAPIFittingRuleHandler _FittingRuleHandler;
        readonly IRegionManager _RegionManager;
        /// <summary>
        /// Created in the constructor. It is the only source here for the patient audiogram, its
        /// creation date and the sample audiogram list.
        /// </summary>
        readonly AudiogramsStorage _Storage;
        readonly IEventAggregator _EventAggregator;
        readonly CyveZo.Fuse3.Logging.Interfaces.ICyveZoLogger _Logger;
        /// <summary>
        /// Provides a host audiogram for each ear. InitializeAudiograms reads it with
        /// null-conditional access.
        /// </summary>
        CyveZo.Fuse2.FittingFrameWorkAPI.Interfaces.IFittingAPIHostHandler _HostHandler;
        ColorItem _SelectedColor;
        Geometries _DrawingToolType;
        /// <summary>
        /// Later of the storage and host creation dates for the right ear, as returned by
        /// InitializeAudiograms(EarSide.Right).
        /// </summary>
        DateTimeOffset? _RightAudiogramDate;
        DateTimeOffset? _LeftAudiogramDate;

        /// <summary>
        /// Holds one entry for each drawing change in the order it happened, so undo reverses
        /// changes across both ears in that order.
        /// </summary>
        Stack<EarSide> _UndoStack = new Stack<EarSide>();

        /// <summary>
        /// Lowest intensity seen among the curves. InitializeAudiograms(side) resets it to -10
        /// before each ear is built, and UpdateCurveMinimum only ever lowers it from there.
        /// </summary>
        double _MinimumDecibel = -10;
        bool _IsPhonemesCheckBoxVisible = true;
        ObservableCollection<SampleAudiogram> _SampleAudiograms = new ObservableCollection<SampleAudiogram>();
        bool _IsPatientAudiogram = true;
        ObservableCollection<Geometries> _DrawingToolTypes = new ObservableCollection<Geometries>();

        /// <summary>
        /// Only stores dependencies, reads one preference and creates commands. Strings, events,
        /// curves and canvases are set up later in Initialize.
        /// </summary>
        public AudiogramViewModel(IStringServiceManager stringService, ICyveZoDialogService cyvezoDialogService, IRegionManager regionManager, CyveZo.Fuse3.Logging.Interfaces.ICyveZoLogger logger, IConfigMan configMan, CyveZo.Fuse3.FittingFrameworkAPI.Interfaces.IFittingAPISessionPropertiesHandler sessionHandler, CyveZo.Fuse2.FittingFrameWorkAPI.Interfaces.IFittingAPIFittingRuleHandler fittingRuleHandler, IEventAggregator eventAggregator, CyveZo.Fuse2.FittingFrameWorkAPI.Interfaces.IFittingAPIHostHandler hostHandler) : base(stringService, cyvezoDialogService)
        {
            IsAudiogramViewModel = true;
            _RegionManager = regionManager;

            _Logger = logger;

            _SessionHandler = sessionHandler;

            _FittingRuleHandler = fittingRuleHandler;

            // Must follow the assignment of _SessionHandler, because the SessionHandler property
            // returns that field and would pass null if called earlier.
            _Storage = new AudiogramsStorage(stringService, logger, configMan, SessionHandler);

            _EventAggregator = eventAggregator;
            _HostHandler = hostHandler;

            // If the preference is off, the phonemes checkbox is hidden and the overlay is forced
            // off. The fields are written directly, so no change notification is raised during
            // construction.
            bool showPhonemes = configMan.PreferenceServiceNew.GetValue<bool>("ShowAudiogramPhonemes");
            if (!showPhonemes)
            {
                _IsPhonemesCheckBoxVisible = false;
                _DisplayPhonemes = false;
            }

            // Commands exist from construction, so bindings created before Initialize still find
            // non-null ICommand values.
            AddCommands();

            // Solve the problem about ColorPickerEx update color binding, while init this controller.
            SelectedColor = new ColorItem();
        }

        /// <summary>
        /// Null until Initialize creates it empty; canvases are added to it from outside this
        /// class. OnClearRequested checks it for null; ChangeToolTipEx and OnUndoRequested use it
        /// directly.
        /// </summary>
        internal Dictionary<EarSide, IDrawingCanvas> DrawingCanvases { get; set; }

        protected CyveZo.Fuse3.FittingFrameworkAPI.Interfaces.IFittingAPISessionPropertiesHandler SessionHandler
        {
            get
            {
                return _SessionHandler;
            }
        }

        protected AudiogramsStorage Storage
        {
            get
            {
                return _Storage;
            }
        }

        protected IEventAggregator EventAggregator
        {
            get
            {
                return _EventAggregator;
            }
        }

        protected CyveZo.Fuse3.Logging.Interfaces.ICyveZoLogger Logger
        {
            get
            {
                return _Logger;
            }
        }

        /// <summary>
        /// Runs once; later calls return at the IsInitialized guard. The order matters: strings are
        /// registered first so GetString works, and the canvas dictionary must exist before
        /// InitializeDrawingToolTypes because the DrawingToolType setter reads it.
        /// </summary>
        public override void Initialize()
        {
            if (IsInitialized)
            {
                return;
            }

            base.Initialize();
            if (IsInDesignMode)
            {
                AddStrings(typeof(DesignTimeStringIDs));
            }
            else
            {
                AddStrings(typeof(RunTimeStringIDs));
            }

            // Must be created before InitializeDrawingToolTypes. Setting DrawingToolType calls
            // ChangeToolTipEx, which calls ContainsKey on this dictionary.
            DrawingCanvases = new Dictionary<EarSide, IDrawingCanvas>();

            SubscribeToDomainEvents();

            InitializeDrawingToolTypes();

            // first update the sample audiograms
            SampleAudiograms = Storage.GetSampleAudiograms();
            // Setting this runs DisplaySampleAudiogram through the setter. At this point
            // RightCurves and LeftCurves are still null, so ReplaceSampleAudiogram finds nothing
            // to change. The selection must be in place before InitializeAudiograms, which uses it
            // when IsSampleAudiogramChecked is set.
            SelectedSampleAudiogram = SampleAudiograms?.FirstOrDefault(sa => sa.ID == NORMAL_AUDIOGRAM);

            // second update patient audiogram first before counseling app initialize.
            InitializeAudiograms();

            Logger.Log("Counseling Audiogram has been initialized", Category.Debug);

            // Set last so that the InitializeAudiograms call above still sees IsInitialized as
            // false and applies the default display flags.
            IsInitialized = true;
        }

        /// <summary>
        /// Offers two tools with the triangle as default. Assigning DrawingToolType notifies every
        /// canvas registered at that moment, which is none during Initialize.
        /// </summary>
        void InitializeDrawingToolTypes()
        {
            DrawingToolTypes.Clear();
            DrawingToolTypes.Add(Geometries.TriangleStretchBottom);
            DrawingToolTypes.Add(Geometries.Circle);

            DrawingToolType = DrawingToolTypes[0];
        }

        /// <summary>
        /// Rebuilds both ears and then raises every status notification. The default display flags
        /// are applied only before IsInitialized is set, so a call from OnNavigatedTo keeps the
        /// user's choices.
        /// </summary>
        void InitializeAudiograms()
        {
            RightAudiogramDate = InitializeAudiograms(EarSide.Right);
            LeftAudiogramDate = InitializeAudiograms(EarSide.Left);

            if (!IsInitialized)
            {
                // If not init this property, this would display the audiogram after doing that from sessions snapshot bar.
                if (IsHostACEnabled)
                {
                    // Each Display setter that changes its value calls DisplayAudiogramChanged,
                    // which raises the full notification set. The first run can therefore raise it
                    // several times.
                    DisplayHostAC = true;
                }

                if (IsACEnabled)
                {
                    DisplayAC = true;
                }

                if (IsInSituEnabled)
                {
                    DisplayInSitu = true;
                }

                if (IsBoneConductionEnabled)
                {
                    DisplayBoneConduction = true;
                }

                if (IsInsituUCLEnabled)
                {
                    DisplayInSituUCL = true;
                }

                if (IsUCLEnabled)
                {
                    DisplayUCL = true;
                }

                if (IsAdultEquivalentACEnabled)
                {
                    // Adult-equivalent overlays start hidden even when their data exists. Only the
                    // plain measured kinds are switched on by default.
                    DisplayAdultEquivalentAC = false;
                }

                // These two are set without an enabled check. SetProperty does nothing when the
                // value is already false.
                DisplayAdultEquivalentInSituAC = false;
                DisplayAdultEquivalentInSituUCL = false;

                if (IsAdultEquivalentUCLEnabled)
                {
                    DisplayAdultEquivalentUCL = false;
                }
            }

            // The Is…Enabled getters are computed from the status flags just replaced, so bindings
            // need explicit notifications to re-read them.
            UpdateAudiogramsStatus();
        }

        /// <summary>
        /// Returns null when the source is null, or has no assigned frequencies or no points, and
        /// callers read null as "kind absent". Passing default(AudiogramCurveType) keeps the
        /// source's own type, so the enum's default value cannot be requested as an override.
        /// </summary>
        IAudiogramCurve CloneAudiogram(IAudiogramCurve curve, AudiogramCurveType curveType = default(AudiogramCurveType))
        {
            if (curve?.AssignedFrequencies?.Any() != true || curve?.CurvePoints?.Any() != true)
            {
                return null;
            }

            if (curveType == default(AudiogramCurveType))
            {
                curveType = curve.Type;
            }

            // The new curve spans all of the source's frequencies; CopyValues then fills in the
            // point values.
            IAudiogramCurve result = new AudiogramCurve(curveType, curve.AllFrequencies);
            result.CopyValues(curve);

            // Sorts by frequency in place using Move, so the same points collection is kept.
            // Example with 2000, 500, 1000: i=0 moves 500 from index 1 to 0, giving 500, 2000,
            // 1000. i=1 moves 1000 from index 2 to 1, giving 500, 1000, 2000. i=2 changes nothing.
            var sourcePoints = result.CurvePoints.OrderBy(p => p.Frequency).ToList();
            for (int i = 0, max = sourcePoints.Count; i < max; ++i)
            {
                result.CurvePoints.Move(result.CurvePoints.IndexOf(sourcePoints[i]), i);
            }

            return result;
        }

        /// <summary>
        /// Lowers MinimumDecibel to the smallest intensity in the curve and never raises it; a null
        /// curve or null points leave it unchanged. Example: with the minimum at -10 and points at
        /// -15 and 20, the result is -15.
        /// </summary>
        void UpdateCurveMinimum(IAudiogramCurve curve)
        {
            double minimum = MinimumDecibel;
            if (curve?.CurvePoints != null)
            {
                foreach (var p in curve.CurvePoints)
                {
                    if (p.Intensity < minimum)
                    {
                        minimum = p.Intensity;
                    }
                }
            }

            MinimumDecibel = minimum;
        }

        /// <summary>
        /// Builds the curves, status flags and date for one ear. It returns null and changes
        /// nothing unless the side is monaural, so EarSide.Both is rejected here.
        /// </summary>
        protected DateTimeOffset? InitializeAudiograms(EarSide side)
        {
            if (!side.IsMonaural())
            {
                return null;
            }

            AudiogramStatus status = AudiogramStatus.None;
            DateTimeOffset? maxDate = null;
            DateTimeOffset? tempDate = null;

            var curves = new ObservableCollection<ICurve>();
            IAudiogramCurve curve = null;

            // Resets the floor before this ear's curves lower it again.
            MinimumDecibel = -10;

            var patientAudiogram = Storage.GetPatientAudiogram(side);
            if (patientAudiogram != null)
            {
                // Both ears write this shared property, so it ends with the value of the last ear
                // that had a patient audiogram.
                UsingInSitu = patientAudiogram.UsingInSituCurves;

                // The conventional air-conduction curve is always retyped as AirConduction,
                // whatever type the source carries.
                curve = CloneAudiogram(patientAudiogram.GetConventionalACCurve(), AudiogramCurveType.AirConduction);
                if (curve?.CurvePoints?.Any() == true)
                {
                    status |= AudiogramStatus.AirConduction;
                    curves.Add(curve);
                    UpdateCurveMinimum(curve);

                    // An adult-equivalent curve is requested only when the measured curve has
                    // points. Its flag can therefore never be set without the base flag.
                    curve = CloneAudiogram(_FittingRuleHandler.GetAdultEquivalentHearingLoss(patientAudiogram, AudiogramCurveType.AirConduction, _SessionHandler.GetFirstAidTypeFromActiveProduct()), AudiogramCurveType.AdultEquivalentConventional);
                    if (curve?.CurvePoints?.Any() == true)
                    {
                        status |= AudiogramStatus.AdultEquivalentAirConduction;
                        curves.Add(curve);
                        UpdateCurveMinimum(curve);
                    }
                }

                curve = CloneAudiogram(patientAudiogram.GetInSituACCurve(), AudiogramCurveType.AC_insitu);
                if (curve?.CurvePoints?.Any() == true)
                {
                    status |= AudiogramStatus.InSituAirConduction;
                    curves.Add(curve);
                    UpdateCurveMinimum(curve);

                    curve = CloneAudiogram(_FittingRuleHandler.GetAdultEquivalentHearingLoss(patientAudiogram, AudiogramCurveType.AC_insitu, _SessionHandler.GetFirstAidTypeFromActiveProduct()), AudiogramCurveType.AdultEquivalentInsitu);
                    if (curve?.CurvePoints?.Any() == true)
                    {
                        status |= AudiogramStatus.AdultEquivalentInSituAirConduction;
                        curves.Add(curve);
                        UpdateCurveMinimum(curve);
                    }
                }

                // Bone conduction and both UCL curves keep their source type because no override
                // is passed.
                curve = CloneAudiogram(patientAudiogram.BoneConduction);
                if (curve?.CurvePoints?.Any() == true)
                {
                    status |= AudiogramStatus.BoneConduction;
                    curves.Add(curve);
                    UpdateCurveMinimum(curve);
                }

                curve = CloneAudiogram(patientAudiogram.InsituUnComfortableLevel);
                if (curve?.CurvePoints?.Any() == true)
                {
                    status |= AudiogramStatus.InsituUnComfortableLevel;
                    curves.Add(curve);
                    UpdateCurveMinimum(curve);

                    curve = CloneAudiogram(_FittingRuleHandler.GetAdultEquivalentHearingLoss(patientAudiogram, AudiogramCurveType.UCL_insitu, _SessionHandler.GetFirstAidTypeFromActiveProduct()), AudiogramCurveType.AdultEquivalentInsituUnComfortableLevel);
                    if (curve?.CurvePoints?.Any() == true)
                    {
                        status |= AudiogramStatus.AdultEquivalentInSituUnComfortableLevel;
                        curves.Add(curve);
                        UpdateCurveMinimum(curve);
                    }
                }

                curve = CloneAudiogram(patientAudiogram.GetConventionalLDLCurve());
                if (curve?.CurvePoints?.Any() == true)
                {
                    status |= AudiogramStatus.UnComfortableLevel;
                    curves.Add(curve);
                    UpdateCurveMinimum(curve);

                    curve = CloneAudiogram(_FittingRuleHandler.GetAdultEquivalentHearingLoss(patientAudiogram, AudiogramCurveType.UCL, _SessionHandler.GetFirstAidTypeFromActiveProduct()), AudiogramCurveType.AdultEquivalentUncomfortableLevel);
                    if (curve?.CurvePoints?.Any() == true)
                    {
                        status |= AudiogramStatus.AdultEquivalentUnComfortableLevel;
                        curves.Add(curve);
                        UpdateCurveMinimum(curve);
                    }
                }

                // An empty HearingArea curve is added whenever a patient audiogram exists. It is
                // the slot that ReplaceSampleAudiogram fills, so an ear without a patient
                // audiogram cannot show a sample.
                status |= AudiogramStatus.HearingArea;
                curves.Add(new AudiogramCurve(AudiogramCurveType.HearingArea));
                UpdateCurveMinimum(curve);

                // The storage creation date counts only when a patient audiogram was found.
                maxDate = Storage.GetAudiogramCreationDate(side);
            }

            // The host audiogram is read even when there is no patient audiogram, so an ear can
            // hold only the host curve.
            var hostAudiogram = (side == EarSide.Right ? _HostHandler?.AudiogramRight : _HostHandler?.AudiogramLeft);
            if (hostAudiogram != null)
            {
                curve = CloneAudiogram(hostAudiogram.GetConventionalACCurve(), AudiogramCurveType.AirConduction);
                if (curve?.CurvePoints?.Any() == true)
                {
                    status |= AudiogramStatus.HostAirConduction;
                    curves.Add(CloneAudiogram(curve));
                    UpdateCurveMinimum(curve);

                    // The host date counts only when the host curve actually has points.
                    tempDate = hostAudiogram.CreationDate;
                }
            }

            // Picks the later of the two dates by ticks. If the ticks are equal, the host date is
            // returned; if only one is present, that one is returned; if neither is present, the
            // result is null.
            DateTimeOffset? result = maxDate.HasValue
                                        ? (tempDate.HasValue ? (maxDate.Value.Ticks > tempDate.Value.Ticks ? maxDate : tempDate) : maxDate)
                                        : tempDate;

            // Fills the HearingArea slot immediately so that a rebuild keeps the sample shown.
            if (IsSampleAudiogramChecked && SelectedSampleAudiogram != null)
            {
                ReplaceSampleAudiogram(curves, SelectedSampleAudiogram.SampleValues);
            }

            // The side is monaural here, so anything that is not Right is treated as Left.
            // Replacing the whole collection raises a property change instead of item changes.
            if (side.ContainsSide(EarSide.Right))
            {
                RightCurves = curves;
                RightAudiogramStatus = status;
            }
            else
            {
                LeftCurves = curves;
                LeftAudiogramStatus = status;
            }

            return result;
        }
        /// <summary>
        /// DrawingChangedCommand takes a nullable ear side so a binding can pass no side;
        /// OnDrawingChanged ignores null.
        /// </summary>
        void AddCommands()
        {
            UndoCommand = new DelegateCommand(OnUndoRequested);
            ClearCommand = new DelegateCommand(OnClearRequested);
            DrawingChangedCommand = new DelegateCommand<EarSide?>((EarSide? side) => { OnDrawingChanged(side); });
            CloseCommand = new DelegateCommand(OnCloseRequested);
        }

        /// <summary>
        /// Resets whichever canvases are registered, and does nothing before Initialize has created
        /// the dictionary. The undo stack is not touched. OnNavigatedFrom also uses this.
        /// </summary>
        void OnClearRequested()
        {
            if (DrawingCanvases == null)
            {
                return;
            }

            if (DrawingCanvases.ContainsKey(EarSide.Left))
            {
                DrawingCanvases[EarSide.Left]?.Reset();
            }

            if (DrawingCanvases.ContainsKey(EarSide.Right))
            {
                DrawingCanvases[EarSide.Right]?.Reset();
            }
        }

        public ICommand UndoCommand { get; protected set; }

        public ICommand ClearCommand { get; private set; }

        public ICommand DrawingChangedCommand { get; protected set; }

        public ICommand CloseCommand { get; private set; }

        /// <summary>
        /// Undoes the most recent change on the ear that made it; an empty stack makes this a
        /// no-op.
        /// </summary>
        void OnUndoRequested()
        {
            if (_UndoStack.Count > 0)
            {
                var side = _UndoStack.Pop();
                var canvas = DrawingCanvases[side];
                canvas.Undo();
            }
        }

        /// <summary>
        /// Asks each registered canvas to switch tools. The new tool value is not passed in the
        /// call.
        /// </summary>
        void ChangeToolTipEx()
        {
            if (DrawingCanvases.ContainsKey(EarSide.Right))
            {
                DrawingCanvases[EarSide.Right].ChangeToolType();
            }

            if (DrawingCanvases.ContainsKey(EarSide.Left))
            {
                DrawingCanvases[EarSide.Left].ChangeToolType();
            }
        }

        /// <summary>
        /// Both pushes Right and then Left, so the next two undos reverse Left first and then
        /// Right. A null side records nothing.
        /// </summary>
        void OnDrawingChanged(EarSide? side)
        {
            if (side.HasValue)
            {
                if (side.Value.ContainsSide(EarSide.Right))
                {
                    _UndoStack.Push(EarSide.Right);
                }

                if (side.Value.ContainsSide(EarSide.Left))
                {
                    _UndoStack.Push(EarSide.Left);
                }
            }
        }

        /// <summary>
        /// Publishes the closing event before navigating the main content region away, so
        /// subscribers act while this page is still current.
        /// </summary>
        void OnCloseRequested()
        {
            _EventAggregator?.GetEvent<AudiogramPageClosingEvent>().Publish();
            _RegionManager?.NavigateTo("MainSystemContentView").In("MainSystemContent", null);
        }

        /// <summary>
        /// The same pattern repeats for each overlay kind. Is…Enabled is true if either ear's
        /// status has the flag, and the Display getter ANDs the stored choice with it. A stored
        /// true therefore hides while the data is missing and shows again when it returns.
        /// </summary>
        bool _DisplayHostAC = false;
        public virtual bool IsHostACEnabled
        {
            get
            {
                return LeftAudiogramStatus.HasFlag(AudiogramStatus.HostAirConduction) || RightAudiogramStatus.HasFlag(AudiogramStatus.HostAirConduction);
            }
        }
        public bool DisplayHostAC
        {
            get
            {
                return IsHostACEnabled && _DisplayHostAC;
            }
            set
            {
                // SetProperty compares against the raw field, so a change raises notifications
                // even while the kind is disabled and the getter still returns false.
                if (SetProperty(ref _DisplayHostAC, value))
                {
                    DisplayAudiogramChanged(AudiogramStatus.HostAirConduction, DisplayHostAC);
                }
            }
        }

        /// <summary>
        /// Set from the patient audiogram during each per-ear rebuild.
        /// </summary>
        public bool UsingInSitu
        {
            get { return _UsingInSitu; }
            set { SetProperty(ref _UsingInSitu, value); }
        }
        bool _DisplayAC = false;
        public virtual bool IsACEnabled
        {
            get
            {
                return LeftAudiogramStatus.HasFlag(AudiogramStatus.AirConduction) || RightAudiogramStatus.HasFlag(AudiogramStatus.AirConduction);
            }
        }
        public bool DisplayAC
        {
            get
            {
                return IsACEnabled && _DisplayAC;
            }
            set
            {
                if (SetProperty(ref _DisplayAC, value))
                {
                    DisplayAudiogramChanged(AudiogramStatus.AirConduction, DisplayAC);
                }
            }
        }

        bool _DisplayInsitu = false;
        public virtual bool IsInSituEnabled
        {
            get
            {
                return LeftAudiogramStatus.HasFlag(AudiogramStatus.InSituAirConduction) || RightAudiogramStatus.HasFlag(AudiogramStatus.InSituAirConduction);
            }
        }
        public bool DisplayInSitu
        {
            get
            {
                return IsInSituEnabled && _DisplayInsitu;
            }
            set
            {
                if (SetProperty(ref _DisplayInsitu, value))
                {
                    DisplayAudiogramChanged(AudiogramStatus.InSituAirConduction, DisplayInSitu);
                }
            }
        }

        bool _DisplayBoneConduction = false;
        public virtual bool IsBoneConductionEnabled
        {
            get
            {
                return LeftAudiogramStatus.HasFlag(AudiogramStatus.BoneConduction) || RightAudiogramStatus.HasFlag(AudiogramStatus.BoneConduction);
            }
        }
        public bool DisplayBoneConduction
        {
            get
            {
                return IsBoneConductionEnabled && _DisplayBoneConduction;
            }
            set
            {
                if (SetProperty(ref _DisplayBoneConduction, value))
                {
                    DisplayAudiogramChanged(AudiogramStatus.BoneConduction, DisplayBoneConduction);
                }
            }
        }

        bool _DisplayUCL = false;
        public virtual bool IsUCLEnabled
        {
            get
            {
                return LeftAudiogramStatus.HasFlag(AudiogramStatus.UnComfortableLevel) || RightAudiogramStatus.HasFlag(AudiogramStatus.UnComfortableLevel);
            }
        }
        public bool DisplayUCL
        {
            get
            {
                return IsUCLEnabled && _DisplayUCL;
            }
            set
            {
                if (SetProperty(ref _DisplayUCL, value))
                {
                    DisplayAudiogramChanged(AudiogramStatus.UnComfortableLevel, DisplayUCL);
                }
            }
        }

        bool _DisplayInSituUCL = false;
        public virtual bool IsInsituUCLEnabled
        {
            get
            {
                return LeftAudiogramStatus.HasFlag(AudiogramStatus.InsituUnComfortableLevel) || RightAudiogramStatus.HasFlag(AudiogramStatus.InsituUnComfortableLevel);
            }
        }
        public bool DisplayInSituUCL
        {
            get
            {
                return IsInsituUCLEnabled && _DisplayInSituUCL;
            }
            set
            {
                if (SetProperty(ref _DisplayInSituUCL, value))
                {
                    DisplayAudiogramChanged(AudiogramStatus.InsituUnComfortableLevel, DisplayInSituUCL);
                }
            }
        }

        bool _DisplayAdultEquivalentAC = false;
        public virtual bool IsAdultEquivalentACEnabled
        {
            get
            {
                return LeftAudiogramStatus.HasFlag(AudiogramStatus.AdultEquivalentAirConduction) || RightAudiogramStatus.HasFlag(AudiogramStatus.AdultEquivalentAirConduction);
            }
        }
        public bool DisplayAdultEquivalentAC
        {
            get
            {
                return IsAdultEquivalentACEnabled && _DisplayAdultEquivalentAC;
            }
            set
            {
                if (SetProperty(ref _DisplayAdultEquivalentAC, value))
                {
                    DisplayAudiogramChanged(AudiogramStatus.AdultEquivalentAirConduction, DisplayAdultEquivalentAC);
                }
            }
        }

        bool _DisplayAdultEquivalentInSituAC = false;
        public virtual bool IsAdultEquivalentInSituACEnabled
        {
            get
            {
                return LeftAudiogramStatus.HasFlag(AudiogramStatus.AdultEquivalentInSituAirConduction) || RightAudiogramStatus.HasFlag(AudiogramStatus.AdultEquivalentInSituAirConduction);
            }
        }
        public bool DisplayAdultEquivalentInSituAC
        {
            get
            {
                return IsAdultEquivalentInSituACEnabled && _DisplayAdultEquivalentInSituAC;
            }
            set
            {
                if (SetProperty(ref _DisplayAdultEquivalentInSituAC, value))
                {
                    DisplayAudiogramChanged(AudiogramStatus.AdultEquivalentInSituAirConduction, DisplayAdultEquivalentInSituAC);
                }
            }
        }

        bool _DisplayAdultEquivalentInSituUCL = false;
        public virtual bool IsAdultEquivalentInSituUCLEnabled
        {
            get
            {
                return LeftAudiogramStatus.HasFlag(AudiogramStatus.AdultEquivalentInSituUnComfortableLevel) || RightAudiogramStatus.HasFlag(AudiogramStatus.AdultEquivalentInSituUnComfortableLevel);
            }
        }
        public bool DisplayAdultEquivalentInSituUCL
        {
            get
            {
                return IsAdultEquivalentInSituUCLEnabled && _DisplayAdultEquivalentInSituUCL;
            }
            set
            {
                if (SetProperty(ref _DisplayAdultEquivalentInSituUCL, value))
                {
                    DisplayAudiogramChanged(AudiogramStatus.AdultEquivalentInSituUnComfortableLevel, DisplayAdultEquivalentInSituUCL);
                }
            }
        }

        bool _DisplayAdultEquivalentUCL = false;
        public virtual bool IsAdultEquivalentUCLEnabled
        {
            get
            {
                return LeftAudiogramStatus.HasFlag(AudiogramStatus.AdultEquivalentUnComfortableLevel) || RightAudiogramStatus.HasFlag(AudiogramStatus.AdultEquivalentUnComfortableLevel);
            }
        }
        public bool DisplayAdultEquivalentUCL
        {
            get
            {
                return IsAdultEquivalentUCLEnabled && _DisplayAdultEquivalentUCL;
            }
            set
            {
                if (SetProperty(ref _DisplayAdultEquivalentUCL, value))
                {
                    DisplayAudiogramChanged(AudiogramStatus.AdultEquivalentUnComfortableLevel, DisplayAdultEquivalentUCL);
                }
            }
        }

        /// <summary>
        /// The four overlays below do not depend on audiogram data, so they have no enabled check.
        /// </summary>
        bool _DisplaySpeechBanana = false;
        public bool DisplaySpeechBanana
        {
            get
            {
                return _DisplaySpeechBanana;
            }
            set
            {
                SetProperty(ref _DisplaySpeechBanana, value);
            }
        }

        bool _DisplaySeverityOfLoss = false;
        public bool DisplaySeverityOfLoss
        {
            get
            {
                return _DisplaySeverityOfLoss;
            }
            set
            {
                SetProperty(ref _DisplaySeverityOfLoss, value);
            }
        }

        bool _DisplayFamiliarSounds = false;
        public bool DisplayFamiliarSounds
        {
            get
            {
                return _DisplayFamiliarSounds;
            }
            set
            {
                SetProperty(ref _DisplayFamiliarSounds, value);
            }
        }

        bool _DisplayPhonemes = false;
        public bool DisplayPhonemes
        {
            get
            {
                return _DisplayPhonemes;
            }
            set
            {
                SetProperty(ref _DisplayPhonemes, value);
            }
        }

        /// <summary>
        /// Recomputed during each ear rebuild from -10 and the intensities of that ear's curves.
        /// </summary>
        public double MinimumDecibel
        {
            get
            {
                return _MinimumDecibel;
            }
            set
            {
                SetProperty(ref _MinimumDecibel, value);
            }
        }

        public bool IsPhonemesCheckBoxVisible
        {
            get
            {
                return _IsPhonemesCheckBoxVisible;
            }
            set
            {
                SetProperty(ref _IsPhonemesCheckBoxVisible, value);
            }
        }

        ObservableCollection<ICurve> _LeftCurves;
        /// <summary>
        /// Replaced with a new collection on each rebuild. Sample replacement edits the current
        /// instance in place.
        /// </summary>
        public ObservableCollection<ICurve> LeftCurves
        {
            get
            {
                return _LeftCurves;
            }
            set
            {
                SetProperty(ref _LeftCurves, value);
            }
        }

        ObservableCollection<ICurve> _RightCurves;
        public ObservableCollection<ICurve> RightCurves
        {
            get
            {
                return _RightCurves;
            }
            set
            {
                SetProperty(ref _RightCurves, value);
            }
        }

        public ObservableCollection<SampleAudiogram> SampleAudiograms
        {
            get
            {
                return _SampleAudiograms;
            }
            set
            {
                SetProperty(ref _SampleAudiograms, value);
            }
        }

        SampleAudiogram _SelectedSampleAudiogram;
        /// <summary>
        /// Applies the new sample to both ears whether or not IsSampleAudiogramChecked is set, then
        /// tells bindings that the caption may have changed.
        /// </summary>
        public SampleAudiogram SelectedSampleAudiogram
        {
            get
            {
                return _SelectedSampleAudiogram;
            }
            set
            {
                if (SetProperty(ref _SelectedSampleAudiogram, value))
                {
                    DisplaySampleAudiogram();
                    RaisePropertyChanged("AverageHearingLossCaption");
                }
            }
        }

        /// <summary>
        /// Uses the average hearing loss text when the selected sample's Type equals AGE_AUDIOGRAM.
        /// Any other Type, or no selection (treated as an empty string), gives the typical loss
        /// text.
        /// </summary>
        public ObjectName AverageHearingLossCaption
        {
            get
            {
                var id = SelectedSampleAudiogram?.Type ?? string.Empty;

                return GetString((id == AGE_AUDIOGRAM) ? RunTimeStringIDs.AverageHearingLossText : RunTimeStringIDs.TypicalLossText);
            }
        }

        public bool IsPatientAudiogram
        {
            get { return _IsPatientAudiogram; }
            set
            {
                SetProperty(ref _IsPatientAudiogram, value);
            }
        }

        /// <summary>
        /// Only the change to checked does anything in the base class: it shows the selected
        /// sample. SampleAudiogramCheckChanged is virtual, so subclasses can act on unchecking.
        /// </summary>
        public bool IsSampleAudiogramChecked
        {
            get
            {
                return _IsSampleAudiogramChecked;
            }
            set
            {
                if (SetProperty(ref _IsSampleAudiogramChecked, value))
                {
                    SampleAudiogramCheckChanged();
                }
            }
        }
        /// <summary>
        /// Written by InitializeAudiograms for the left ear. The Is…Enabled getters read it.
        /// </summary>
        public AudiogramStatus LeftAudiogramStatus
        {
            get
            {
                return _LeftAudiogramStatus;
            }
            set
            {
                SetProperty(ref _LeftAudiogramStatus, value);
            }
        }
        public AudiogramStatus RightAudiogramStatus
        {
            get
            {
                return _RightAudiogramStatus;
            }
            set
            {
                SetProperty(ref _RightAudiogramStatus, value);
            }
        }

        /// <summary>
        /// Set true in the constructor and not changed in this class.
        /// </summary>
        public bool IsAudiogramViewModel { get; protected set; }

        public ColorItem SelectedColor
        {
            get
            {
                return _SelectedColor;
            }
            set
            {
                SetProperty(ref _SelectedColor, value);

            }
        }

        public ObservableCollection<Geometries> DrawingToolTypes
        {
            get { return _DrawingToolTypes; }
            set { _DrawingToolTypes = value; }
        }

        /// <summary>
        /// Calls ChangeToolTipEx on the registered canvases and then stores the value. Unlike most
        /// setters here, it does not go through SetProperty.
        /// </summary>
        public Geometries DrawingToolType
        {
            get
            {
                return _DrawingToolType;
            }
            set
            {
                ChangeToolTipEx();

                _DrawingToolType = value;
            }
        }


        /// <summary>
        /// Becomes true in OnNavigatedTo when the showNavigation parameter is present. Nothing in
        /// this class sets it back.
        /// </summary>
        private bool _ShowHeaderBar = false;
        public bool ShowHeaderBar
        {
            get
            {
                return _ShowHeaderBar;
            }
            set
            {
                SetProperty(ref _ShowHeaderBar, value);
            }
        }
        /// <summary>
        /// Changing either ear's date raises AudiogramDate and AudiogramTooltip, because both are
        /// computed from these values.
        /// </summary>
        private DateTimeOffset? RightAudiogramDate
        {
            get
            {
                return _RightAudiogramDate;
            }
            set
            {
                if (SetProperty(ref _RightAudiogramDate, value))
                {
                    RaisePropertyChanged("AudiogramDate");
                    RaisePropertyChanged("AudiogramTooltip");
                }
            }
        }
        private DateTimeOffset? LeftAudiogramDate
        {
            get
            {
                return _LeftAudiogramDate;
            }
            set
            {
                if (SetProperty(ref _LeftAudiogramDate, value))
                {
                    RaisePropertyChanged("AudiogramDate");
                    RaisePropertyChanged("AudiogramTooltip");
                }
            }
        }

        /// <summary>
        /// Returns the later of the two ear dates. If they are equal, the left date wins; if
        /// neither is set, DateTimeOffset.MinValue is returned, so bindings never receive null.
        /// </summary>
        public DateTimeOffset AudiogramDate
        {
            get
            {
                DateTimeOffset? date = (RightAudiogramDate.HasValue && (!LeftAudiogramDate.HasValue || RightAudiogramDate.Value.Ticks > LeftAudiogramDate.Value.Ticks))
                    ? RightAudiogramDate
                    : LeftAudiogramDate;

                return date ?? DateTimeOffset.MinValue;
            }
        }

        /// <summary>
        /// Returns the later of the two dates formatted as month/day/year, then "@" and a 24-hour
        /// time. It returns an empty string when both are null.
        /// </summary>
        private static string FormattedAudiogramDate(DateTimeOffset? dt1, DateTimeOffset? dt2)
        {
            DateTimeOffset? tempDate = null;
            if (dt1.HasValue)
            {
                if (dt2.HasValue)
                {
                    // Uses the DateTimeOffset comparison; equal values give dt2.
                    tempDate = dt1.Value > dt2.Value ? dt1 : dt2;  // Be sure always to show the latest
                }
                else
                {
                    tempDate = dt1;
                }
            }
            else
            {
                tempDate = dt2;
            }
            if (!tempDate.HasValue)
            {
                return string.Empty;
            }
            return string.Format("{0} @{1}", tempDate.Value.ToString("MM/dd/yy"), tempDate.Value.ToString("HH:mm"));
        }

        /// <summary>
        /// Builds one line for each displayed kind, in the order session AC, in-situ, host,
        /// separated by line breaks. Each line fills {0} of a localized format string with a date.
        /// </summary>
        public string AudiogramTooltip
        {
            get
            {
                // The session and in-situ lines use the session handler's creation dates, not the
                // combined per-ear dates held in this class.
                DateTimeOffset? dt1 = SessionHandler.LeftAudiogram?.CreationDate;
                DateTimeOffset? dt2 = SessionHandler.RightAudiogram?.CreationDate;
                string formattedDate = FormattedAudiogramDate(dt1, dt2);
                StringBuilder builder = new StringBuilder();
                if (DisplayAC)
                {
                    builder.AppendFormat(GetString(RunTimeStringIDs.SessionAudiogramTooltip).StringValue, formattedDate);
                }
                if (DisplayInSitu)
                {
                    if (builder.Length > 0)
                    {
                        builder.AppendLine();
                    }
                    builder.AppendFormat(GetString(RunTimeStringIDs.InsituAudiogramTooltip).StringValue, formattedDate);
                }
                if (DisplayHostAC)
                {
                    if (builder.Length > 0)
                    {
                        builder.AppendLine();
                    }
                    // The host line uses the host handler's own creation dates.
                    dt1 = _HostHandler.AudiogramLeft?.CreationDate;
                    dt2 = _HostHandler.AudiogramRight?.CreationDate;
                    formattedDate = FormattedAudiogramDate(dt1, dt2);
                    builder.AppendFormat(GetString(RunTimeStringIDs.NoahAudiogramTooltip).StringValue, formattedDate);
                }

                return builder.ToString();
            }
        }

        /// <summary>
        /// The Is…Enabled and Display getters compute their values rather than store them, so every
        /// pair is raised after any status or display change. AudiogramTooltip is raised too
        /// because it depends on the Display flags.
        /// </summary>
        protected void UpdateAudiogramsStatus()
        {
            RaisePropertyChanged("IsHostACEnabled");
            RaisePropertyChanged("DisplayHostAC");

            RaisePropertyChanged("IsACEnabled");
            RaisePropertyChanged("DisplayAC");

            RaisePropertyChanged("IsInSituEnabled");
            RaisePropertyChanged("DisplayInSitu");

            RaisePropertyChanged("IsBoneConductionEnabled");
            RaisePropertyChanged("DisplayBoneConduction");

            RaisePropertyChanged("IsUCLEnabled");
            RaisePropertyChanged("DisplayUCL");

            RaisePropertyChanged("IsInsituUCLEnabled");
            RaisePropertyChanged("DisplayInSituUCL");

            RaisePropertyChanged("IsAdultEquivalentACEnabled");
            RaisePropertyChanged("DisplayAdultEquivalentAC");

            RaisePropertyChanged("IsAdultEquivalentInSituACEnabled");
            RaisePropertyChanged("DisplayAdultEquivalentInSituAC");

            RaisePropertyChanged("IsAdultEquivalentInSituUCLEnabled");
            RaisePropertyChanged("DisplayAdultEquivalentInSituUCL");

            RaisePropertyChanged("IsAdultEquivalentUCLEnabled");
            RaisePropertyChanged("DisplayAdultEquivalentUCL");

            RaisePropertyChanged("AudiogramTooltip");
        }
        bool _IsSampleAudiogramChecked;
        AudiogramStatus _RightAudiogramStatus = AudiogramStatus.None;
        bool _UsingInSitu = false;
        AudiogramStatus _LeftAudiogramStatus = AudiogramStatus.None;

        /// <summary>
        /// Virtual hook; the base class ignores unchecking.
        /// </summary>
        protected virtual void SampleAudiogramCheckChanged()
        {
            if (IsSampleAudiogramChecked)
            {
                DisplaySampleAudiogram();
            }
        }

        /// <summary>
        /// The base class ignores both arguments and refreshes everything. Subclasses can react to
        /// the specific kind.
        /// </summary>
        protected virtual void DisplayAudiogramChanged(AudiogramStatus audiogramStatus, bool isVisible)
        {
            UpdateAudiogramsStatus();
        }

        /// <summary>
        /// Falls back to the selected sample. The same sample values go to both ears, and a null
        /// sample with no selection does nothing.
        /// </summary>
        protected virtual void DisplaySampleAudiogram(SampleAudiogram sampleAudiogram = null)
        {
            if (sampleAudiogram == null)
            {
                sampleAudiogram = SelectedSampleAudiogram;
            }

            if (sampleAudiogram != null)
            {
                ReplaceSampleAudiogram(RightCurves, sampleAudiogram.SampleValues);
                ReplaceSampleAudiogram(LeftCurves, sampleAudiogram.SampleValues);
            }
        }

        /// <summary>
        /// Writes the sample's points into the first HearingArea curve. Removing the curve and
        /// inserting it again at the same index makes the ObservableCollection raise remove and add
        /// notifications for it. A null collection, or one with no HearingArea curve, is left
        /// unchanged.
        /// </summary>
        protected void ReplaceSampleAudiogram(ObservableCollection<ICurve> curves, IAudiogramCurve curve)
        {
            ICurve foundCurve = curves?.OfType<AudiogramCurve>().FirstOrDefault(c => c.Type == AudiogramCurveType.HearingArea);
            if (foundCurve != null)
            {
                int idx = curves.IndexOf(foundCurve);
                curves.RemoveAt(idx);
                foundCurve.CurvePoints.Clear();
                foundCurve.CurvePoints.AddRange(curve.CurvePoints);
                curves.Insert(idx, foundCurve);
            }
        }

        /// <summary>
        /// A side flag that contains both ears rebuilds both, one at a time, and status
        /// notifications are raised once at the end.
        /// </summary>
        protected virtual void UpdateAudiograms(EarSide side)
        {
            if (side.ContainsSide(EarSide.Right))
            {
                RightAudiogramDate = InitializeAudiograms(EarSide.Right);
            }

            if (side.ContainsSide(EarSide.Left))
            {
                LeftAudiogramDate = InitializeAudiograms(EarSide.Left);
            }

            UpdateAudiogramsStatus();
        }

        /// <summary>
        /// Session audiogram changes rebuild both ears and ignore the side in the event arguments.
        /// </summary>
        void OnAudiogramChanged(EventArgs<EarSide> obj)
        {
            UpdateAudiograms(EarSide.Both);
        }

        void OnPediatricsAudiogramInputChangedEvent(EventArgs obj)
        {
            UpdateAudiograms(EarSide.Both);
        }

        /// <summary>
        /// Only the ear whose connection changed is rebuilt.
        /// </summary>
        void OnConnectionStatusChanged(EarSide side)
        {
            UpdateAudiograms(side);
        }

        void OnProductChanged(EventArgs<EarSide> obj)
        {
            // Null event arguments are treated as both ears.
            UpdateAudiograms(obj?.Value ?? EarSide.Both);
        }

        /// <summary>
        /// Called once from Initialize. The handlers rebuild curves on connection, product, fit and
        /// audiogram-input events.
        /// </summary>
        protected virtual void SubscribeToDomainEvents()
        {
            if (EventAggregator != null)
            {
                EventAggregator.GetEvent<ConnectionStatusChangedEvent>().Subscribe(OnConnectionStatusChanged);
                EventAggregator.GetEvent<ProductActivatedEvent>().Subscribe(OnProductChanged);
                EventAggregator.GetEvent<ProductClearedEvent>().Subscribe(OnProductChanged);
                EventAggregator.GetEvent<InitialFitCompletedEvent>().Subscribe(OnProductChanged);
                EventAggregator.GetEvent<SessionAudiogramChangedEvent>().Subscribe(OnAudiogramChanged);
                EventAggregator.GetEvent<PediatricsAudiogramInputChangedEvent>().Subscribe(OnPediatricsAudiogramInputChangedEvent);
            }
        }

        /// <summary>
        /// Removes the same handlers that SubscribeToDomainEvents added. Dispose calls it before
        /// base.Dispose.
        /// </summary>
        protected virtual void UnsubscribeDomainEvents()
        {
            if (EventAggregator != null)
            {
                EventAggregator.GetEvent<ConnectionStatusChangedEvent>().Unsubscribe(OnConnectionStatusChanged);
                EventAggregator.GetEvent<ProductActivatedEvent>().Unsubscribe(OnProductChanged);
                EventAggregator.GetEvent<ProductClearedEvent>().Unsubscribe(OnProductChanged);
                EventAggregator.GetEvent<InitialFitCompletedEvent>().Unsubscribe(OnProductChanged);
                EventAggregator.GetEvent<SessionAudiogramChangedEvent>().Unsubscribe(OnAudiogramChanged);
                EventAggregator.GetEvent<PediatricsAudiogramInputChangedEvent>().Unsubscribe(OnPediatricsAudiogramInputChangedEvent);
            }
        }

        public override void Dispose()
        {
            UnsubscribeDomainEvents();
            base.Dispose();
        }

        /// <summary>
        /// Returning true makes Prism reuse this instance for every navigation to the view.
        /// </summary>
        public bool IsNavigationTarget(NavigationContext navigationContext)
        {
            return true;
        }

        /// <summary>
        /// Leaving the page wipes both drawing canvases.
        /// </summary>
        public void OnNavigatedFrom(NavigationContext navigationContext)
        {
            OnClearRequested();
        }

        public void OnNavigatedTo(NavigationContext navigationContext)
        {
            // The parameter only needs to be present; its value is ignored, and the key is
            // compared case-insensitively.
            if (navigationContext.Parameters.Any(x => x.Key.Equals("showNavigation", StringComparison.OrdinalIgnoreCase)))
            {
                ShowHeaderBar = true;


                Logger.Log(string.Format("Opening Counseling Audiogram"), Category.Info);
            }

            // Runs after Initialize has set IsInitialized, so it rebuilds curves without resetting
            // the display toggles.
            InitializeAudiograms();
        }
    }
}
