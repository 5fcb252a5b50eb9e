/*
 * Builds the gain-chart data for one ear side of a summary report from a program's curves. The
 * constructor records whether satisfy (acceptance) mode is on for the ear side. Only when a
 * program is supplied does it then read the compression mode, fill GainCurves and set up the
 * frequency-lowering bar, in that order. GainCurves holds the program's soft maximum-gain curve
 * and MSG clamping curve as they are, plus clones of the response and target curves that are
 * trimmed to the allowed gain frequencies and clamped to gain limits. Dispose clears the points of
 * every curve except those taken directly from the program.
 */
using DRANOZA.Fitting.Preferences;
using CyveZo.Fuse2.Domain;
using CyveZo.Fuse2.Domain.Interfaces;
using CyveZo.Fuse2.FittingFrameWorkAPI.Interfaces;
using CyveZo.Fuse2.StringService.Interfaces;
using CyveZo.Fuse2.Summary.Models;
using CyveZo.Fuse2.UICommon;
using CyveZo.Fuse3.Configuration.Interfaces;
using CyveZo.Fuse3.Dialogs.Interfaces;
using CyveZo.Fuse3.DomainSupport;
using CyveZo.Fuse3.DomainSupport.Interfaces;
using CyveZo.Fuse3.Shared.Common;
using CyveZo.Fuse3.FittingFrameworkAPI.Interfaces;
using CyveZo.XPlatform.Common;
using CyveZo.XPlatform.Curves;
using CyveZo.XPlatform.FittingRules;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Media;

namespace CyveZo.Fuse2.Summary.ViewModels
{
    /// <summary>
    /// Contains all necessary information to print a gains chart for one ear side.
    /// </summary>
    public class GainsChartViewModel : ReportSectionBase
    {
        #region Nested Types

        /// <summary>
        /// String IDs registered with the string service by AddStrings in the constructor and
        /// removed again in Dispose; GetString resolves them to display text.
        /// </summary>
        internal static class RunTimeStringIDs
        {
            public const String FrequencyTitle = "2836";
            public const String DecibleTitle = "3718";
            public const String TARGET_RULE = "3149";
            public const String SOFT = "3563";
            public const String AVERAGE = "3564";
            public const String LOAD = "3565";
            public const String CURRENT = "8017";
            public const String ENDING = "8018";
            public const String MSGToolTip = "9654";
            public const String MPOToolTip = "5343";
            public const String GAIN = "7962";
            public const String FrequencyLoweringToolTipVeryMild = "9956";
            public const String FrequencyLoweringToolTipMild = "9869";
            public const String FrequencyLoweringToolTipModerate = "9870";
            public const String FrequencyLoweringToolTipStrong = "9871";
            public const String AboveFOG = "10769";
            public const String FeedbackGuard = "10767";
        }

        #endregion

        #region Constants

        /// <summary>
        /// Min value of gains
        /// </summary>
        private const Double MIN_INTENSITY = 0.0;

        /// <summary>
        /// Max value of gains
        /// </summary>
        private const Double MAX_INTENSITY = 200.0;

        #endregion

        #region Fields

        private IUIProgram _UIProgram;
        private IFittingAPISessionPropertiesHandler _Session;
        private IFittingAPISatisfyHandler _Satisfy;
        private IFittingAPIFeaturesHandler _FeaturesHandler;
        private IFittingAPIFittingRuleHandler _FittingRuleHandler;
        private IPreferenceService _PreferenceService;
        private IConfigMan _ConfigMan;

        private Boolean _IsLinearCompression;
        private Boolean _IsMSGClampingVisible;
        private Boolean _IsMediumBandAvailable;
        private Boolean _AcceptanceManagerOn;
        /// <summary>
        /// Mixed ownership: the soft maximum-gain curve and the MSG clamping curve are the
        /// program's own instances, while the response and target entries are clones made in
        /// AddCurvesForMainFrequencies.
        /// </summary>
        private ObservableCollection<ICurve> _GainCurves;
        private ObjectName _TargetRule;
        private Int16 _FrequencyLoweringStartFrequency;
        private Int16 _FrequencyLoweringEndFrequency;
        private Boolean _IsFrequencyLoweringVisible;
        private String _FrequencyLoweringToolTip;

        #endregion

        #region Properties

        /// <summary>Flag signifying the program is linear</summary>
        public Boolean IsLinearCompression
        {
            get => _IsLinearCompression;
            private set => SetProperty(ref _IsLinearCompression, value);
        }

        /// <summary>
        /// Set only by InitializeGainCurves: true when the program reports gain clamping enabled
        /// and its clamping curve was added to GainCurves.
        /// </summary>
        public Boolean IsMSGClampingVisible
        {
            get => _IsMSGClampingVisible;
            private set => SetProperty(ref _IsMSGClampingVisible, value);
        }

        /// <summary>
        /// Title for frequency 
        /// </summary>
        public ObjectName FrequencyTitle
        {
            get => GetString(RunTimeStringIDs.FrequencyTitle);
        }

        /// <summary>
        /// Title for decible
        /// </summary>
        public ObjectName DecibleTitle
        {
            get => GetString(RunTimeStringIDs.DecibleTitle);
        }

        /// <summary>
        /// Say we have two medium channels
        /// </summary>
        public Boolean IsMediumBandAvailable
        {
            get => _IsMediumBandAvailable;
            private set => SetProperty(ref _IsMediumBandAvailable, value);
        }

        /// <summary>
        /// if we are in satisfy support or not 
        /// </summary>
        public Boolean AcceptanceManagerOn
        {
            get => _AcceptanceManagerOn;
            private set => SetProperty(ref _AcceptanceManagerOn, value);
        }

        /// <summary>
        /// Curve Collection for the chart
        /// </summary>
        public ObservableCollection<ICurve> GainCurves
        {
            get => _GainCurves;
            private set => SetProperty(ref _GainCurves, value);
        }

        /// <summary>
        /// Target Rule currently in-use
        /// </summary>
        public ObjectName TargetRule
        {
            // Recomputed from the fitting rule handler on every read, so it follows the handler's
            // current target rule rather than the value stored at construction.
            get => GetTargetRuleObjectName();
            private set => SetProperty(ref _TargetRule, value);
        }
        /// <summary>
        /// Is MaRIE not in use, 
        /// then start frequency for frequency lowering bar
        /// else 0 signifying goes to the left will just 
        /// render the bar from the beginning
        /// </summary>
        public Int16 FrequencyLoweringStartFrequency
        {
            get => _FrequencyLoweringStartFrequency;
            private set => SetProperty(ref _FrequencyLoweringStartFrequency, value);
        }
        /// <summary>
        /// Is MaRIE not in use, 
        /// then end frequency for frequency lowering bar
        /// else 0 signifying goes to the right will just 
        /// render the bar from the beginning
        /// </summary>
        public Int16 FrequencyLoweringEndFrequency
        {
            get => _FrequencyLoweringEndFrequency;
            private set => SetProperty(ref _FrequencyLoweringEndFrequency, value);
        }

        /// <summary>
        /// Flag determines the visiblity of frequency lowering bar
        /// </summary>
        public Boolean IsFrequencyLoweringVisible
        {
            get => _IsFrequencyLoweringVisible;
            private set => SetProperty(ref _IsFrequencyLoweringVisible, value);
        }

        /// <summary>
        /// Filled by GeFrequencyLoweringToolTip from the level reported by the features handler;
        /// stays null when the bar is never set up.
        /// </summary>
        public String FrequencyLoweringToolTip
        {
            get => _FrequencyLoweringToolTip;
            set => SetProperty(ref _FrequencyLoweringToolTip, value);
        }
        #endregion

        #region Constructor

        /// <summary>
        /// Initializer
        /// </summary>
        public GainsChartViewModel(
            IStringServiceManager stringService,
            ICyveZoDialogService cyvezoDialogService,
            SummaryReportType sectionReportType,
            EarSide earSide,
            IFittingAPISessionPropertiesHandler sessionProperties,
            IFittingAPIFittingRuleHandler fittingRuleHandler,
            IFittingAPISatisfyHandler satisfy,
            IUIProgram uiProgram,
            IPreferenceService preferenceService,
            IConfigMan configMan,
            IFittingAPIFeaturesHandler featuresHandler)
            : base(stringService, cyvezoDialogService, sectionReportType, earSide)
        {
            AddStrings(typeof(RunTimeStringIDs));
            _ConfigMan = configMan;
            _PreferenceService = preferenceService;
            _Session = sessionProperties;
            _Satisfy = satisfy;
            _UIProgram = uiProgram;
            _FeaturesHandler = featuresHandler;
            _FittingRuleHandler = fittingRuleHandler;

            // A null satisfy handler counts as acceptance mode being off.
            AcceptanceManagerOn = _Satisfy?.IsSatisfyEnabled(EarSide) ?? false;
            // Must be set before InitializeGainCurves, which chooses between full and
            // middle-trimmed curve collections from this flag.
            IsMediumBandAvailable = true;

            TargetRule = GetTargetRuleObjectName();
            // Without a program, GainCurves stays null and every flag keeps its default of false,
            // so the chart has nothing to draw.
            if (_UIProgram != null)
            {
                // The order matters: InitializeGainCurves reads AcceptanceManagerOn and
                // IsMediumBandAvailable, which are set above.
                UpdateLinearCompressionMode(_UIProgram.ProgramIndex);
                InitializeGainCurves();
                InitializeFrequiencyLoweringBar();
            }
        }

        #endregion

        /// <summary>
        /// Clean memory
        /// </summary>
        public override void Dispose()
        {
            base.Dispose();
            // Undoes the AddStrings registration made in the constructor.
            RemoveStrings(typeof(RunTimeStringIDs));

            // Clears the points of each curve owned by this view model and then the collection before
            // dropping the reference. Null entries and curves shared with the program are skipped.
            if (GainCurves != null)
            {
                foreach (var gainCurvej in GainCurves)
                {
                    if (gainCurvej != null
                        && !ReferenceEquals(gainCurvej, _UIProgram?.DisplayMSGClampingCurve)
                        && !(_UIProgram?.DisplayMaximumGains?.Any(c => ReferenceEquals(c, gainCurvej)) ?? false))
                    {
                        gainCurvej.CurvePoints?.Clear();
                    }
                }
                GainCurves.Clear();

                GainCurves = null;
            }
        }

        private void UpdateLinearCompressionMode(Int32 programIndex)
        {
            var feature = _FeaturesHandler.GetProgramFeatureById(EarSide, FeatureIDs.JALLERIX_CompressionMode, programIndex) as Feature;
            // A missing feature, or a value that is not a FeatureValue, yields a null ID, which
            // does not equal Linear, so the flag is false.
            IsLinearCompression = (feature?.FeatureValue as FeatureValue)?.FeatureValueId == FeatureValueIDs.Linear;
        }

        private void InitializeFrequiencyLoweringBar()
        {
            // Under MaRIE features and restrictions the bar stays hidden, with start and end
            // frequencies left at 0.
            if (_Session.UseMaRIEFeaturesAndRestrictions())
            {
                return;
            }
            var feature = _UIProgram?.Features?.FirstOrDefault(f => f.FeatureID == FeatureIDs.FreqLoweringLevel);
            if (feature != null && feature.FeatureValue != null)
            {
                var featureValueObj = feature.FeatureValue as IFeatureValue;
                // A value that cannot be cast to IFeatureValue gives a null ID, which also counts
                // as "not off", so the bar is still attempted.
                if (featureValueObj?.FeatureValueId != FeatureValueIDs.FrequencyLoweringOffValue)
                {
                    // Defaults so that the bar spans 0 to 0 if the handler leaves these unset;
                    // GetValueOrDefault below also maps a returned null to 0.
                    Int16? startFrequency = (Int16)0;
                    Int16? endFrequency = (Int16)0;
                    String level = String.Empty;
                    // With no features handler the call is skipped and level stays empty, so
                    // GeFrequencyLoweringToolTip hides the bar again.
                    this._FeaturesHandler?.GetFrequencyLoweringEvaluationGraph(EarSide, out level, out startFrequency, out endFrequency, _UIProgram.ProgramIndex);
                    FrequencyLoweringStartFrequency = startFrequency.GetValueOrDefault();
                    FrequencyLoweringEndFrequency = endFrequency.GetValueOrDefault();
                    IsFrequencyLoweringVisible = true;
                    // Must come after the visibility flag is set, because an unrecognised level
                    // resets IsFrequencyLoweringVisible to false.
                    GeFrequencyLoweringToolTip(level);
                }
            }
        }

        private void GeFrequencyLoweringToolTip(String level)
        {
            String id = String.Empty;
            // Case-sensitive match on exactly four level names; any other value, such as "Level3"
            // or an empty string, clears the tooltip and hides the bar.
            switch (level)
            {
                case "Level1":
                    id = RunTimeStringIDs.FrequencyLoweringToolTipVeryMild;
                    break;
                case "Level2":
                    id = RunTimeStringIDs.FrequencyLoweringToolTipMild;
                    break;
                case "Level4":
                    id = RunTimeStringIDs.FrequencyLoweringToolTipModerate;
                    break;
                case "Level6":
                    id = RunTimeStringIDs.FrequencyLoweringToolTipStrong;
                    break;
                default:
                    FrequencyLoweringToolTip = String.Empty;
                    IsFrequencyLoweringVisible = false;
                    return;
            }
            FrequencyLoweringToolTip = GetString(id).StringValue;
        }

        private void InitializeGainCurves()
        {
            //First in display should be no error
            GainCurves = new ObservableCollection<ICurve>();

            // The program's own curve instance is added here, not a clone, which is why Dispose
            // leaves its points alone.
            ICurve gainStandardCurve = _UIProgram?.DisplayMaximumGains?.FirstOrDefault(x => x.SoundInputLevel == InputLevel.Soft);
            if (gainStandardCurve != null)
                GainCurves.Add(gainStandardCurve);

            // The clamping curve is likewise added as the program's instance; GainCurves keeps
            // insertion order: soft maximum gain, clamping, responses, then targets.
            if (_UIProgram != null && _UIProgram.IsGainClampingEnabled(true))
            {
                IsMSGClampingVisible = true;
                GainCurves.Add(_UIProgram.DisplayMSGClampingCurve);
            }
            else
            {
                IsMSGClampingVisible = false;
            }

            CurveCollection displayResponses, satisfyCurrentResponses, displayTargets;
            // The else branch replaces each collection with just its first and last curve through
            // RemoveMiddleCurve.
            if (IsMediumBandAvailable)
            {
                displayResponses = _UIProgram.Responses;
                satisfyCurrentResponses = _UIProgram.SatisfyCurrentResponses;
                displayTargets = _UIProgram?.DisplayTargets;
            }
            else
            {
                displayResponses = RemoveMiddleCurve(_UIProgram.Responses);
                satisfyCurrentResponses = RemoveMiddleCurve(_UIProgram.SatisfyCurrentResponses);
                displayTargets = RemoveMiddleCurve(_UIProgram?.DisplayTargets);
            }

            // SetSatisfyCurveType retypes the program's own curves in place before they are
            // cloned, and it expects non-null collections.
            if (AcceptanceManagerOn)
            {
                //Let's organize a bit the difference between curves
                SetSatisfyCurveType(satisfyCurrentResponses, CurveType.SatisfyGains);
                //change from CurrLastAcceptanceGains to what it previous was to get gains table to look correct
                //SatisfyCurrentResponses - Baseline of SatisfyTool - the satisfy tool is measured from the dotted line (which is the color it previously got based on the linear compression)
                AddCurvesForMainFrequencies(satisfyCurrentResponses, CurveType.DisplayResponses);
                // The program's display responses are retyped in place as well as in the clones
                // added next, so the program keeps the SatisfyGains type after this view model is
                // built.
                SetSatisfyCurveType(displayResponses, CurveType.SatisfyGains);
                AddCurvesForMainFrequencies(displayResponses, CurveType.SatisfyGains);
            }
            else
            {
                // Outside acceptance mode only the current responses are shown, typed as
                // DisplayResponses.
                AddCurvesForMainFrequencies(displayResponses, CurveType.DisplayResponses);
            }

            //Displaytargets should always be above responses
            AddCurvesForMainFrequencies(displayTargets, CurveType.Target);
        }

        /// <summary>
        /// Returns a new collection holding elements 0 and 2 only when exactly three curves are
        /// given; for example, [soft, medium, loud] becomes [soft, loud]. A null collection or any
        /// other count gives an empty collection.
        /// </summary>
        private CurveCollection RemoveMiddleCurve(CurveCollection curveCollectionToRemoveFrom)
        {
            CurveCollection tempGainCurves = new CurveCollection();
            if (curveCollectionToRemoveFrom != null && curveCollectionToRemoveFrom.Count == 3)
            {
                tempGainCurves.Add(curveCollectionToRemoveFrom[0]);
                tempGainCurves.Add(curveCollectionToRemoveFrom[2]);
            }
            return tempGainCurves;
        }

        /// <summary>
        /// Changes the CurveType of every curve in the passed collection itself, not of a copy.
        /// </summary>
        private void SetSatisfyCurveType(CurveCollection satisfyCurves, CurveType curveType)
        {
            foreach (IDomainCurve curve in satisfyCurves)
            {
                curve.CurveType = curveType;
            }
        }

        /// <summary>
        /// Null or empty sources add nothing. Otherwise the clone is trimmed, clamped, optionally
        /// retyped and appended to GainCurves, so GainCurves must already exist.
        /// </summary>
        private void AddCurvesForMainFrequencies(CurveCollection sourceCurves, CurveType newCurvesType = CurveType.Unknown)
        {
            if (sourceCurves == null || sourceCurves.Count == 0)
            {
                return;
            }

            // Read once for all curves; it is only used for curve types that allow negative gain.
            Double minGainLimit = _Session.GetMinimumGainLimit(EarSide);
            CurveCollection newCurves = sourceCurves.Clone() as CurveCollection;

            foreach (IDomainCurve curve in newCurves)
            {
                //Clear curve with extra level points not supported in JALLERIX
                var allowedGainFrequencies = EarSide == EarSide.Left ? _Session.GainFrequencies(EarSide.Left) : FittingRuleConstants.DefaultGainFrequencies;
                // Materialised with ToList so that points can be removed from CurvePoints without
                // changing the sequence still being enumerated.
                var extraPoints = curve.CurvePoints.Where(p => !allowedGainFrequencies.Contains(p.Frequency)).ToList();
                extraPoints.ForEach(p =>
                {
                    curve.CurvePoints.Remove(p);
                });

                Double gainCurveMinLimit = 0;
                // Checked before the retype below, so whether negative values are allowed depends
                // on the source curve's type, not on newCurvesType. For example, with a session
                // minimum of -10, a curve that supports negative values is clamped to [-10, 200]
                // and any other curve to [0, 200].
                if (curve.IsCurveTypeSupportingNegativeValues())
                {
                    gainCurveMinLimit = minGainLimit;
                }

                curve.ApplyMaxLimit(MAX_INTENSITY);
                curve.ApplyMinLimit(gainCurveMinLimit);

                // Unknown, the default, means the cloned curves keep their existing types.
                if (newCurvesType != CurveType.Unknown)
                {
                    curve.CurveType = newCurvesType;
                }
            }
            GainCurves.AddRange(newCurves);
        }

        private ObjectName GetCurveInputLevelString(IDomainCurve gainCurveI)
        {
            // Maps Soft, Medium and Loud to their label strings; any other input level gets an
            // empty ObjectName.
            if (gainCurveI.SoundInputLevel == InputLevel.Soft)
            {
                return GetString(RunTimeStringIDs.SOFT);
            }
            else if (gainCurveI.SoundInputLevel == InputLevel.Medium)
            {
                return GetString(RunTimeStringIDs.AVERAGE);
            }
            else if (gainCurveI.SoundInputLevel == InputLevel.Loud)
            {
                return GetString(RunTimeStringIDs.LOAD);
            }
            return new ObjectName();
        }

        /// <summary>
        /// Get the legend line color for the ear side
        /// </summary>
        /// <returns></returns>
        private Color GenerateLegendLineColors()
        {
            Color color;
            if (EarSide == EarSide.Right)
            {
                if (Application.Current.TryFindResource("RightEarColor") is Color)
                {
                    color = (Color)Application.Current.TryFindResource("RightEarColor");
                }
                else
                {
                    color = (Color)ColorConverter.ConvertFromString("#FFBC1F34");
                }
            }
            else
            {
                if (Application.Current.TryFindResource("RightEarColor") is Color)
                {
                    color = (Color)Application.Current.TryFindResource("LeftEarColor");
                }
                else
                {
                    color = (Color)ColorConverter.ConvertFromString("#FF333392");
                }
            }
            return color;
        }

        /// <summary>
        /// Get target Rule associated whether its fitting rule or not
        /// </summary>
        /// <returns></returns>
        private ObjectName GetTargetRuleObjectName()
        {
            // Fallback when there is no handler or rule, or when neither name source below is
            // filled.
            var targetRule = new ObjectName(-1, string.Empty);
            if (_FittingRuleHandler?.TargetRule != null)
            {
                if (!String.IsNullOrEmpty(_FittingRuleHandler?.TargetRule?.Name))
                {
                    targetRule = GetString(_FittingRuleHandler.TargetRule.Name);
                }

                // When both a name and a NameId default value are present, the default value wins
                // because it is assigned last.
                if (!String.IsNullOrEmpty(_FittingRuleHandler?.TargetRule?.NameId?.DefaultValue))
                {
                    targetRule = new ObjectName(-1, _FittingRuleHandler.TargetRule.NameId.DefaultValue);
                }
            }

            return targetRule;
        }
    }
}
