/*
 * A WPF output chart built on OxyPlot that plots per-level target, response and frequency-limiting
 * gain curves, an MPO line, an air-conduction audiogram and four shaded range bands.
 * BuildChartSeries creates every series once, taking the current brush and tooltip values. After
 * that, OnPropertyChanged pushes brush and tooltip changes into the series already built.
 * InitializeChartWithCurves and OnNewCurvesAdded both refill the hearing-loss and speech-banana
 * series from Curves and then refresh curve visibility. Range series are found by the string IDs
 * held in the private constants, so each lookup depends on those IDs staying the same as the ones
 * passed at build time.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using OxyPlot;
using OxyPlot.Series;
using CyveZo.Fuse2.Controls.Chart.Series;
using CyveZo.Fuse2.Controls.Chart.Support;
using CyveZo.XPlatform.Common;
using CyveZo.XPlatform.Curves;
using Direction = CyveZo.Fuse2.Controls.Chart.Support.Direction;

namespace CyveZo.Fuse2.Controls.Chart;

public class OutputChart : FittingChart
{
    public static readonly DependencyProperty OutputTargetsBrushProperty =
        DependencyProperty.Register(nameof(OutputTargetsBrush), typeof(SolidColorBrush), typeof(OutputChart),
            new PropertyMetadata(new SolidColorBrush(Color.FromRgb(38, 38, 38))));

    public static readonly DependencyProperty OutputResponsesBrushProperty =
        DependencyProperty.Register("OutputResponsesBrush", typeof(SolidColorBrush), typeof(OutputChart),
            new PropertyMetadata(new SolidColorBrush(Color.FromRgb(38, 38, 38))));

    public static readonly DependencyProperty TargetMPOBrushProperty =
        DependencyProperty.Register(nameof(TargetMPOBrush), typeof(SolidColorBrush), typeof(OutputChart),
            new PropertyMetadata(new SolidColorBrush(Color.FromArgb(60, 179, 179, 179))));

    /// <summary>
    /// This is registered under the name MPOBrush, so it is the nameof(MPOBrush) case in
    /// OnPropertyChanged that responds when this value changes.
    /// </summary>
    public static readonly DependencyProperty MaxMPOBrushProperty =
        DependencyProperty.Register(nameof(MPOBrush), typeof(SolidColorBrush), typeof(OutputChart),
            new PropertyMetadata(new SolidColorBrush(Color.FromArgb(60, 51, 51, 51))));

    public static readonly DependencyProperty DisplayMPOLineBrushProperty =
        DependencyProperty.Register("DisplayMPOLineBrush", typeof(SolidColorBrush), typeof(OutputChart),
            new PropertyMetadata(new SolidColorBrush(Color.FromArgb(255, 255, 0, 0))));

    public static readonly DependencyProperty IsSpeechBananaVisibleProperty =
        DependencyProperty.Register(nameof(IsSpeechBananaVisible), typeof(bool), typeof(OutputChart),
            new PropertyMetadata(false));

    public static readonly DependencyProperty SpeechBananaBrushProperty =
        DependencyProperty.Register(nameof(SpeechBananaBrush), typeof(SolidColorBrush), typeof(OutputChart),
            new PropertyMetadata(new SolidColorBrush(Color.FromArgb(255, 138, 138, 92))));

    public static readonly DependencyProperty DeviceMPOToolTipProperty =
        DependencyProperty.Register(nameof(DeviceMPOToolTip), typeof(string), typeof(OutputChart),
            new PropertyMetadata("Set property called DeviceMPOToolTip"));

    public static readonly DependencyProperty TargetMPOToolTipProperty =
        DependencyProperty.Register(nameof(TargetMPOToolTip), typeof(string), typeof(OutputChart),
            new PropertyMetadata("Set property called TargetMPOToolTip"));

    public static readonly DependencyProperty SpeechBananaToolTipProperty =
        DependencyProperty.Register(nameof(SpeechBananaToolTip), typeof(string), typeof(OutputChart));
    /// <summary>
    /// These string IDs are given to the RangeSeries constructors and then matched against RangeID
    /// to find a band again, in lookups, brush changes and tooltip changes.
    /// </summary>
    private const string MPO_TARGET = "TargetsMPO";
    private const string MAX_MPO = "MaxMPO";
    private const string SPEECH_BANANA = "SpeechBanana";
    public static readonly DependencyProperty HearingLossBrushProperty =
        DependencyProperty.Register(nameof(HearingLossBrush), typeof(SolidColorBrush), typeof(OutputChart),
            new PropertyMetadata(new SolidColorBrush(Color.FromArgb(255, 138, 138, 92))));

    public static readonly DependencyProperty HearingLossToolTipProperty =
        DependencyProperty.Register(nameof(HearingLossToolTip), typeof(string), typeof(OutputChart));
    private const string HEARING_LOSS = "HearingLoss";

    public SolidColorBrush OutputTargetsBrush
    {
        get => (SolidColorBrush)GetValue(OutputTargetsBrushProperty);
        set => SetValue(OutputTargetsBrushProperty, value);
    }

    public SolidColorBrush DisplayMPOBrush
    {
        get => (SolidColorBrush)GetValue(OutputResponsesBrushProperty);
        set => SetValue(OutputResponsesBrushProperty, value);
    }

    public SolidColorBrush TargetMPOBrush
    {
        get => (SolidColorBrush)GetValue(TargetMPOBrushProperty);
        set => SetValue(TargetMPOBrushProperty, value);
    }

    public SolidColorBrush MPOBrush
    {
        get => (SolidColorBrush)GetValue(MaxMPOBrushProperty);
        set => SetValue(MaxMPOBrushProperty, value);
    }

    public SolidColorBrush DisplayMPOLineBrush
    {
        get => (SolidColorBrush)GetValue(DisplayMPOLineBrushProperty);
        set => SetValue(DisplayMPOLineBrushProperty, value);
    }

    public bool IsSpeechBananaVisible
    {
        get => (bool)GetValue(IsSpeechBananaVisibleProperty);
        set => SetValue(IsSpeechBananaVisibleProperty, value);
    }

    public SolidColorBrush SpeechBananaBrush
    {
        get => (SolidColorBrush)GetValue(SpeechBananaBrushProperty);
        set => SetValue(SpeechBananaBrushProperty, value);
    }

    public string DeviceMPOToolTip
    {
        get => (string)GetValue(DeviceMPOToolTipProperty);
        set => SetValue(DeviceMPOToolTipProperty, value);
    }

    public string TargetMPOToolTip
    {
        get => (string)GetValue(TargetMPOToolTipProperty);
        set => SetValue(TargetMPOToolTipProperty, value);
    }

    public string SpeechBananaToolTip
    {
        get => (string)GetValue(SpeechBananaToolTipProperty);
        set => SetValue(SpeechBananaToolTipProperty, value);
    }

    public SolidColorBrush HearingLossBrush
    {
        get => (SolidColorBrush)GetValue(HearingLossBrushProperty);
        set => SetValue(HearingLossBrushProperty, value);
    }

    public string HearingLossToolTip
    {
        get => (string)GetValue(HearingLossToolTipProperty);
        set => SetValue(HearingLossToolTipProperty, value);
    }

    /// <summary>
    /// The base setup runs first. The hearing-loss and speech-banana series are then refilled, and
    /// RefreshCurvesVisibility runs last, after both have their data.
    /// </summary>
    internal override void InitializeChartWithCurves()
    {
        base.InitializeChartWithCurves();

        HandleHearingLoss();
        HandleSpeechBananaVisible();
        RefreshCurvesVisibility();
    }

    /// <summary>
    /// Fifteen series are created in fixed groups: three dotted targets, three marked responses,
    /// three dashed frequency-limiting curves, one MPO line, the air-conduction series and four
    /// range bands. The brushes and tooltips are read only here, so later changes have to go
    /// through OnPropertyChanged to reach the series.
    /// </summary>
    internal override void BuildChartSeries()
    {
        // A null ChartInfoLocation gives the default Direction value of 0, so the air-conduction
        // series always gets a direction.
        var direction = (Direction?)ChartInfoLocation ?? 0;

        ChartSeries = new List<LineSeries>
        {
            new GainSeries(OutputTargetsBrush, displayMarker: false)
            {
                // Soft, Medium and Loud form one series each, so a GainSeries is identified by the
                // pair of CurveType and InputLevel.
                InputLevel = InputLevel.Soft, CurveType = CurveType.Target,
                LineStyle = LineStyle.Dot
            },
            new GainSeries(OutputTargetsBrush, displayMarker: false)
            {
                InputLevel = InputLevel.Medium, CurveType = CurveType.Target,
                LineStyle = LineStyle.Dot
            },
            new GainSeries(OutputTargetsBrush, displayMarker: false)
            {
                InputLevel = InputLevel.Loud, CurveType = CurveType.Target,
                LineStyle = LineStyle.Dot
            },
            new GainSeries(LinearSeriesBrush)
            {
                InputLevel = InputLevel.Soft, CurveType = CurveType.ResponseCurve
            },
            new GainSeries(LinearSeriesBrush)
            {
                InputLevel = InputLevel.Medium, CurveType = CurveType.ResponseCurve
            },
            new GainSeries(LinearSeriesBrush)
            {
                InputLevel = InputLevel.Loud, CurveType = CurveType.ResponseCurve
            },
            new GainSeries(LinearSeriesBrush, displayMarker: false)
            {
                InputLevel = InputLevel.Soft, CurveType = CurveType.FrequencyLimitingGainCurveInOutput,
                LineStyle = LineStyle.Dash
            },
            new GainSeries(LinearSeriesBrush, displayMarker: false)
            {
                InputLevel = InputLevel.Medium, CurveType = CurveType.FrequencyLimitingGainCurveInOutput,
                LineStyle = LineStyle.Dash
            },
            new GainSeries(LinearSeriesBrush, displayMarker: false)
            {
                InputLevel = InputLevel.Loud, CurveType = CurveType.FrequencyLimitingGainCurveInOutput,
                LineStyle = LineStyle.Dash
            },

            new GainSeries(DisplayMPOLineBrush, displayMarker: false)
            {
                InputLevel = InputLevel.None, CurveType = CurveType.MaxMPO
            },

            new AirConductionSeries(LinearSeriesBrush, direction, AudiogramCurveType.AirConduction),

            new RangeSeries(HearingLossBrush, HEARING_LOSS, FillMode.Down)
            {
                ToolTip = HearingLossToolTip
            },
            new RangeSeries(TargetMPOBrush, MPO_TARGET, FillMode.Up)
            {
                ToolTip = TargetMPOToolTip
            },
            new RangeSeries(MPOBrush, MAX_MPO, FillMode.Up)
            {
                ToolTip = DeviceMPOToolTip
            },
            new RangeSeries(SpeechBananaBrush, SPEECH_BANANA, FillMode.None)
            {
                InterpolationAlgorithm = InterpolationAlgorithms.CanonicalSpline,
                ToolTip = SpeechBananaToolTip
            }
        };
    }

    /// <summary>
    /// Maps a curve to the series that shows it. A DomainCurve of type MaxMPO maps to the MaxMPO
    /// range band, not to the MaxMPO gain line, and DisplayTargetMPO maps to the target MPO band.
    /// Any other domain curve is matched to a GainSeries on both curve type and input level. An
    /// AudiogramCurve maps to the hearing-loss band. For any other curve, or when nothing matches,
    /// the result is null.
    /// </summary>
    internal override LineSeries GetCurveSeriesFromPlotModel(ICurve curve)
    {
        var domainCurve = curve as DomainCurve;

        LineSeries foundSeries = null;

        if(domainCurve != null)
            switch(domainCurve.CurveType)
            {
                case CurveType.MaxMPO:
                    foundSeries = PlotModel.Series.OfType<RangeSeries>()
                                           .FirstOrDefault(x => x.RangeID.Equals(MAX_MPO));
                    break;
                case CurveType.DisplayTargetMPO:
                    foundSeries = PlotModel.Series.OfType<RangeSeries>()
                                           .FirstOrDefault(x => x.RangeID.Equals(MPO_TARGET));
                    break;
                default:
                    // Only this branch guards PlotModel with ?., so a null PlotModel gives null
                    // here. The range lookups in the other branches read PlotModel directly.
                    foundSeries = PlotModel?.Series.OfType<GainSeries>().FirstOrDefault(s =>
                        s.CurveType.Equals(domainCurve?.CurveType) && s.InputLevel == domainCurve.SoundInputLevel);
                    break;
            }
        else if(curve is AudiogramCurve)
            foundSeries = PlotModel.Series.OfType<RangeSeries>()
                                   .FirstOrDefault(x => x.RangeID.Equals(HEARING_LOSS));

        return foundSeries;
    }

    /// <summary>
    /// Compares the X value with Frequency and the Y value with Intensity using exact double
    /// equality, with no tolerance.
    /// </summary>
    private bool AreDataPointAndCurvePointEqual(DataPoint dataPoint, IPoint curvePoint)
    {
        return dataPoint.X == curvePoint.Frequency && dataPoint.Y == curvePoint.Intensity;
    }

    /// <summary>
    /// Creates a fresh ChartPlotModel with a frequency axis from 0 to 10,000 and the listed tick
    /// frequencies, plus a decibel axis.
    /// </summary>
    internal override void InitializePlotModel()
    {
        PlotModel = new ChartPlotModel(IsPlottable);
        PlotModel.Axes.Add(new FrequencyAxis(0, 10_000, false, FrequencyText,
            SolidColorBrushToOxyColor(XAxisForeground), new List<double> {0, 125, 250, 500, 1000, 2000, 4000, 8000}));
        // The decibel range of 0 to 160 with a step of 20 is stored on the inherited properties
        // first, so the DecibelAxis constructor receives these values.
        MinimumDecibel = 0;
        MaximumDecibel = 160;
        DecibleAxisStepSize = 20;
        var decibelAxis = new DecibelAxis(true, MinimumDecibel, MaximumDecibel, DecibleText,
            SolidColorBrushToOxyColor(YAxisForeground), AxisTitlePosition, DecibleAxisStepSize);
        PlotModel.Axes.Add(decibelAxis);
    }

    /// <summary>
    /// New curves are handled with the same three steps, in the same order, as the first
    /// initialisation.
    /// </summary>
    internal override void OnNewCurvesAdded()
    {
        HandleHearingLoss();
        HandleSpeechBananaVisible();
        RefreshCurvesVisibility();
    }

    /// <summary>
    /// Only the properties listed here are handled locally, and those do not reach
    /// base.OnPropertyChanged. Every other property goes to the default case.
    /// </summary>
    protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
    {
        switch(e.Property.Name)
        {
            case nameof(IsSpeechBananaVisible):
                HandleSpeechBananaVisible();
                // After a toggle, every series gets a null InterpolationAlgorithm, including the
                // speech banana, which was built with CanonicalSpline.
                ChartSeries?.ToList().ForEach(s => s.InterpolationAlgorithm = null);
                PlotModel?.Refresh();
                break;
            case nameof(LinearSeriesBrush):
                // LinearSeriesBrush is applied only to the ResponseCurve gain series, even though
                // the frequency-limiting curves and the air-conduction series were also built with
                // it.
                HandleSeriesBrushChanged(GetGainChartSeries(CurveType.ResponseCurve),
                    e.NewValue as SolidColorBrush);
                break;
            case nameof(OutputTargetsBrush):
                HandleSeriesBrushChanged(GetGainChartSeries(CurveType.Target),
                    e.NewValue as SolidColorBrush);
                break;
            case nameof(DisplayMPOLineBrush):
                HandleSeriesBrushChanged(GetGainChartSeries(CurveType.MaxMPO), e.NewValue as SolidColorBrush);
                break;
            case nameof(HearingLossBrush):
                HandleRangeBrushChanged(HEARING_LOSS, e.NewValue as SolidColorBrush);
                break;
            case nameof(TargetMPOBrush):
                HandleRangeBrushChanged(MPO_TARGET, e.NewValue as SolidColorBrush);
                break;
            case nameof(MPOBrush):
                HandleRangeBrushChanged(MAX_MPO, e.NewValue as SolidColorBrush);
                break;
            case nameof(SpeechBananaBrush):
                HandleRangeBrushChanged(SPEECH_BANANA, e.NewValue as SolidColorBrush);
                break;
            case nameof(DeviceMPOToolTip):
                // Tooltip changes update the band that already exists. If the series are not built
                // yet, the new value is picked up at build time from the property.
                if(ChartSeries?.OfType<RangeSeries>().FirstOrDefault(x => x.RangeID.Equals(MAX_MPO)) is { } maxMPO)
                    maxMPO.ToolTip = e.NewValue?.ToString();
                break;
            case nameof(TargetMPOToolTip):
                if(ChartSeries?.OfType<RangeSeries>().FirstOrDefault(x => x.RangeID.Equals(MPO_TARGET)) is { } targetsMPO)
                    targetsMPO.ToolTip = e.NewValue?.ToString();
                break;
            case nameof(SpeechBananaToolTip):
                if(ChartSeries?.OfType<RangeSeries>().FirstOrDefault(x => x.RangeID.Equals(SPEECH_BANANA)) is
                   { } speechBanana)
                    speechBanana.ToolTip = e.NewValue?.ToString();
                break;
            case nameof(HearingLossToolTip):
                if(ChartSeries?.OfType<RangeSeries>().FirstOrDefault(x => x.RangeID.Equals(HEARING_LOSS)) is
                   { } hearingLoss)
                    hearingLoss.ToolTip = e.NewValue?.ToString();
                break;
            default:
                base.OnPropertyChanged(e);
                break;
        }
    }

    /// <summary>
    /// Rebuilds the audiogram and hearing-loss series from the first AirConduction curve in Curves.
    /// Returns early while there is no PlotModel.
    /// </summary>
    private void HandleHearingLoss()
    {
        if(PlotModel == null)
            return;

        var audiogramSeries = ChartSeries?.OfType<AudiogramSeries>()
                                         .FirstOrDefault(x => x.CurveType == AudiogramCurveType.AirConduction);

        (audiogramSeries as DataPointSeries)?.Points?.Clear();
        var hearingLossSeries = ChartSeries?.OfType<RangeSeries>()
                                           .FirstOrDefault(x => x.RangeID.Equals(HEARING_LOSS));
        (hearingLossSeries as DataPointSeries)?.Points?.Clear();
        // The range's second point list is cleared as well, so that no data from a previous curve
        // is left in the band.
        hearingLossSeries?.Points2?.Clear();

        var hlCurve = Curves?.OfType<IAudiogramCurve>()
                            .FirstOrDefault(x => x.Type.Equals(AudiogramCurveType.AirConduction));

        if(hlCurve?.CurvePoints?.Any() == true)
        {
            // Each curve point goes to both series as (Frequency, Intensity). For example, a point
            // at 1000 Hz and 40 dB gives DataPoint(1000, 40) in each.
            hlCurve.CurvePoints.ToList().ForEach(p =>
            {
                audiogramSeries?.Points.Add(new DataPoint(p.Frequency, p.Intensity));

                hearingLossSeries?.Points.Add(new DataPoint(p.Frequency, p.Intensity));
            });

            // Runs only when the curve had points, after every point has been added.
            CompleteRangeSeriesPlotting(hearingLossSeries);
        }

        // The refresh is skipped while the control is not loaded.
        if(IsLoaded)
            PlotModel.Refresh();
    }

    /// <summary>
    /// Shows or hides the speech-banana band according to IsSpeechBananaVisible. Does nothing if
    /// that band has not been built.
    /// </summary>
    private void HandleSpeechBananaVisible()
    {
        var speechBananaSeries = ChartSeries?.OfType<RangeSeries>()
                                            .FirstOrDefault(x => x.RangeID.Equals(SPEECH_BANANA));

        if(speechBananaSeries == null)
            return;

        if(IsSpeechBananaVisible)
            FillSpeechBanana(speechBananaSeries);
        else
            speechBananaSeries.IsVisible = false;

        if(IsLoaded) PlotModel?.Refresh();
    }

    /// <summary>
    /// Points from Chart.SpeechBananaPoints are added only when the series is empty, so toggling
    /// the band on and off many times does not add them twice.
    /// </summary>
    private void FillSpeechBanana(LineSeries speechBananaSeries)
    {
        if(!speechBananaSeries.Points.Any())
            speechBananaSeries.Points.AddRange(Chart.SpeechBananaPoints);

        speechBananaSeries.IsVisible = true;
    }

    /// <summary>
    /// Empties the speech-banana points. It does nothing when there is no such series.
    /// </summary>
    private void ClearSpeechBanana()
    {
        var speechBananaSeries = ChartSeries?.OfType<RangeSeries>()
                                            .FirstOrDefault(x => x.RangeID.Equals(SPEECH_BANANA));

        (speechBananaSeries as DataPointSeries)?.Points.Clear();
    }

    /// <summary>
    /// Passes a non-null ChartInfoLocation on to every air-conduction series before the base
    /// handling runs. A null value leaves their current direction unchanged.
    /// </summary>
    protected override void HandleChartInfoLocation()
    {
        if(ChartInfoLocation != null)
            ChartSeries?.OfType<AirConductionSeries>()
                        .ToList()
                        .ForEach(s => s.Direction = (Direction)ChartInfoLocation);
        base.HandleChartInfoLocation();
    }

    public override void Dispose()
    {
        // The speech-banana points are cleared before the base class disposes.
        ClearSpeechBanana();
        base.Dispose();
    }
}
