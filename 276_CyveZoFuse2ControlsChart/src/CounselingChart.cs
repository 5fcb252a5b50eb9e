/*
 * Extends the audiogram chart with counseling overlays drawn on top of the measured curves: shaded
 * hearing-loss severity bands with text labels, phoneme letters, familiar-sound pictures, a speech
 * banana range and an average hearing loss (AHL) range. BuildChartSeries creates a fixed, ordered
 * list of line and range series. InitializeChart builds the annotation lists once and then applies
 * the visibility flags. After that, each dependency property change arrives by name in
 * OnPropertyChanged and goes to a Handle method. That method either fills, hides or clears series
 * points, or adds or removes the shared annotation objects on PlotModel, and then asks for a
 * refresh. The familiar-sound pictures are rendered from XAML control templates into PNG bytes.
 * Dispose takes the overlays off before the base class is disposed.
 */
using System.Collections.Specialized;
using CyveZo.Fuse2.Controls.Chart.Helpers;
using CyveZo.Fuse2.Controls.Chart.Series;
using CyveZo.Fuse3.DomainSupport;
using CyveZo.Fuse3.Logging;
using CyveZo.XPlatform.Common;
using CyveZo.XPlatform.Logging.Interfaces;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using CyveZo.XPlatform.Curves;
using OxyPlot;
using OxyPlot.Annotations;
using OxyPlot.Series;
using Color = System.Windows.Media.Color;

namespace CyveZo.Fuse2.Controls.Chart
{
    /// <summary>
    /// The annotation lists stay null until InitializeChart runs InitializeAnnotations, and again
    /// after Dispose; until then the Draw and Clear helpers for phonemes, severity labels and
    /// sounds add or remove nothing.
    /// </summary>
    public class CounselingChart : AudiogramChart
    {
        #region ConstFields

        /// <summary>
        /// Suffix used in two places: appended to a sound name it forms the resource key of the
        /// geometry template, and it marks the Tag of each sound image annotation so
        /// UpdateFamiliarSoundsAnnotations can find those annotations and strip the suffix to get
        /// the name back.
        /// </summary>
        private const string FAMILIAR_SOUNDS_PREDICATE = "GeometryControlTemplate";
        private const double FAMILIAR_SOUNDS_SCALE = 0.05;

        /// <summary>
        /// Pixel width and height of the square bitmap each familiar-sound template is rendered
        /// into.
        /// </summary>
        private const int _ImageSize = 60;
        /// <summary>
        /// Layout size of the template control and of the rectangle painted with it; the scale in
        /// GetImageBytesFor shrinks this size to _ImageSize.
        /// </summary>
        private const double _ImageControlSize = 256d;

        /// <summary>
        /// Range IDs used to find each RangeSeries in ChartSeries by ordinal, case-sensitive
        /// comparison; the values passed to the RangeSeries constructors in BuildChartSeries must
        /// match these.
        /// </summary>
        private const string SPEECH_BANANA = "SpeechBanana";
        private const string MILD = "Mild";
        private const string MODERATE = "Moderate";
        private const string SEVERE = "Severe";
        private const string PROFOUND = "Profound";
        private const string AHL = "AHL";

        #endregion ConstFields
        #region StaticFields

        /// <summary>
        /// Translucent fill colours of the four severity bands, assigned in the static constructor.
        /// </summary>
        private static readonly Color MildRangeColor;
        private static readonly Color ModerateRangeColor;
        private static readonly Color SevereRangeColor;
        private static readonly Color ProfoundRangeColor;

        #endregion StaticFields
        #region Fields

        /// <summary>
        /// One entry per familiar sound: name, relative size and data position (X as frequency, Y
        /// as level on the chart axes). The name is also the resource key prefix and the key in
        /// GetImages, so two entries with the same name would make Dictionary.Add throw. The size
        /// is a fraction scaled by the control size: Bird at 800 by 600 pixels becomes 800*1.0*0.05
        /// = 40 wide and 600*0.81*0.05 = 24.3 high.
        /// </summary>
        private readonly Tuple<string, Size, DataPoint>[] _FamiliarSoundNamesSizesPositions =
            new Tuple<string, Size,
                DataPoint>[]
                {
                    new Tuple<string, Size,
                        DataPoint>("Bird", new Size(1.0d, 0.81d), new DataPoint(6000.0d, 10.0d)),
                    new Tuple<string, Size,
                        DataPoint>("Motorcycle", new Size(0.53d, 1.0d), new DataPoint(170.0d, 100.0d)),
                    new Tuple<string, Size, DataPoint>("Dog", new Size(1.0d, 0.95d), new DataPoint(500.0d, 75.0d)),
                    new Tuple<string, Size, DataPoint>("Water", new Size(0.83d, 1.0d), new DataPoint(150.0d, 25.0d)),
                    new Tuple<string, Size,
                        DataPoint>("Talking", new Size(1.0d, 0.89d), new DataPoint(1000.0d, 45.0d)),
                    new Tuple<string, Size, DataPoint>("Piano", new Size(1.0d, 1.0d), new DataPoint(1000.0d, 80.0d)),
                    new Tuple<string, Size,
                        DataPoint>("PhoneRinging", new Size(1.0d, 0.63d), new DataPoint(3000.0d, 90.0d)),
                    new Tuple<string, Size,
                        DataPoint>("Whispering", new Size(1.0d, 1.0d), new DataPoint(4000.0d, 20.0d))
                };

        /// <summary>
        /// Passed by reference to InternationalFontHelpers whenever a severity label text changes,
        /// so that helper can read and update it across calls.
        /// </summary>
        private FontFamily _CachedFont;
        /// <summary>
        /// The same annotation objects are created once and then added to or removed from
        /// PlotModel.Annotations on each toggle, rather than being rebuilt.
        /// </summary>
        private List<Annotation> _Phonemes;
        private List<Annotation> _LossSeverityAnnotations;
        private List<Annotation> _FamiliarSounds;
        #endregion Fields

        #region Constructor

        public CounselingChart()
        {

        }
        #endregion Constructor

        #region Initialization

        /// <summary>
        /// The setup block runs only while IsChartInitialized is false, but the refresh at the end
        /// runs on every call.
        /// </summary>
        internal override void InitializeChart()
        {
            if (!IsChartInitialized)
            {
                base.InitializeChart();
                // InitializeAnnotations must come before the Handle calls, because they add these
                // lists to PlotModel and would find null lists otherwise.
                InitializeAnnotations();
                HandlePhonemesVisible();
                HandleSeverityVisible();
                HandleSpeechBananaVisible();
                HandleFamiliarSoundVisible();
                // HandleCurvesChanged also covers the AHL range and, a second time, the speech
                // banana.
                HandleCurvesChanged();
            }
            PlotModel?.Refresh(true);
        }

        internal override void InitializeChartWithCurves()
        {
            base.InitializeChartWithCurves();
            UpdateMarkerElementsForCurves();
        }

        internal override void BuildChartSeries()
        {
            // Each call replaces ChartSeries with a new list, so any point data filled into the
            // previous series objects is not carried over.
            ChartSeries = new List<LineSeries>();

            // The order of the series matters.

            ChartSeries.Add(new AirConductionSeries(LinearSeriesBrush, Direction, AudiogramCurveType.AirConduction));
            // The second AirConduction series serves the host curve: GetAudiogramSeries takes the
            // last series of a type when isHost is true, so an extra AirConduction series added
            // after this one would take over the host role.
            ChartSeries.Add(new AirConductionSeries(LinearSeriesBrush, Direction, AudiogramCurveType.AirConduction));

            ChartSeries.Add(new BoneConductionSeries(LinearSeriesBrush, Direction));

            // InSITU
            ChartSeries.Add(new AirConductionSeries(InSituBrush, Direction, AudiogramCurveType.AC_insitu));


            ChartSeries.Add(new ComfortLevelSeries(LinearSeriesBrush, AudiogramCurveType.UCL));
            ChartSeries.Add(new ComfortLevelSeries(InSituUCLBrush, AudiogramCurveType.UCL_insitu));

            // Adult Equivalent
            ChartSeries.Add(new AirConductionSeries(AdultEquivalentSeriesBrush, Direction, AudiogramCurveType.AdultEquivalentConventional));
            ChartSeries.Add(new AirConductionSeries(AdultEquivalentInSituSeriesBrush, Direction, AudiogramCurveType.AdultEquivalentInsitu));

            ChartSeries.Add(new ComfortLevelSeries(AdultEquivalentSeriesBrush, AudiogramCurveType.AdultEquivalentUncomfortableLevel));
            ChartSeries.Add(new ComfortLevelSeries(AdultEquivalentInSituUCLSeriesBrush, AudiogramCurveType.AdultEquivalentInsituUnComfortableLevel));

            // The four severity bands start empty and unfilled; FillShadeSeriesWithPointsBetween
            // gives each its rectangle of points the first time loss severity is shown.
            ChartSeries.Add(new RangeSeries(new SolidColorBrush(MildRangeColor), MILD, FillMode.None));
            ChartSeries.Add(new RangeSeries(new SolidColorBrush(ModerateRangeColor), MODERATE, FillMode.None));
            ChartSeries.Add(new RangeSeries(new SolidColorBrush(SevereRangeColor), SEVERE, FillMode.None));
            ChartSeries.Add(new RangeSeries(new SolidColorBrush(ProfoundRangeColor), PROFOUND, FillMode.None));

            // The AHL range takes its fill brush first and LinearSeriesBrush second.
            // HandleRangeBrushChanged is called with the brushes in this same order whenever
            // either brush or Direction changes.
            ChartSeries.Add(new RangeSeries(AverageHearingLossBrush, AHL, FillMode.Up, LinearSeriesBrush)
            { ToolTip = AverageHearingLossTooltip });

            AddSpeechBanana();
        }

        /// <summary>
        /// The speech banana is added last and stays empty until FillSpeechBanana first shows it;
        /// the canonical spline smooths the outline between the converted points.
        /// </summary>
        protected void AddSpeechBanana()
        {
            ChartSeries.Add(new RangeSeries(SpeechBananaBrush, SPEECH_BANANA, FillMode.None)
            {
                InterpolationAlgorithm = OxyPlot.InterpolationAlgorithms.CanonicalSpline,
                ToolTip = SpeechBananaToolTip
            });
        }

        /// <summary>
        /// Returns null when ChartSeries is null or no AudiogramSeries has the type. When only one
        /// series of that type exists, the host and non-host lookups return the same series.
        /// </summary>
        private AudiogramSeries GetAudiogramSeries(AudiogramCurveType curveType, bool isHost = false)
        {
            if (isHost)
            {
                // Second AC series is HOST
                return ChartSeries?.OfType<AudiogramSeries>().LastOrDefault(c => c.CurveType == curveType);
            }
            return ChartSeries?.OfType<AudiogramSeries>().FirstOrDefault(c => c.CurveType == curveType);
        }

        /// <summary>
        /// Maps a curve to the series that draws it, or returns null for anything that is not an
        /// IAudiogramCurve. An AirConduction curve maps to the first AC series only if it is the
        /// very first AC curve in Curves. With Curves = [AC1, BC, AC2], AC1 maps to the first AC
        /// series and AC2 to the last; any further AC curve would also map to the last.
        /// </summary>
        internal override LineSeries GetCurveSeriesFromPlotModel(ICurve curve)
        {
            LineSeries curveSeries = null;
            IAudiogramCurve acCurve = curve as IAudiogramCurve;
            if (acCurve != null)
            {
                var isHostAC = false;
                if (acCurve.Type == AudiogramCurveType.AirConduction)
                {
                    // An AC curve other than the first one of its type is the HOST curve
                    ICurve boneCurve = Curves.OfType<IAudiogramCurve>().FirstOrDefault((IAudiogramCurve c) => c.Type == acCurve.Type);
                    // Comparison of interface references is reference equality, so two distinct
                    // curve objects with equal data still count as different curves.
                    isHostAC = boneCurve != acCurve;
                }
                curveSeries = GetAudiogramSeries(acCurve.Type, isHostAC);
            }

            return curveSeries;
        }

        #endregion Initialization

        #region Update

        /// <summary>
        /// The work is queued on the main thread and the returned task is not awaited, so this
        /// method returns before the handler runs. An Add is forwarded to the base class only if at
        /// least one new item is an IAudiogramCurve whose type ShouldDisplayCurve accepts. Every
        /// Remove is forwarded. Replace, Move and Reset actions are neither handled here nor
        /// forwarded.
        /// </summary>
        protected override void OnCurvesCollectionChanged(object sender,
            NotifyCollectionChangedEventArgs e)
        {
            PostOnMainThread(() =>
                {
                    bool update = false;
                    if (e.Action == NotifyCollectionChangedAction.Add)
                    {
                        foreach (object x in e.NewItems)
                        {
                            IAudiogramCurve newCurve = x as IAudiogramCurve;
                            if (newCurve != null && ShouldDisplayCurve(newCurve.Type))
                            {
                                update = true;
                                // A HearingArea curve feeds the AHL range rather than an ordinary
                                // series, so the range is rebuilt here before the base handler
                                // runs.
                                if (newCurve.Type.Equals(AudiogramCurveType.HearingArea))
                                {
                                    HandleAverageHearingLossVisible();
                                }
                            }
                        }
                    }
                    else if (e.Action == NotifyCollectionChangedAction.Remove)
                    {
                        update = true;
                    }

                    if (update)
                    {
                        // The original sender and arguments are forwarded, including any new items
                        // whose types are not displayed.
                        base.OnCurvesCollectionChanged(sender, e);
                    }
                }, priority: DispatcherPriority.Normal)
                .ConfigureAwait(false);
        }

        /// <summary>
        /// WPF calls this for every dependency property change on the control. Only the "Curves"
        /// case and the default case pass the change on to the base class; every other named case
        /// is handled here alone. The case strings must stay equal to the nameof values used when
        /// the properties were registered.
        /// </summary>
        protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            switch (e.Property.Name)
            {
                case "IsSpeechBananaVisible":
                    HandleSpeechBananaVisible();
                    break;

                case "IsHostACVisible":
                    // The host flag acts on the last AC curve after the first (see the
                    // HandleCurveVisibility overload), while IsACVisible acts on the first AC
                    // curve.
                    HandleCurveVisibility(AudiogramCurveType.AirConduction, (bool)e.NewValue, true);
                    break;
                case "IsACVisible":
                    HandleCurveVisibility(AudiogramCurveType.AirConduction, (bool)e.NewValue);
                    break;
                case "IsInSituVisible":
                    HandleCurveVisibility(AudiogramCurveType.AC_insitu, (bool)e.NewValue);
                    break;
                case "IsBCVisible":
                    HandleCurveVisibility(AudiogramCurveType.BoneConduction, (bool)e.NewValue);
                    break;
                case "IsUCLVisible":
                    HandleCurveVisibility(AudiogramCurveType.UCL, (bool)e.NewValue);
                    break;
                case "IsInsituUCLVisible":
                    HandleCurveVisibility(AudiogramCurveType.UCL_insitu, (bool)e.NewValue);
                    break;
                case "IsAdultEquivalentACVisible":
                    HandleCurveVisibility(AudiogramCurveType.AdultEquivalentConventional, (bool)e.NewValue);
                    break;
                case "IsAdultEquivalentInsituACVisible":
                    HandleCurveVisibility(AudiogramCurveType.AdultEquivalentInsitu, (bool)e.NewValue);
                    break;
                case "IsAdultEquivalentInsituUCLVisible":
                    HandleCurveVisibility(AudiogramCurveType.AdultEquivalentInsituUnComfortableLevel, (bool)e.NewValue);
                    break;
                case "IsAdultEquivalentUCLVisible":
                    HandleCurveVisibility(AudiogramCurveType.AdultEquivalentUncomfortableLevel, (bool)e.NewValue);
                    break;
                case "IsAverageHearingLossVisible":
                    HandleAverageHearingLossVisible();
                    break;
                case "IsPhonemesVisible":
                    HandlePhonemesVisible();
                    break;
                case "IsLossSeverityVisible":
                    HandleSeverityVisible();
                    break;
                case "IsFamiliarSoundsVisible":
                    HandleFamiliarSoundVisible();
                    break;
                case "Direction":
                    HandleDirectionChanged();
                    break;
                case "Curves":
                    base.OnPropertyChanged(e);
                    HandleCurvesChanged();
                    break;
                // series brush changes
                case "LinearSeriesBrush":
                    // The linear brush recolours the ordinary AC, BC and UCL series and is also
                    // the second brush of the AHL range, so both calls are needed.
                    HandleSeriesBrushChanged(GetAudiogramSeriesCollection(AudiogramCurveType.AirConduction,
                            AudiogramCurveType.BoneConduction, AudiogramCurveType.UCL),
                        e.NewValue as SolidColorBrush);
                    HandleRangeBrushChanged(AHL, AverageHearingLossBrush, e.NewValue as SolidColorBrush);
                    break;
                case "AdultEquivalentSeriesBrush":
                    HandleSeriesBrushChanged(GetAudiogramSeriesCollection(AudiogramCurveType.AdultEquivalentConventional,
                            AudiogramCurveType.AdultEquivalentUncomfortableLevel),
                        e.NewValue as SolidColorBrush);
                    break;
                case "AdultEquivalentInSituSeriesBrush":
                    HandleSeriesBrushChanged(GetAudiogramSeriesCollection(AudiogramCurveType.AdultEquivalentInsitu),
                        e.NewValue as SolidColorBrush);
                    break;
                case "AdultEquivalentInSituUCLSeriesBrush":
                    HandleSeriesBrushChanged(GetAudiogramSeriesCollection(AudiogramCurveType.AdultEquivalentInsituUnComfortableLevel),
                        e.NewValue as SolidColorBrush);
                    break;
                case "AverageHearingLossBrush":
                    // Only the fill brush of the AHL range changes; its line brush is re-sent with
                    // the current LinearSeriesBrush.
                    HandleRangeBrushChanged(AHL, e.NewValue as SolidColorBrush, LinearSeriesBrush);
                    break;
                case "InSituBrush":
                    HandleSeriesBrushChanged(GetAudiogramSeriesCollection(AudiogramCurveType.AC_insitu),
                        e.NewValue as SolidColorBrush);
                    break;
                case "InSituUCLBrush":
                    HandleSeriesBrushChanged(GetAudiogramSeriesCollection(AudiogramCurveType.UCL_insitu),
                        e.NewValue as SolidColorBrush);
                    break;
                case "SpeechBananaBrush":
                    HandleRangeBrushChanged(SPEECH_BANANA, e.NewValue as SolidColorBrush);
                    break;
                case "ModerateText":
                case "ProfoundText":
                case "MildText":
                case "SevereText":
                    // The helper is given all six label texts joined by spaces, so it sees the
                    // whole visible text set whenever any one severity label changes; the control
                    // font is replaced only when it returns a font.
                    var newFont = InternationalFontHelpers.UpdateFontFamilyIfNeeded(FontFamily, ref _CachedFont,
                        $"{DecibleText} {FrequencyText} {MildText} {ModerateText} {SevereText} {ProfoundText}");
                    if (newFont != null)
                    {
                        FontFamily = newFont;
                    }

                    // The Tags set in InitializeLossSeverity are the same strings as these
                    // property names, so the changed property picks its own label. Before
                    // initialization the list is null and nothing is updated.
                    Annotation ann = _LossSeverityAnnotations?.FirstOrDefault(a => a.Tag.ToString() == e.Property.Name);
                    var textAnn = ann as TextAnnotation;
                    if (textAnn == null)
                    {
                        break;
                    }

                    // A null new value leaves the label with null text.
                    textAnn.Text = e.NewValue?.ToString();
                    break;
                case "SpeechBananaToolTip":
                    // Only the tooltip of an existing series is updated. A change made before
                    // BuildChartSeries is picked up when the series is built, because the
                    // constructor reads the property.
                    var speechBananaSeries = ChartSeries?.OfType<RangeSeries>()
                        .FirstOrDefault(x => x.RangeID.Equals(SPEECH_BANANA, StringComparison.Ordinal));
                    if (speechBananaSeries != null)
                    {
                        speechBananaSeries.ToolTip = e.NewValue?.ToString();
                    }
                    break;
                case "AverageHearingLossTooltip":
                    var ahlSeries = ChartSeries?.OfType<RangeSeries>()
                        .FirstOrDefault(x => x.RangeID.Equals(AHL, StringComparison.Ordinal));
                    if (ahlSeries != null)
                    {
                        ahlSeries.ToolTip = e.NewValue?.ToString();
                    }
                    break;
                default:
                    base.OnPropertyChanged(e);
                    break;
            }
        }

        /// <summary>
        /// Familiar-sound pictures are sized in screen units derived from ActualWidth and
        /// ActualHeight, so they must be resized whenever the control is resized.
        /// </summary>
        protected override void OnRenderSizeChanged(SizeChangedInfo sizeInfo)
        {
            base.OnRenderSizeChanged(sizeInfo);
            UpdateFamiliarSoundsAnnotations();
        }

        #endregion Update

        #region SpeechBanana

        /// <summary>
        /// Keeps each frequency and converts the level with Audiogram2SplConvertor.DbSPL2DbHL. All
        /// input, output pairs are written as one Debug log entry, one line per point.
        /// </summary>
        private List<DataPoint> GetSpeechBananaPointsInHL()
        {
            var points = new List<DataPoint>();
            var sb = new StringBuilder();
            foreach (DataPoint p in Chart.SpeechBananaPoints)
            {
                var point = new DataPoint(p.X, Audiogram2SplConvertor.DbSPL2DbHL(p.X, p.Y, true));
                points.Add(point);
                sb.AppendLine($"Frequency={p.X} SPL={p.Y} HL={point.Y}");
            }
            CyveZoLogger.Instance.Log(sb.ToString(), Category.Debug);
            return points;
        }

        /// <summary>
        /// The conversion runs only when the series is empty, so hiding and showing again reuses
        /// the stored points. They are recomputed only after ClearSpeechBanana or when
        /// BuildChartSeries makes a new series.
        /// </summary>
        private void FillSpeechBanana(LineSeries speechBananaSeries)
        {
            if (!speechBananaSeries.Points.Any())
            {
                speechBananaSeries.Points.AddRange(GetSpeechBananaPointsInHL());
            }
            speechBananaSeries.IsVisible = true;
        }

        /// <summary>
        /// Empties the points without touching IsVisible; Dispose calls it so the converted points
        /// are released.
        /// </summary>
        private void ClearSpeechBanana()
        {
            LineSeries speechBananaSeries = ChartSeries?.OfType<RangeSeries>()
                .FirstOrDefault(x => x.RangeID.Equals(SPEECH_BANANA, StringComparison.Ordinal));
            speechBananaSeries?.Points.Clear();
        }
        #endregion SpeechBanana

        #region LifeCycle Helpers

        /// <summary>
        /// AirConduction counts as displayed if either the host or the regular AC flag is set.
        /// Types without a case return false, so adding such a curve alone never causes an update
        /// in OnCurvesCollectionChanged.
        /// </summary>
        private bool ShouldDisplayCurve(AudiogramCurveType curveType)
        {
            var display = false;
            switch (curveType)
            {
                case AudiogramCurveType.AirConduction:
                    display = (IsHostACVisible || IsACVisible);
                    break;
                case AudiogramCurveType.BoneConduction:
                    display = IsBCVisible;
                    break;
                case AudiogramCurveType.AC_insitu:
                    display = IsInSituVisible;
                    break;
                case AudiogramCurveType.UCL_insitu:
                    display = IsInsituUCLVisible;
                    break;
                case AudiogramCurveType.UCL:
                    display = IsUCLVisible;
                    break;
                // Adult Equivalent curves
                case AudiogramCurveType.AdultEquivalentConventional:
                    display = IsAdultEquivalentACVisible;
                    break;
                case AudiogramCurveType.AdultEquivalentInsitu:
                    display = IsAdultEquivalentInsituACVisible;
                    break;
                case AudiogramCurveType.AdultEquivalentInsituUnComfortableLevel:
                    display = IsAdultEquivalentInsituUCLVisible;
                    break;
                case AudiogramCurveType.AdultEquivalentUncomfortableLevel:
                    display = IsAdultEquivalentUCLVisible;
                    break;
                case AudiogramCurveType.HearingArea:
                    display = IsAverageHearingLossVisible;
                    break;
            }

            return display;
        }

        /// <summary>
        /// Every AudiogramSeries in ChartSeries receives the new Direction. The AHL range then gets
        /// the current brushes reapplied. ToList is needed because ForEach is defined on List and
        /// not on IEnumerable.
        /// </summary>
        private void HandleDirectionChanged()
        {
            ChartSeries?.OfType<AudiogramSeries>().ToList()
                .ForEach(s => s.Direction = Direction);
            HandleRangeBrushChanged(AHL, AverageHearingLossBrush, LinearSeriesBrush);
        }

        /// <summary>
        /// Re-applies each visibility flag against the current Curves collection. The host AC call
        /// runs before the regular one. Each HandleCurveVisibility call may refresh on its own, and
        /// the AHL and speech banana handlers refresh again once the chart is initialized.
        /// </summary>
        private void HandleCurvesChanged()
        {
            HandleCurveVisibility(AudiogramCurveType.AirConduction, IsHostACVisible, true);
            HandleCurveVisibility(AudiogramCurveType.AirConduction, IsACVisible);
            HandleCurveVisibility(AudiogramCurveType.AC_insitu, IsInSituVisible);
            HandleCurveVisibility(AudiogramCurveType.BoneConduction, IsBCVisible);
            HandleCurveVisibility(AudiogramCurveType.UCL, IsUCLVisible);
            HandleCurveVisibility(AudiogramCurveType.UCL_insitu, IsInsituUCLVisible);
            // Adult Equivalent Curves
            HandleCurveVisibility(AudiogramCurveType.AdultEquivalentConventional, IsAdultEquivalentACVisible);
            HandleCurveVisibility(AudiogramCurveType.AdultEquivalentInsitu, IsAdultEquivalentInsituACVisible);
            HandleCurveVisibility(AudiogramCurveType.AdultEquivalentInsituUnComfortableLevel, IsAdultEquivalentInsituUCLVisible);
            HandleCurveVisibility(AudiogramCurveType.AdultEquivalentUncomfortableLevel, IsAdultEquivalentUCLVisible);
            // AHL curves
            HandleAverageHearingLossVisible();
            // Speech Banana 
            HandleSpeechBananaVisible();
        }

        /// <summary>
        /// Does nothing if the speech banana series does not exist yet. Before initialization it
        /// skips the refresh, because InitializeChart refreshes once at its end.
        /// </summary>
        private void HandleSpeechBananaVisible()
        {
            var speechBananaSeries = ChartSeries?.OfType<RangeSeries>()
                .FirstOrDefault(x => x.RangeID.Equals(SPEECH_BANANA, StringComparison.Ordinal));
            if (speechBananaSeries == null)
            {
                return;
            }
            if (IsSpeechBananaVisible)
            {
                FillSpeechBanana(speechBananaSeries);
            }
            else
            {
                speechBananaSeries.IsVisible = false;
            }
            if (IsChartInitialized)
            {
                PlotModel?.Refresh(true);
            }
        }

        /// <summary>
        /// Rebuilds the AHL range from scratch on every call. After ClearSeries, points are added
        /// only when the flag is on and a HearingArea curve with points exists. Only curves of the
        /// concrete AudiogramCurve type are searched here, and only the first HearingArea curve is
        /// used. Each point's frequency and intensity become a data point before
        /// CompleteRangeSeriesPlotting finishes the range.
        /// </summary>
        private void HandleAverageHearingLossVisible()
        {
            var series = ChartSeries?.OfType<RangeSeries>()
                .FirstOrDefault(x => x.RangeID.Equals(AHL, StringComparison.Ordinal));
            if (series == null)
            {
                return;
            }
            ClearSeries(series);
            ICurve ahlCurve =
                Curves?.OfType<AudiogramCurve>().FirstOrDefault(x => x.Type.Equals(AudiogramCurveType.HearingArea));
            if (IsAverageHearingLossVisible && ahlCurve != null && ahlCurve.CurvePoints.Any())
            {
                foreach (IPoint point in ahlCurve.CurvePoints)
                {
                    series.Points.Add(new DataPoint(point.Frequency, point.Intensity));
                }
                CompleteRangeSeriesPlotting(series);
            }
            if (IsChartInitialized)
            {
                PlotModel?.Refresh(true);
            }
        }

        /// <summary>
        /// Does nothing for a null curve or for a curve with no matching series. Points are loaded
        /// lazily the first time a series is shown empty. A refresh happens only when visibility
        /// actually changes or points were just loaded: showing an already visible series that has
        /// points costs nothing.
        /// </summary>
        private void HandleCurveVisibility(ICurve curve, bool isVisible)
        {
            if (curve == null)
            {
                return;
            }
            var curveSeries = GetCurveSeriesFromPlotModel(curve);
            if (curveSeries == null)
            {
                return;
            }
            var needsRefresh = curveSeries.IsVisible != isVisible;
            if (isVisible && !curveSeries.Points.Any())
            {
                AddCurvePointsToCorrespondingSeriesFor(curve);
                needsRefresh = true;
            }
            curveSeries.IsVisible = isVisible;
            if (needsRefresh)
            {
                PlotModel?.Refresh(false);
            }
        }

        // To handle HOST AC
        protected void HandleCurveVisibility(AudiogramCurveType curveType, bool visible, bool isHost = false)
        {
            // Chooses the curve for a type and hands it to the ICurve overload. The regular case
            // takes the first curve of the type; the host case skips that first curve.
            IAudiogramCurve curve;
            // HOST AC curve at last position in list
            if (!isHost)
            {
                curve = Curves?.OfType<IAudiogramCurve>().FirstOrDefault(c => c.Type == curveType);
            }
            else
            {
                // With [AC1] the host lookup yields null and nothing changes; with [AC1, AC2, AC3]
                // it yields AC3, which GetCurveSeriesFromPlotModel also maps to the host series.
                curve = Curves?.OfType<IAudiogramCurve>().Where(c => c.Type == curveType).Skip(1).LastOrDefault();
            }
            HandleCurveVisibility(curve, visible);
        }

        /// <summary>
        /// The Draw helper removes the list before adding it, so repeated calls never put an
        /// annotation twice into PlotModel.Annotations. The same toggle pattern is used for
        /// severity and familiar sounds.
        /// </summary>
        private void HandlePhonemesVisible()
        {
            if (IsPhonemesVisible)
            {
                DrawPhonemes();
            }
            else
            {
                ClearPhonemes();
            }
            if (IsChartInitialized)
            {
                PlotModel?.Refresh(true);
            }
        }

        private void HandleSeverityVisible()
        {
            // Showing fills the band rectangles and adds the labels. Hiding only hides the bands
            // (their points are kept) and removes the labels.
            if (IsLossSeverityVisible)
            {
                DrawLossSeverity();
            }
            else
            {
                ClearLossSeverity();
            }
            if (IsChartInitialized)
            {
                PlotModel?.Refresh(true);
            }
        }

        private void HandleFamiliarSoundVisible()
        {
            if (IsFamiliarSoundsVisible)
            {
                DrawFamiliarSounds();
            }
            else
            {
                ClearFamiliarSounds();
            }
            if (IsChartInitialized)
            {
                PlotModel?.Refresh(true);
            }
        }

        #endregion LifeCycle Helpers

        #region FamiliarSounds Helpers

        /// <summary>
        /// Only annotations currently on PlotModel are resized. Hidden sound pictures keep their
        /// old size until the next resize that happens while they are shown. Example: at 1000 by
        /// 500 pixels, Motorcycle with Size(0.53, 1.0) becomes 1000*0.53*0.05 = 26.5 wide and
        /// 500*1.0*0.05 = 25 high.
        /// </summary>
        private void UpdateFamiliarSoundsAnnotations()
        {
            if (PlotModel != null && PlotModel.Annotations != null)
            {
                foreach (Annotation item in PlotModel?.Annotations)
                {
                    var imgAnnotation = item as ImageAnnotation;
                    if (imgAnnotation != null && imgAnnotation.Tag != null)
                    {
                        var tagValue = imgAnnotation.Tag.ToString();
                        if (!string.IsNullOrWhiteSpace(tagValue) && tagValue.Contains(FAMILIAR_SOUNDS_PREDICATE))
                        {
                            // A Tag of "Bird" plus the suffix yields "Bird", which is then looked
                            // up in the table.
                            var name = tagValue.Replace(FAMILIAR_SOUNDS_PREDICATE, string.Empty);
                            Tuple<string, Size, DataPoint> sizeAndPosition =
                                GetFamiliarSoundSizeAndPositions(name);
                            if (sizeAndPosition != null)
                            {
                                imgAnnotation.Width = new PlotLength(ActualWidth * sizeAndPosition.Item2.Width * 0.05d, PlotLengthUnit.ScreenUnits);
                                imgAnnotation.Height = new PlotLength(ActualHeight * sizeAndPosition.Item2.Height * 0.05d, PlotLengthUnit.ScreenUnits);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// GetImages is called outside the try block, so a failure while rendering an image
        /// propagates to the caller. Failures while building annotations are swallowed, and the
        /// list keeps whatever was added before the failure. Positions are in data units, so the
        /// pictures move with the axes, while sizes are in screen units.
        /// </summary>
        private void InitializeFamiliarSounds()
        {
            Dictionary<string, byte[]> images = GetImages();
            _FamiliarSounds = new List<Annotation>();
            try
            {
                foreach (KeyValuePair<string, byte[]> item in images)
                {
                    if (item.Key != null && item.Value != null && item.Value.Length > 0)
                    {
                        Tuple<string, Size, DataPoint> sizeAndPosition = GetFamiliarSoundSizeAndPositions(item.Key);
                        if (sizeAndPosition != null)
                        {
                            // Before the first layout pass ActualWidth and ActualHeight are 0, so
                            // a fixed 32 pixels is used; OnRenderSizeChanged later replaces it
                            // with the scaled size.
                            var w = ActualWidth != 0d
                                ? ActualWidth * sizeAndPosition.Item2.Width * 0.05d
                                : 32d;

                            var h = ActualHeight != 0d
                                ? ActualHeight * sizeAndPosition.Item2.Height * 0.05d
                                : 32d;

                            var annotation = new ImageAnnotation()
                            {
                                Width = new PlotLength(w, PlotLengthUnit.ScreenUnits),
                                Height = new PlotLength(h, PlotLengthUnit.ScreenUnits),
                                ImageSource = new OxyImage(item.Value),
                                X = new PlotLength(sizeAndPosition.Item3.X, PlotLengthUnit.Data),
                                Y = new PlotLength(sizeAndPosition.Item3.Y, PlotLengthUnit.Data)
                            };
                            // The Tag is the name plus the suffix; UpdateFamiliarSoundsAnnotations
                            // relies on this to recognise the annotation and recover the name.
                            annotation.Tag = item.Key + FAMILIAR_SOUNDS_PREDICATE;
                            _FamiliarSounds.Add(annotation);
                        }
                    }
                }
            }
            catch
            {
                // ignored
            }
        }

        /// <summary>
        /// Lookup is ordinal and case-sensitive and returns the first match, or null for a blank or
        /// unknown name.
        /// </summary>
        private Tuple<string, Size, DataPoint> GetFamiliarSoundSizeAndPositions(string name)
        {
            Tuple<string, Size, DataPoint> result = null;
            if (_FamiliarSoundNamesSizesPositions != null && !string.IsNullOrWhiteSpace(name))
            {
                result = _FamiliarSoundNamesSizesPositions.FirstOrDefault(p =>
                    !string.IsNullOrWhiteSpace(name) && p.Item1.Equals(name, StringComparison.Ordinal));
            }
            return result;
        }

        /// <summary>
        /// Renders every table entry synchronously, in table order. The resource key for each entry
        /// is its name followed by FAMILIAR_SOUNDS_PREDICATE.
        /// </summary>
        private Dictionary<string, byte[]> GetImages()
        {
            var images = new Dictionary<string, byte[]>();
            if (_FamiliarSoundNamesSizesPositions != null)
            {
                for (var i = 0; i < _FamiliarSoundNamesSizesPositions.Length; i++)
                {
                    Tuple<string, Size, DataPoint> item = _FamiliarSoundNamesSizesPositions[i];
                    if (item != null)
                    {
                        images.Add(item.Item1, GetImageBytesFor($"{item.Item1}{FAMILIAR_SOUNDS_PREDICATE}"));
                    }
                }
            }
            return images;
        }

        /// <summary>
        /// The template control is painted through a VisualBrush into a DrawingVisual, and the
        /// visual is rendered into a 60 by 60 Pbgra32 bitmap at 96 DPI, so one device-independent
        /// unit equals one pixel. The bitmap is then encoded as PNG bytes.
        /// </summary>
        private byte[] GetImageBytesFor(string imageResourceKey)
        {
            byte[] imageBytes = null;
            try
            {
                // Scale chosen so the 256-unit rectangle fills the bitmap exactly: 256 * 0.234375
                // = 60.
                const double scaleValue = 0.234375d;
                var rtb = new RenderTargetBitmap(_ImageSize, _ImageSize, 96d, 96d, PixelFormats.Pbgra32);
                ContentControl grid = GetGeometryControlFor(imageResourceKey);
                if (grid == null)
                {
                    throw new Exception("Content control was not created");
                }
                var vb = new VisualBrush(grid);
                if (vb == null)
                {
                    throw new Exception("VisualBrush is null");
                }
                var dv = new DrawingVisual();
                DrawingContext dc = dv.RenderOpen();
                // Disposing the DrawingContext closes it, and WPF stores the drawing only after
                // that, so rtb.Render must come after this block.
                using (dc)
                {
                    dc.PushTransform(new ScaleTransform(scaleValue, scaleValue));
                    dc.DrawRectangle(vb, null, new Rect(0d, 0d, _ImageControlSize, _ImageControlSize));
                }
                rtb.Render(dv);
                var encoder = new PngBitmapEncoder();
                using (var memoryStream = new MemoryStream())
                {
                    encoder.Frames.Add(BitmapFrame.Create(rtb));
                    encoder.Save(memoryStream);
                    imageBytes = memoryStream.ToArray();
                }
            }
            catch (Exception ex)
            {
                // Any failure above, including the explicit throws, surfaces as a new Exception
                // whose message names the resource key and repeats the original message.
                throw new Exception($"Failed to create '{imageResourceKey}' familiar sound image: {ex.Message}");
            }

            return imageBytes;
        }

        /// <summary>
        /// Loads the geometry resource dictionary afresh on each call, once per image. If the key
        /// is missing or is not a ControlTemplate, the control gets a null template.
        /// </summary>
        private ContentControl GetGeometryControlFor(string resourceKey)
        {
            var dictionary = new ResourceDictionary();

            dictionary.Source = new Uri("/CyveZo.Fuse3.Theme.WPF;component/Themes/GeometryTemplate.xaml", UriKind.Relative);
            var template = dictionary[resourceKey] as ControlTemplate;
            var geometryControl = new ContentControl
            {
                Template = template,
                Foreground = new SolidColorBrush(System.Windows.Media.Colors.Black)
            };
            // Arrange and UpdateLayout give the control a 256 by 256 layout even though it never
            // enters a window, which lets the VisualBrush paint it at that size.
            geometryControl.BeginInit();
            geometryControl.Arrange(new Rect(new Size(_ImageControlSize, _ImageControlSize)));
            geometryControl.UpdateLayout();
            geometryControl.EndInit();
            return geometryControl;
        }

        private void DrawFamiliarSounds()
        {
            ClearFamiliarSounds();
            AddAnnotations(_FamiliarSounds);
        }

        private void ClearFamiliarSounds()
        {
            RemoveAnnotations(_FamiliarSounds);
        }

        #endregion FamiliarSounds

        #region Phonemes Helpers

        /// <summary>
        /// Each letter sits at a data point, X as frequency and Y as level. A zero stroke thickness
        /// stops the text annotation from drawing an outline box around the text.
        /// </summary>
        private void InitializePhonemes()
        {
            _Phonemes = new List<Annotation>
            {
                new TextAnnotation {Text = "f", TextPosition = new DataPoint(4200.0d, 25.0d)},
                new TextAnnotation {Text = "th", TextPosition = new DataPoint(5400.0d, 25.0d)},
                new TextAnnotation {Text = "s", TextPosition = new DataPoint(5000.0d, 28.0d)},
                new TextAnnotation {Text = "p", TextPosition = new DataPoint(1150.0d, 38.0d)},
                new TextAnnotation {Text = "k", TextPosition = new DataPoint(2500.0d, 38.0d)},
                new TextAnnotation {Text = "v", TextPosition = new DataPoint(310.0d, 30.0d)},
                new TextAnnotation {Text = "z", TextPosition = new DataPoint(260.0d, 30.0d)},
                new TextAnnotation {Text = "ch", TextPosition = new DataPoint(1300.0d, 45.0d)},
                new TextAnnotation {Text = "sh", TextPosition = new DataPoint(1450.0d, 48.0d)},
                new TextAnnotation {Text = "i", TextPosition = new DataPoint(520.0d, 40.0d)},
                new TextAnnotation {Text = "m", TextPosition = new DataPoint(270.0d, 40.0d)},
                new TextAnnotation {Text = "a", TextPosition = new DataPoint(680.0d, 40.0d)},
                new TextAnnotation {Text = "o", TextPosition = new DataPoint(520.0d, 45.0d)},
                new TextAnnotation {Text = "e", TextPosition = new DataPoint(325.0d, 50.0d)},
                new TextAnnotation {Text = "u", TextPosition = new DataPoint(400.0d, 55.0d)},
                new TextAnnotation {Text = "j", TextPosition = new DataPoint(210.0d, 40.0d)},
                new TextAnnotation {Text = "d", TextPosition = new DataPoint(325.0d, 40.0d)},
                new TextAnnotation {Text = "b", TextPosition = new DataPoint(390.0d, 40.0d)},
                new TextAnnotation {Text = "n", TextPosition = new DataPoint(325.0d, 42.0d)},
                new TextAnnotation {Text = "ng", TextPosition = new DataPoint(310.0d, 45.0d)},
                new TextAnnotation {Text = "r", TextPosition = new DataPoint(730.0d, 43.0d)},
                new TextAnnotation {Text = "h", TextPosition = new DataPoint(1300.0d, 40.0d)},
                new TextAnnotation {Text = "g", TextPosition = new DataPoint(1765.0d, 40.0d)},
                new TextAnnotation {Text = "L", TextPosition = new DataPoint(400.0d, 50.0d)}
            };
            _Phonemes.ForEach(x =>
            {
                (x as TextAnnotation).StrokeThickness = 0d;
            });
        }

        private void DrawPhonemes()
        {
            ClearPhonemes();
            AddAnnotations(_Phonemes);
        }

        private void ClearPhonemes()
        {
            RemoveAnnotations(_Phonemes);
        }

        #endregion Phonemes Helpers

        #region Annotation Helpers

        /// <summary>
        /// Does nothing while PlotModel or the list is null.
        /// </summary>
        private void AddAnnotations(List<Annotation> annotations)
        {
            // Callers remove a list before adding it, so each annotation is present at most once.
            annotations?.ForEach(x => PlotModel?.Annotations.Add(x));
        }

        private void RemoveAnnotations(List<Annotation> annotations)
        {
            annotations?.ForEach(x => PlotModel?.Annotations.Remove(x));
        }
        #endregion Annotation Helpers

        #region LossSeverity

        /// <summary>
        /// Familiar sounds come last because rendering their images can throw; the phoneme and
        /// severity lists already exist by then.
        /// </summary>
        private void InitializeAnnotations()
        {
            InitializePhonemes();
            InitializeLossSeverity();
            InitializeFamiliarSounds();
        }

        /// <summary>
        /// Labels are left-aligned at 125 Hz, each inside its band: 30 in 25 to 40, 50 in 40 to 75,
        /// 80 in 75 to 95, 105 in 95 to 130. The texts are read here once; later text changes reach
        /// the labels through OnPropertyChanged by Tag.
        /// </summary>
        private void InitializeLossSeverity()
        {
            _LossSeverityAnnotations = new List<Annotation>
            {
                new TextAnnotation {Text = MildText, TextPosition = new DataPoint(125.0d, 30.0d), Tag = "MildText"},
                new TextAnnotation {Text = ModerateText, TextPosition = new DataPoint(125.0d, 50.0d), Tag = "ModerateText"},
                new TextAnnotation {Text = SevereText, TextPosition = new DataPoint(125.0d, 80.0d), Tag = "SevereText"},
                new TextAnnotation {Text = ProfoundText, TextPosition = new DataPoint(125.0d, 105.0d), Tag = "ProfoundText"}
            };

            foreach (TextAnnotation item in _LossSeverityAnnotations)
            {
                item.StrokeThickness = 0d;
                item.TextHorizontalAlignment = OxyPlot.HorizontalAlignment.Left;
            }
        }

        /// <summary>
        /// The four bands are contiguous from 25 to 130 on the level axis, each upper edge being
        /// the next band's lower edge.
        /// </summary>
        private void DrawLossSeverityShades()
        {
            FillShadeSeriesWithPointsBetween(MILD, 25.0d, 40.0d);
            FillShadeSeriesWithPointsBetween(MODERATE, 40.0d, 75.0d);
            FillShadeSeriesWithPointsBetween(SEVERE, 75.0d, 95.0d);
            FillShadeSeriesWithPointsBetween(PROFOUND, 95.0d, 130.0d);
        }

        /// <summary>
        /// With clearPoints false the bands are only hidden and keep their rectangles for the next
        /// show. Dispose passes true to drop the points as well.
        /// </summary>
        private void ClearLossSeverityShade(bool clearPoints = false)
        {
            ClearSeveritySeriesFor(MILD, clearPoints);
            ClearSeveritySeriesFor(MODERATE, clearPoints);
            ClearSeveritySeriesFor(SEVERE, clearPoints);
            ClearSeveritySeriesFor(PROFOUND, clearPoints);
        }

        /// <summary>
        /// A series that has never been filled is left as it is, including its visibility.
        /// </summary>
        private void ClearSeveritySeriesFor(string rangeID, bool clearPoints)
        {
            RangeSeries series = ChartSeries?.OfType<RangeSeries>()
                .FirstOrDefault(x => x.RangeID.Equals(rangeID, StringComparison.Ordinal));
            if (series != null && series.Points.Any())
            {
                if (clearPoints)
                {
                    series.Points.Clear();
                }
                series.IsVisible = false;
            }
        }

        /// <summary>
        /// The rectangle is built once, spanning the view frequency range at the time of the first
        /// fill (0 to 10000 if PlotModel or its XAxis is null). A later change of that range does
        /// not move existing bands. Points go bottom-left, bottom-right, top-right, top-left, so
        /// Mild becomes (min,25), (max,25), (max,40), (min,40).
        /// </summary>
        private void FillShadeSeriesWithPointsBetween(string rangeID, double ymin, double ymax)
        {
            LineSeries series = ChartSeries?.OfType<RangeSeries>()
                .FirstOrDefault(x => x.RangeID.Equals(rangeID, StringComparison.Ordinal));
            if (series != null)
            {
                if (!series.Points.Any())
                {
                    var minX = PlotModel?.XAxis?.MinViewFrequency ?? 0d;
                    var maxX = PlotModel?.XAxis?.MaxViewFrequency ?? 10000d;
                    var minYConnector1 = new DataPoint(minX, ymin);
                    var minYConnector2 = new DataPoint(maxX, ymin);
                    var maxYConnector1 = new DataPoint(minX, ymax);
                    var maxYConnector2 = new DataPoint(maxX, ymax);
                    series.Points.Add(minYConnector1);
                    series.Points.Add(minYConnector2);
                    series.Points.Add(maxYConnector2);
                    series.Points.Add(maxYConnector1);
                }
                series.IsVisible = true;
            }
        }

        /// <summary>
        /// Fills and shows the shaded bands, then puts the labels back on PlotModel.
        /// </summary>
        private void DrawLossSeverity()
        {
            DrawLossSeverityShades();
            DrawSeverityText();
        }

        private void DrawSeverityText()
        {
            ClearLossSeverityText();
            AddAnnotations(_LossSeverityAnnotations);
        }

        private void ClearLossSeverityText()
        {
            RemoveAnnotations(_LossSeverityAnnotations);
        }

        private void ClearLossSeverity(bool clearPoints = false)
        {
            ClearLossSeverityShade(clearPoints);
            ClearLossSeverityText();
        }

        #endregion LossSeverity

        /// <summary>
        /// Overlay annotations and range points are removed through PlotModel and ChartSeries
        /// before base.Dispose runs. Afterwards the lists are emptied and set to null, so later add
        /// or remove calls for phonemes, labels and pictures do nothing.
        /// </summary>
        public override void Dispose()
        {
            ClearLossSeverity(true);
            ClearPhonemes();
            ClearFamiliarSounds();
            ClearSpeechBanana();
            base.Dispose();
            _Phonemes?.Clear();
            _LossSeverityAnnotations?.Clear();
            _FamiliarSounds?.Clear();
            _Phonemes = null;
            _LossSeverityAnnotations = null;
            _FamiliarSounds = null;
        }

        #region DependencyProperties

        /// <summary>
        /// Every property registered here reaches OnPropertyChanged by name, and all visibility
        /// flags default to false except IsAverageHearingLossVisible.
        /// </summary>
        public static readonly DependencyProperty IsHostACVisibleProperty =
            DependencyProperty.Register(nameof(IsHostACVisible), typeof(bool), typeof(CounselingChart),
                new PropertyMetadata(false));

        public bool IsHostACVisible
        {
            get { return (bool)GetValue(IsHostACVisibleProperty); }
            set { SetValue(IsHostACVisibleProperty, value); }
        }

        public static readonly DependencyProperty IsACVisibleProperty =
            DependencyProperty.Register(nameof(IsACVisible), typeof(bool), typeof(CounselingChart),
                new PropertyMetadata(false));

        public bool IsACVisible
        {
            get { return (bool)GetValue(IsACVisibleProperty); }
            set { SetValue(IsACVisibleProperty, value); }
        }

        public static readonly DependencyProperty IsBCVisibleProperty =
            DependencyProperty.Register(nameof(IsBCVisible), typeof(bool), typeof(CounselingChart),
                new PropertyMetadata(false));

        public bool IsBCVisible
        {
            get { return (bool)GetValue(IsBCVisibleProperty); }
            set { SetValue(IsBCVisibleProperty, value); }
        }

        public static readonly DependencyProperty IsUCLVisibleProperty =
            DependencyProperty.Register(nameof(IsUCLVisible), typeof(bool), typeof(CounselingChart),
                new PropertyMetadata(false));

        public bool IsUCLVisible
        {
            get { return (bool)GetValue(IsUCLVisibleProperty); }
            set { SetValue(IsUCLVisibleProperty, value); }
        }

        public static readonly DependencyProperty IsInsituUCLVisibleProperty =
            DependencyProperty.Register(nameof(IsInsituUCLVisible), typeof(bool), typeof(CounselingChart),
                new PropertyMetadata(false));

        public bool IsInsituUCLVisible
        {
            get { return (bool)GetValue(IsInsituUCLVisibleProperty); }
            set { SetValue(IsInsituUCLVisibleProperty, value); }
        }

        public static readonly DependencyProperty IsPhonemesVisibleProperty =
            DependencyProperty.Register(nameof(IsPhonemesVisible), typeof(bool), typeof(CounselingChart),
                new PropertyMetadata(false));

        public bool IsPhonemesVisible
        {
            get { return (bool)GetValue(IsPhonemesVisibleProperty); }
            set { SetValue(IsPhonemesVisibleProperty, value); }
        }

        public static readonly DependencyProperty IsLossSeverityVisibleProperty =
            DependencyProperty.Register(nameof(IsLossSeverityVisible), typeof(bool), typeof(CounselingChart),
                new PropertyMetadata(false));

        public bool IsLossSeverityVisible
        {
            get { return (bool)GetValue(IsLossSeverityVisibleProperty); }
            set { SetValue(IsLossSeverityVisibleProperty, value); }
        }

        public static readonly DependencyProperty IsFamiliarSoundsVisibleProperty =
            DependencyProperty.Register(nameof(IsFamiliarSoundsVisible), typeof(bool), typeof(CounselingChart),
                new PropertyMetadata(false));

        public bool IsFamiliarSoundsVisible
        {
            get { return (bool)GetValue(IsFamiliarSoundsVisibleProperty); }
            set { SetValue(IsFamiliarSoundsVisibleProperty, value); }
        }

        public static readonly DependencyProperty IsSpeechBananaVisibleProperty =
            DependencyProperty.Register(nameof(IsSpeechBananaVisible), typeof(bool), typeof(CounselingChart),
                new PropertyMetadata(false));

        public bool IsSpeechBananaVisible
        {
            get { return (bool)GetValue(IsSpeechBananaVisibleProperty); }
            set { SetValue(IsSpeechBananaVisibleProperty, value); }
        }

        public static readonly DependencyProperty IsInSituVisibleProperty =
            DependencyProperty.Register(nameof(IsInSituVisible), typeof(bool), typeof(CounselingChart),
                new PropertyMetadata(false));

        public bool IsInSituVisible
        {
            get { return (bool)GetValue(IsInSituVisibleProperty); }
            set { SetValue(IsInSituVisibleProperty, value); }
        }

        /// <summary>
        /// The default brushes are single instances held in the metadata, shared by every
        /// CounselingChart that does not set its own brush.
        /// </summary>
        public static readonly DependencyProperty SpeechBananaBrushProperty =
            DependencyProperty.Register(nameof(SpeechBananaBrush), typeof(SolidColorBrush), typeof(CounselingChart),
                new PropertyMetadata(new SolidColorBrush(Color.FromArgb(0xff, 0x8a, 0x8a, 0x5c))));

        public SolidColorBrush SpeechBananaBrush
        {
            get { return (SolidColorBrush)GetValue(SpeechBananaBrushProperty); }
            set { SetValue(SpeechBananaBrushProperty, value); }
        }

        public static readonly DependencyProperty InSituUCLBrushProperty =
            DependencyProperty.Register(nameof(InSituUCLBrush), typeof(SolidColorBrush), typeof(CounselingChart),
                new PropertyMetadata(new SolidColorBrush(Color.FromArgb(0xff, 0x8a, 0x8a, 0x5c))));

        public SolidColorBrush InSituUCLBrush
        {
            get { return (SolidColorBrush)GetValue(InSituUCLBrushProperty); }
            set { SetValue(InSituUCLBrushProperty, value); }
        }

        /// <summary>
        /// No default metadata is given, so the tooltip starts as null; the speech banana series
        /// copies the value when it is built and again on each change.
        /// </summary>
        public static readonly DependencyProperty SpeechBananaToolTipProperty =
            DependencyProperty.Register(nameof(SpeechBananaToolTip), typeof(string), typeof(CounselingChart));

        public string SpeechBananaToolTip
        {
            get { return (string)GetValue(SpeechBananaToolTipProperty); }
            set { SetValue(SpeechBananaToolTipProperty, value); }
        }

        /// <summary>
        /// The alpha byte 0x40 in the default colour makes the AHL fill translucent, so curves
        /// underneath stay visible.
        /// </summary>
        public static readonly DependencyProperty AverageHearingLossBrushProperty =
            DependencyProperty.Register(nameof(AverageHearingLossBrush), typeof(SolidColorBrush), typeof(CounselingChart),
                new PropertyMetadata(new SolidColorBrush(Color.FromArgb(0x40, 0xbc, 0x1f, 0x34))));

        public SolidColorBrush AverageHearingLossBrush
        {
            get { return (SolidColorBrush)GetValue(AverageHearingLossBrushProperty); }
            set { SetValue(AverageHearingLossBrushProperty, value); }
        }

        /// <summary>
        /// The only flag on by default; OnCurvesCollectionChanged therefore rebuilds the AHL range
        /// as soon as a HearingArea curve is added.
        /// </summary>
        public static readonly DependencyProperty IsAverageHearingLossVisibleProperty =
            DependencyProperty.Register(nameof(IsAverageHearingLossVisible), typeof(bool), typeof(CounselingChart),
                new PropertyMetadata(true));

        public bool IsAverageHearingLossVisible
        {
            get { return (bool)GetValue(IsAverageHearingLossVisibleProperty); }
            set { SetValue(IsAverageHearingLossVisibleProperty, value); }
        }

        public static readonly DependencyProperty AverageHearingLossTooltipProperty =
            DependencyProperty.Register(nameof(AverageHearingLossTooltip), typeof(string), typeof(CounselingChart));

        public string AverageHearingLossTooltip
        {
            get { return (string)GetValue(AverageHearingLossTooltipProperty); }
            set { SetValue(AverageHearingLossTooltipProperty, value); }
        }

        /// <summary>
        /// The severity texts have no default and stay null until set; InitializeLossSeverity
        /// copies whatever values they hold at that moment.
        /// </summary>
        public static readonly DependencyProperty MildTextProperty =
            DependencyProperty.Register(nameof(MildText), typeof(string), typeof(CounselingChart));

        public string MildText
        {
            get { return (string)GetValue(MildTextProperty); }
            set { SetValue(MildTextProperty, value); }
        }

        public static readonly DependencyProperty ModerateTextProperty =
            DependencyProperty.Register(nameof(ModerateText), typeof(string), typeof(CounselingChart));

        public string ModerateText
        {
            get { return (string)GetValue(ModerateTextProperty); }
            set { SetValue(ModerateTextProperty, value); }
        }

        public static readonly DependencyProperty SevereTextProperty =
            DependencyProperty.Register(nameof(SevereText), typeof(string), typeof(CounselingChart));

        public string SevereText
        {
            get { return (string)GetValue(SevereTextProperty); }
            set { SetValue(SevereTextProperty, value); }
        }

        public static readonly DependencyProperty ProfoundTextProperty =
            DependencyProperty.Register(nameof(ProfoundText), typeof(string), typeof(CounselingChart));

        public string ProfoundText
        {
            get { return (string)GetValue(ProfoundTextProperty); }
            set { SetValue(ProfoundTextProperty, value); }
        }

        public static readonly DependencyProperty AdultEquivalentInSituUCLSeriesBrushProperty =
            DependencyProperty.Register(nameof(AdultEquivalentInSituUCLSeriesBrush), typeof(SolidColorBrush), typeof(CounselingChart),
                new PropertyMetadata(new SolidColorBrush(Color.FromArgb(0xff, 0x8a, 0x8a, 0x5c))));

        public SolidColorBrush AdultEquivalentInSituUCLSeriesBrush
        {
            get { return (SolidColorBrush)GetValue(AdultEquivalentInSituUCLSeriesBrushProperty); }
            set { SetValue(AdultEquivalentInSituUCLSeriesBrushProperty, value); }
        }

        public static readonly DependencyProperty IsAdultEquivalentACVisibleProperty =
            DependencyProperty.Register(nameof(IsAdultEquivalentACVisible), typeof(bool), typeof(CounselingChart),
                new PropertyMetadata(false));

        public bool IsAdultEquivalentACVisible
        {
            get { return (bool)GetValue(IsAdultEquivalentACVisibleProperty); }
            set { SetValue(IsAdultEquivalentACVisibleProperty, value); }
        }

        public static readonly DependencyProperty
            IsAdultEquivalentInsituACVisibleProperty =
                DependencyProperty.Register(nameof(IsAdultEquivalentInsituACVisible), typeof(bool), typeof(CounselingChart),
                    new PropertyMetadata(false));

        public bool IsAdultEquivalentInsituACVisible
        {
            get { return (bool)GetValue(IsAdultEquivalentInsituACVisibleProperty); }
            set { SetValue(IsAdultEquivalentInsituACVisibleProperty, value); }
        }

        public static readonly DependencyProperty IsAdultEquivalentUCLVisibleProperty =
            DependencyProperty.Register(nameof(IsAdultEquivalentUCLVisible), typeof(bool), typeof(CounselingChart),
                new PropertyMetadata(false));

        public bool IsAdultEquivalentUCLVisible
        {
            get { return (bool)GetValue(IsAdultEquivalentUCLVisibleProperty); }
            set { SetValue(IsAdultEquivalentUCLVisibleProperty, value); }
        }

        public static readonly DependencyProperty IsAdultEquivalentInsituUCLVisibleProperty =
            DependencyProperty.Register(nameof(IsAdultEquivalentInsituUCLVisible), typeof(bool), typeof(CounselingChart),
                new PropertyMetadata(false));
        #endregion DependencyProperties

        #region Standard DependencyPropertyAccessors

        public bool IsAdultEquivalentInsituUCLVisible
        {
            get { return (bool)GetValue(IsAdultEquivalentInsituUCLVisibleProperty); }
            set { SetValue(IsAdultEquivalentInsituUCLVisibleProperty, value); }
        }
        #endregion Standard DependencyPropertyAccessors

        /// <summary>
        /// Runs once per type before first use. It sets the band colours, whose alpha rises and
        /// whose gray channels darken from Mild to Profound, and it changes the IsInteractive
        /// default to true for this type only.
        /// </summary>
        static CounselingChart()
        {
            MildRangeColor = Color.FromArgb(0x1e, 0xcc, 0xcc, 0xcc);
            ModerateRangeColor = Color.FromArgb(0x32, 0x8c, 0x8c, 0x8c);
            SevereRangeColor = Color.FromArgb(0x3c, 0x66, 0x66, 0x66);
            ProfoundRangeColor = Color.FromArgb(0x46, 0x4d, 0x4d, 0x4d);

            Chart.IsInteractiveProperty.OverrideMetadata(typeof(CounselingChart), new PropertyMetadata(true));
        }
    }
}
