/*
 * Builds the data for a printed chart of one program's fitting curves for one ear, in either a
 * normal gain layout or a pediatric output layout with a taller Y range. The constructor fixes the
 * axis ranges, labels and gridlines from the pediatric flag, creates an empty point series for
 * every series name that the compression mode and power-band setting do not rule out, and then
 * works out the frequency-lowering highlight regions. Load, called afterwards, fills the created
 * series from the program, the active product and the session. Dispose drops the program reference
 * and switches event listeners off before the base cleanup.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using CyveZo.Fuse.Charting;
using CyveZo.Fuse.Common;
using CyveZo.Fuse.Domain;
using CyveZo.Fuse.Domain.Interfaces;
using CyveZo.Fuse.FittingRules;
using CyveZo.Fuse.FrameWorkController.Interfaces;
using CyveZo.Fuse.Library.StringService;
using CyveZo.Fuse.Support;
using CyveZo.Fuse.UI.Support.Models;
using CyveZo.Fuse.UI.Support.ViewModelSupport;

namespace CyveZo.Fuse.UI.Support.ViewModels
{
    public class PrintProgramChartViewModel : ChartViewModelBase
    {
        #region Constants
        /// <summary>
        /// Keys of the Series collection. The curve names are bare digits because the load methods
        /// build them as CurvePrefix (empty) plus a 1-based index, and the target names match
        /// TargetPrefix plus the same index.
        /// </summary>
        private static class SeriesNames
        {
            public const string HearingThreshold = "HearingThreshold";
            public const string TargetMPO = "TargetMPO";
            public const string DeviceMPO = "DeviceMPO";
            public const string DisplayMPO = "DisplayMPO";
            public const string DisplayTargetMPO = "DisplayTargetMPO";
            public const string NormalHearing = "NormalHearing";
            public const string Target1 = "Target1";
            public const string Target2 = "Target2";
            public const string Target3 = "Target3";
            public const string Curve1 = "1";
            public const string Curve2 = "2";
            public const string Curve3 = "3";
            public const string SoftSatisfyCurrentResponse = "SoftSatisfyCurrentResponse";
            public const string MediumSatisfyCurrentResponse = "MediumSatisfyCurrentResponse";
            public const string LoudSatisfyCurrentResponse = "LoudSatisfyCurrentResponse";
            public const string MaxGain = "MaxGain";
            public const string MSG = "MSG";
            public const string FrequencyLoweringKneePoint = "Kneepoint";
        }

        /// <summary>
        /// Shared event args, so the setters raise PropertyChanged without allocating. The strings
        /// must match the property names for bindings to update.
        /// </summary>
        private static readonly PropertyChangedEventArgs _FrequencyLoweringActiveHighlightedPointsEventArgs = new PropertyChangedEventArgs("FrequencyLoweringActiveHighlightedPoints");
        private static readonly PropertyChangedEventArgs _FrequencyLoweringInactiveHighlightedPointsEventArgs = new PropertyChangedEventArgs("FrequencyLoweringInactiveHighlightedPoints");

        #endregion

        #region Member Variables
        /// <summary>
        /// Set to null in Dispose, which is why the load methods and IsSatisfyEnabled check it for
        /// null.
        /// </summary>
        private IProgram _Program;

        /// <summary>
        /// Read once in the constructor and used by LoadMSG and LoadMaxGain. IsSatisfyEnabled asks
        /// the program again on each read instead.
        /// </summary>
        private readonly ActiveProduct _ActiveProduct;

        /// <summary>
        /// Sits just below the lowest label (0), so both layouts leave a margin under the bottom
        /// gridline.
        /// </summary>
        private const int SharedYMinimum = -5;

        /// <summary>
        /// Leaves a margin above the top normal label, 80. The pediatric maximum of 165 does the
        /// same above 160.
        /// </summary>
        private const int NormalYMaximum = 85;
        private const int PediatricYMaximum = 165;

        /// <summary>
        /// Horizontal frequency range shared by both layouts. MSG, max gain and MPO curves are
        /// extended to exactly these bounds, and the inactive frequency-lowering region ends at the
        /// maximum.
        /// </summary>
        private const int SharedXMinimum = 75;
        private const int SharedXMaximum = 12000;

        /// <summary>
        /// Labels every 10 from 0 to 80, all inside the normal range of -5 to 85.
        /// </summary>
        private readonly List<AxisLabel> _NormalModeAxisLabels =
        new List<AxisLabel>
        {
            new AxisLabel{Y = 0, Content = "0"},
            new AxisLabel{Y = 10, Content = "10"},
            new AxisLabel{Y = 20, Content = "20"},
            new AxisLabel{Y = 30, Content = "30"},
            new AxisLabel{Y = 40, Content = "40"},
            new AxisLabel{Y = 50, Content = "50"},
            new AxisLabel{Y = 60, Content = "60"},
            new AxisLabel{Y = 70, Content = "70"},
            new AxisLabel{Y = 80, Content = "80"}
        };

        /// <summary>
        /// Labels every 20 from 0 to 160, all inside the pediatric range of -5 to 165.
        /// </summary>
        private readonly List<AxisLabel> _PediatricsModeAxisLabels =
        new List<AxisLabel>
        {
            new AxisLabel{Y = 0, Content = "0"},
            new AxisLabel{Y = 20, Content = "20"},
            new AxisLabel{Y = 40, Content = "40"},
            new AxisLabel{Y = 60, Content = "60"},
            new AxisLabel{Y = 80, Content = "80"},
            new AxisLabel{Y = 100, Content = "100"},
            new AxisLabel{Y = 120, Content = "120"},
            new AxisLabel{Y = 140, Content = "140"},
            new AxisLabel{Y = 160, Content = "160"}
        };

        /// <summary>
        /// Gridline positions match the label positions of the same layout.
        /// </summary>
        private readonly DoubleCollection _NormalModeYAxisMajorGridlines = new DoubleCollection { 0, 10, 20, 30, 40, 50, 60, 70, 80 };
        private readonly DoubleCollection _PediatricsModeYAxisMajorGridlines = new DoubleCollection { 0, 20, 40, 60, 80, 100, 120, 140, 160 };

        /// <summary>
        /// Fixed at construction. It is combined with the active product's own flag, so both must
        /// be true for satisfy curves to load.
        /// </summary>
        private readonly bool _ShouldShowSatisfy;

        /// <summary>
        /// The constructor walks this list in order and creates a series for each name it does not
        /// skip.
        /// </summary>
        private readonly List<string> _SeriesNames = new List<string>
        {
            SeriesNames.Curve1,
            SeriesNames.Curve2,
            SeriesNames.Curve3,
            SeriesNames.TargetMPO,
            SeriesNames.DeviceMPO,
            SeriesNames.NormalHearing,
            SeriesNames.HearingThreshold,
            SeriesNames.Target1,
            SeriesNames.Target2,
            SeriesNames.Target3,
            SeriesNames.DisplayMPO,
            SeriesNames.DisplayTargetMPO,
            SeriesNames.SoftSatisfyCurrentResponse,
            SeriesNames.MediumSatisfyCurrentResponse,
            SeriesNames.LoudSatisfyCurrentResponse,
            SeriesNames.MaxGain,
            SeriesNames.MSG,
            SeriesNames.FrequencyLoweringKneePoint
        };

        /// <summary>
        /// Mapped by position: the first satisfy response goes to the soft series, the second to
        /// medium and the third to loud. Any further responses are ignored.
        /// </summary>
        private readonly List<string> _SatisfySeriesNames = new List<string>
        {
            SeriesNames.SoftSatisfyCurrentResponse,
            SeriesNames.MediumSatisfyCurrentResponse,
            SeriesNames.LoudSatisfyCurrentResponse
        };

        private const string TargetPrefix = "Target";
        /// <summary>
        /// Empty, so response and output curves are named "1", "2", "3", matching the Curve
        /// constants.
        /// </summary>
        private const string CurvePrefix = "";

        private PointCollection _FrequencyLoweringActiveHighlightedPoints;
        private PointCollection _FrequencyLoweringInactiveHighlightedPoints;
        #endregion

        #region Constructor
        /// <summary>
        /// Throws ArgumentNullException for a null session or program. The base constructor has
        /// already run with the arguments by the time these checks happen.
        /// </summary>
        public PrintProgramChartViewModel(IFrameWorkController frameworkController, ISession session, IStringServiceManager stringService, EarSide side, bool isPediatricsFitting, bool shouldShowSatisfy, IProgram program)
            : base(frameworkController, session, stringService, side)
        {
            if (session == null)
                throw new ArgumentNullException("session");

            if (program == null)
                throw new ArgumentNullException("program");

            _ShouldShowSatisfy = shouldShowSatisfy;

            ChartVisibility = true;
            _Program = program;
            if (_Program != null)
                _ActiveProduct = _Program.GetActiveProduct();

            // Pediatric mode gives Y from -5 to 165 with steps of 20. Otherwise Y runs from -5 to
            // 85 with steps of 10.
            IsPediatrics = isPediatricsFitting;
            if (isPediatricsFitting)
            {
                YMaximum = PediatricYMaximum;
                YAxisLabels = _PediatricsModeAxisLabels;
                YAxisMajorGridlines = _PediatricsModeYAxisMajorGridlines;
            }
            else
            {
                YMaximum = NormalYMaximum;
                YAxisLabels = _NormalModeAxisLabels;
                YAxisMajorGridlines = _NormalModeYAxisMajorGridlines;
            }

            YMinimum = SharedYMinimum;
            XMaximum = SharedXMaximum;
            XMinimum = SharedXMinimum;

            foreach (string seriesName in _SeriesNames)
            {
                // The power-band layout comes from the program's gains. It only matters for the
                // 50/65/80 case tested below.
                PowerBands powerBand = Program.GetCurveConfiguration(_Program.Gains);
                // In linear mode, series "2" and "3" are never created. A later LoadSeries for
                // those names depends on the base class handling a missing key.
                if ((_Program.CurrentCompressionMode == CurveCompressionMode.Linear) &&
                    ((seriesName == "2") || (seriesName == "3")))
                    continue;
                // With the 50/65/80 power bands and the 65 dB input level hidden, every middle-level
                // series (curve, satisfy response and target) is left out together.
                if ((powerBand == PowerBands.ThreePowerBands_506580) && !_Session.ShowInputLevel65 &&
                   ((seriesName == SeriesNames.Curve2) || (seriesName == SeriesNames.MediumSatisfyCurrentResponse) ||
                    (seriesName == SeriesNames.Target2)))
                    continue;

                // Each kept name starts as an empty series. Load and LoadFrequencyLoweringData
                // fill them later.
                Series.Add(seriesName, new SeriesPoints());
            }

            // Must come after the axis bounds are set and the series are created, because the
            // highlight polygons use YMinimum, YMaximum and XMaximum, and the kneepoint is written
            // into its series.
            LoadFrequencyLoweringData(frameworkController, program);
        }

        private double FindHighestUnclippedFrequency(IProgram curProgram, double kneepointFreq, double compressionRatio)
        {
            CurveCollection curves = curProgram.Responses;
            return FindHighestUnclippedFrequency(curves, kneepointFreq, compressionRatio);
        }

        /// <summary>
        /// Scans every point of every curve and keeps the largest frequency that the evaluator
        /// reports as not clipped. It returns NaN for a null collection and 0 when there are no
        /// points or every point is clipped. For example, with points at 1000, 2000 and 4000 and
        /// only 4000 clipped, the result is 2000.
        /// </summary>
        private double FindHighestUnclippedFrequency(CurveCollection curves, double kneepointFreq, double compressionRatio)
        {
            double highestUnclippedFreq = 0;
            if (curves == null)
                return Double.NaN;
            foreach (SysCurve curve in curves)
            {
                foreach (KeyValuePair<double, SysCurvePoint> keyValuePair in curve.Pairs)
                {
                    if (!CompressorLimitationEvaluator.IsFrequencyClipped(keyValuePair.Key, kneepointFreq, compressionRatio))
                    {
                        if (keyValuePair.Key > highestUnclippedFreq || highestUnclippedFreq.IsNaN())
                        {
                            highestUnclippedFreq = keyValuePair.Key;
                        }
                    }
                }
            }
            return highestUnclippedFreq;
        }

        /// <summary>
        /// Returns without changes if either argument is null. Highlights and the kneepoint are
        /// only produced when frequency lowering both exists on the program and is enabled;
        /// otherwise the properties keep their previous values.
        /// </summary>
        private void LoadFrequencyLoweringData(IFrameWorkController frameWorkController, IProgram program)
        {
            if ((frameWorkController == null) || (program == null))
                return;

            FrequencyLoweringModel frequencyLoweringModel = new FrequencyLoweringModel(frameWorkController);

            if (frequencyLoweringModel.HasFrequencyLoweringOnProgram(program) &&
                frequencyLoweringModel.IsFrequencyLoweringEnabled(program))
            {
                double kneepoint = frequencyLoweringModel.GetKneePoint(program);
                string compressionRatioString = frequencyLoweringModel.GetCompressionRatio(program);
                double compressionRatio;
                // Parsed with the invariant culture and only the decimal point allowed: "1.5"
                // parses, but a sign or surrounding spaces make it fail. On failure the ratio is
                // logged and set to 1.
                if (!double.TryParse(compressionRatioString, NumberStyles.AllowDecimalPoint, CultureInfo.InvariantCulture, out compressionRatio))
                {
                    Logger.LogData("double.TryParse failed for FreqLow.CompressionRatio", false);
                    compressionRatio = 1;
                }

                // If the program has no responses this comes back as NaN, and the region edges
                // below then sit at NaN.
                double highestUnclippedFrequency = FindHighestUnclippedFrequency(program, kneepoint, compressionRatio);
                // Four corners traced in order around a full-height band from the kneepoint up to
                // the highest unclipped frequency. With kneepoint 1500, highest unclipped 4000 and
                // normal mode, the corners are (1500,-5), (1500,85), (4000,85), (4000,-5).
                FrequencyLoweringActiveHighlightedPoints = new PointCollection(new List<Point> { new Point(kneepoint, YMinimum), new Point(kneepoint, YMaximum), new Point(highestUnclippedFrequency, YMaximum), new Point(highestUnclippedFrequency, YMinimum) });
                // The adjoining band from the highest unclipped frequency to the right edge of the
                // chart, marking the range above it.
                FrequencyLoweringInactiveHighlightedPoints = new PointCollection(new List<Point> { new Point(highestUnclippedFrequency, YMinimum), new Point(highestUnclippedFrequency, YMaximum), new Point(XMaximum, YMaximum), new Point(XMaximum, YMinimum) });

                // The constructor never skips the kneepoint name, so this series has been created.
                SeriesPoints Kneepoints = Series[SeriesNames.FrequencyLoweringKneePoint];
                if (Kneepoints != null)
                {
                    Kneepoints.Clear();
                    // Two points draw a vertical line at the kneepoint across the whole Y range.
                    Kneepoints.Add(new SeriesPoint(kneepoint, YMinimum));
                    Kneepoints.Add(new SeriesPoint(kneepoint, YMaximum));
                }
            }
        }
        #endregion

        #region Properties

        public DoubleCollection YAxisMajorGridlines { get; set; }

        public bool IsPediatrics { get; set; }

        /// <summary>
        /// Re-evaluated on every read from the program's current active product. After Dispose the
        /// program is null, so this returns false.
        /// </summary>
        public bool IsSatisfyEnabled
        {
            get
            {
                IActiveProduct activeProduct = _Program != null ? _Program.GetActiveProduct() : null;
                return _ShouldShowSatisfy && (activeProduct != null) && activeProduct.IsSatisfyEnabled;
            }
        }

        /// <summary>
        /// The setter raises the change notification on every assignment, even when the same
        /// collection is assigned again.
        /// </summary>
        public PointCollection FrequencyLoweringActiveHighlightedPoints
        {
            get { return _FrequencyLoweringActiveHighlightedPoints; }
            set
            {
                _FrequencyLoweringActiveHighlightedPoints = value;
                OnPropertyChanged(_FrequencyLoweringActiveHighlightedPointsEventArgs);
            }
        }

        public PointCollection FrequencyLoweringInactiveHighlightedPoints
        {
            get { return _FrequencyLoweringInactiveHighlightedPoints; }
            set
            {
                _FrequencyLoweringInactiveHighlightedPoints = value;
                OnPropertyChanged(_FrequencyLoweringInactiveHighlightedPointsEventArgs);
            }
        }
        #endregion

        #region Public Methods
        /// <summary>
        /// Pediatric mode draws output curves, thresholds and MPO. Normal mode draws responses,
        /// targets, satisfy curves, maximum gain and MSG.
        /// </summary>
        public override void Load()
        {
            if (IsPediatrics)
            {
                LoadPediatricsFittingCurves();
            }
            else
            {
                LoadNormalFittingCurves();
            }
        }

        /// <summary>
        /// Responses are named by position: the third response goes to "3". They are also reduced
        /// to _FitChartFrequencies before loading, while display targets are loaded unfiltered.
        /// </summary>
        private void LoadNormalFittingCurves()
        {
            if (_Program != null)
            {
                if (_Program.Responses != null)
                {
                    int index = 1;
                    foreach (SysCurve curve in _Program.Responses)
                    {
                        string name = (CurvePrefix + index);
                        SysCurve filteredCurve = GetFilteredCurve(_FitChartFrequencies, curve);
                        LoadSeries(filteredCurve, name);
                        index++;
                    }
                }

                if (_Program.DisplayTargets != null)
                {
                    int index = 1;
                    foreach (SysCurve curve in _Program.DisplayTargets)
                    {
                        string name = (TargetPrefix + index);
                        LoadSeries(curve, name);
                        index++;
                    }
                }

                if (IsSatisfyEnabled && _Program.SatisfyCurrentResponses != null)
                {
                    int index = 0;
                    // The satisfy gains are recalculated before SatisfyCurrentResponses is
                    // enumerated, and only while satisfy is enabled and responses exist.
                    _Program.ForceToReCalculateGains(SatisfyCurves.Current);
                    foreach (SysCurve curve in _Program.SatisfyCurrentResponses)
                    {
                        if (index >= _SatisfySeriesNames.Count)
                            break;

                        string name = _SatisfySeriesNames[index];
                        SysCurve filteredCurve = GetFilteredCurve(_FitChartFrequencies, curve);
                        LoadSeries(filteredCurve, name);
                        index++;
                    }
                }

                // Maximum gain and MSG appear only in the normal layout. Each one returns early
                // when its source data is missing.
                LoadMaxGain();

                LoadMSG();
            }
        }

        /// <summary>
        /// Takes the MSG curve from the active product's CurrentProgram, not from _Program, and
        /// extends it across the full X range into the MSG series.
        /// </summary>
        private void LoadMSG()
        {
            if (_Session.HasNoActiveProducts())
                return;

            if (_ActiveProduct == null)
                return;

            Program program = _ActiveProduct.CurrentProgram;
            if (program == null)
                return;

            SysCurve displayMSGCurve = program.DisplayMSGCurve;
            if (displayMSGCurve == null)
                return;

            string seriesName = SeriesNames.MSG;

            CurveExtender.ExtendCurve(displayMSGCurve, XMinimum, XMaximum, Series[seriesName]);
        }

        /// <summary>
        /// Returns quietly when there are no active products, no cached product, no maximum-gain
        /// collection or no 50 dB curve.
        /// </summary>
        private void LoadMaxGain()
        {
            if (_Session.HasNoActiveProducts())
                return;

            if ((_ActiveProduct == null) || (_ActiveProduct.DisplayMaximumGains == null))
                return;

            CurveCollection curves = _ActiveProduct.DisplayMaximumGains;
            if (curves == null)
                return;

            // Only the curve at the 50 dB input level is drawn as maximum gain.
            SysCurve curve = curves.GetCurveByInputLevel(InputLevels.DB50);
            if (curve == null)
                return;
            string seriesName = SeriesNames.MaxGain;
            CurveExtender.ExtendCurve(curve, XMinimum, XMaximum, Series[seriesName]);
        }


        /// <summary>
        /// Loads the output curves by position, both MPO curves, the ear's normal-hearing and
        /// threshold curves in dB SPL, the output targets and the display MPO.
        /// </summary>
        private void LoadPediatricsFittingCurves()
        {
            if (_Program != null)
            {
                if (_Program.Outputs != null)
                {
                    int index = 1;
                    foreach (SysCurve curve in _Program.Outputs)
                    {
                        string name = (CurvePrefix + index);
                        LoadSeries(curve, name);
                        index++;
                    }
                }

                // Both calls take the TargetMPO-typed curve, each from a different collection and
                // into a different series.
                LoadMPO(_Program.DisplayTargetMPO, CurveTypes.TargetMPO, SeriesNames.DisplayTargetMPO);
                LoadMPO(_Program.DisplayMaxMPO, CurveTypes.TargetMPO, SeriesNames.DeviceMPO);

                // Any side other than the right ear takes the left-ear session data.
                if (_Side.Equals(EarSide.RIGHT_EAR))
                {
                    CurveExtender.ExtendCurve(_Session.RightHearingLossLevelInDBSPL, XMinimum, XMaximum,
                                              Series[SeriesNames.NormalHearing]);
                    LoadSeries(_Session.RightThresoldsInDBSPL, SeriesNames.HearingThreshold);
                }
                else
                {
                    CurveExtender.ExtendCurve(_Session.LeftHearingLossLevelInDBSPL, XMinimum, XMaximum,
                                              Series[SeriesNames.NormalHearing]);
                    LoadSeries(_Session.LeftThresoldsInDBSPL, SeriesNames.HearingThreshold);
                }


                if (_Program.OutPutDisplayTargets != null)
                {
                    int index = 1;
                    foreach (SysCurve curve in _Program.OutPutDisplayTargets)
                    {
                        string name = (TargetPrefix + index);
                        LoadSeries(curve, name);
                        index++;
                    }
                }
                //mpo
                LoadSeries(_Program.DisplayMPO, CurveTypes.TargetMPO, SeriesNames.DisplayMPO);
            }
        }

        /// <summary>
        /// Skips silently when the collection is null, the series name is empty, or no curve of the
        /// requested type exists. Otherwise it extends that curve across the X range into the named
        /// series.
        /// </summary>
        private void LoadMPO(CurveCollection collection, CurveTypes curveType, string seriesName)
        {
            if (collection == null)
                return;

            if (string.IsNullOrEmpty(seriesName))
                return;

            SysCurve curve = collection.GetCurveByType(curveType);
            if (curve == null)
                return;
            CurveExtender.ExtendCurve(curve, XMinimum, XMaximum, Series[seriesName]);
        }
        #endregion

        #region IDisposable

        /// <summary>
        /// Clearing the program first makes IsSatisfyEnabled report false. Listeners are switched
        /// off before the base class disposes.
        /// </summary>
        public override void Dispose()
        {
            _Program = null;
            ToggleEventListeners(false);
            base.Dispose();
        }

        #endregion IDisposable
    }
}
