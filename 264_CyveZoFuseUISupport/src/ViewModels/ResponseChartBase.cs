/*
 * Provides shared view-model state for the response charts of one ear side. This includes
 * visibility flags for the soft, medium and loud curves, the point marker radius and dash style
 * that show which curve set is selected, and a highlighted frequency lowering region.
 * LoadFreqLoweringRegion reads the program's knee point and compression ratio from the frequency
 * lowering model into fields. It then builds region polygons and a vertical knee line across the
 * chart's Y range. FindHighestUnclippedFrequency and GetFilteredCurves read those same fields to
 * drop clipped frequencies, so their results follow whichever program was loaded last. Changing
 * SelectedSatisfyCurves or linear mode pushes updates to the bound view through property
 * notifications.
 */
using CyveZo.Fuse.Charting;
using CyveZo.Fuse.Common;
using CyveZo.Fuse.DomainFeature.Interfaces;
using CyveZo.Fuse.Domain.Interfaces;
using CyveZo.Fuse.FrameWorkController.Interfaces;
using CyveZo.Fuse.Library.StringService;
using CyveZo.Fuse.Support;
using CyveZo.Fuse.UI.Support.Models;
using CyveZo.Fuse.UI.Support.ViewModelSupport;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Windows;
using Feature = CyveZo.Fuse.DomainFeatures.Feature;
using System.Windows.Media;

namespace CyveZo.Fuse.UI.Support.ViewModels
{
    /// <summary>
    /// Derived charts supply the abstract FindHighestUnclippedFrequency for a program. The base
    /// class uses that value as the boundary between the active and inactive frequency lowering
    /// regions.
    /// </summary>
    public abstract class ResponseChartBase : ChartViewModelBase
    {
        #region Inner types

        private static class LocalStrings
        {
            /// <summary>
            /// String ID passed to the string service to fetch the localized tooltip prefix; it is
            /// not display text itself.
            /// </summary>
            public const string FrequencyLoweringTooltip = "7913";
        }

        #endregion

        #region Properties

        public PointCollection FrequencyLoweringActiveHighlightedPoints
        {
            get => _FrequencyLoweringActiveHighlightedPoints;
            set
            {
                _FrequencyLoweringActiveHighlightedPoints = value;
                OnPropertyChanged(_FrequencyLoweringActiveHighlightedPointsEventArgs);
            }
        }

        public PointCollection FrequencyLoweringInactiveHighlightedPoints
        {
            get => _FrequencyLoweringInactiveHighlightedPoints;
            set
            {
                _FrequencyLoweringInactiveHighlightedPoints = value;
                OnPropertyChanged(_FrequencyLoweringInactiveHighlightedPointsEventArgs);
            }
        }

        public ObjectName FrequencyLoweringInactiveRegionTooltip
        {
            get => _FrequencyLoweringInactiveRegionTooltip;
            set
            {
                _FrequencyLoweringInactiveRegionTooltip = value;
                OnPropertyChanged(_FrequencyLoweringInactiveRegionTooltipEventArgs);
            }
        }

        public ObjectName FrequencyLoweringActiveRegionTooltip
        {
            get => _FrequencyLoweringActiveRegionTooltip;
            set
            {
                _FrequencyLoweringActiveRegionTooltip = value;
                OnPropertyChanged(_FrequencyLoweringActiveRegionTooltipEventArgs);
            }
        }


        public bool IsSoftCurveVisible
        {
            get => _IsSoftCurveVisible;
            set
            {
                _IsSoftCurveVisible = value;
                OnPropertyChanged(_IsSoftCurveVisibleEventArgs);
            }
        }

        /// <summary>
        /// Always false in linear mode. Otherwise it is true only when both the stored flag and the
        /// session's ShowInputLevel65 setting are true. The setter stores the flag without checking
        /// either condition.
        /// </summary>
        public virtual bool IsMediumCurveVisible
        {
            get
            {
                var result = false;

                if (InLinearMode)
                {
                    return result;
                }

                if (_IsMediumCurveVisible && _Session.ShowInputLevel65)
                {
                    result = true;
                }

                return result;
            }
            set
            {
                _IsMediumCurveVisible = value;
                OnPropertyChanged(_IsMediumCurveVisibleEventArgs);
            }
        }

        public virtual bool IsLoudCurveVisible
        {
            // Linear mode overrides the stored flag, so the loud curve is hidden whenever linear
            // mode is on.
            get => !InLinearMode && _IsLoudCurveVisible;
            set
            {
                _IsLoudCurveVisible = value;
                OnPropertyChanged(_IsLoudCurveVisibleEventArgs);
            }
        }

        public DoubleCollection MarkedFrequencies
        {
            get => _MarkedFrequencies;
            set
            {
                _MarkedFrequencies = value;
                OnPropertyChanged(_MarkedFrequenciesEventArgs);
            }
        }

        public SatisfySelectedDisplayCurves SelectedSatisfyCurves
        {
            get => _SelectedSatisfyCurves;
            // Setting the selection raises no notification of its own. Instead it reapplies the
            // marker radii, dash style and series selection, and those notify through their own
            // properties.
            set
            {
                _SelectedSatisfyCurves = value;
                SetResponseCurvesSelectionLook();
            }
        }

        public double StandardCurvePointRadius
        {
            get => _StandardCurvePointRadius;
            set
            {
                _StandardCurvePointRadius = value;
                OnPropertyChanged(_StandardCurvePointRadiusEventArgs);
            }
        }

        public double SatisfyCurvePointRadius
        {
            get => _SatisfyCurvePointRadius;
            set
            {
                _SatisfyCurvePointRadius = value;
                OnPropertyChanged(_SatisfyCurvePointRadiusEventArgs);
            }
        }

        /// <summary>
        /// The target and curve visibility properties derive their values from this mode, so each
        /// is re-announced after the value changes. Another property that depends on linear mode
        /// would need its own notification here to refresh in the view.
        /// </summary>
        protected override bool InLinearMode
        {
            get => _InLinearMode;
            set
            {
                _InLinearMode = value;
                base.InLinearMode = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(ShowSoftTarget)));
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(ShowMediumTarget)));
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(ShowLoudTarget)));
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(IsSoftCurveVisible)));
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(IsLoudCurveVisible)));
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(IsMediumCurveVisible)));
            }
        }

        public DoubleCollection StandardCurveDashArray
        {
            get => _StandardCurveDashArray;
            set
            {
                _StandardCurveDashArray = value;
                OnPropertyChanged(_StandardCurveDashArrayEventArgs);
            }
        }

        #endregion

        #region Fields


        /// <summary>
        /// Event args are created once and reused for every notification instead of being allocated
        /// on each set.
        /// </summary>
        private static readonly PropertyChangedEventArgs _FrequencyLoweringActiveHighlightedPointsEventArgs = new PropertyChangedEventArgs(nameof(FrequencyLoweringActiveHighlightedPoints));
        private static readonly PropertyChangedEventArgs _FrequencyLoweringInactiveHighlightedPointsEventArgs = new PropertyChangedEventArgs(nameof(FrequencyLoweringInactiveHighlightedPoints));
        private static readonly PropertyChangedEventArgs _FrequencyLoweringInactiveRegionTooltipEventArgs = new PropertyChangedEventArgs(nameof(FrequencyLoweringInactiveRegionTooltip));
        private static readonly PropertyChangedEventArgs _FrequencyLoweringActiveRegionTooltipEventArgs = new PropertyChangedEventArgs(nameof(FrequencyLoweringActiveRegionTooltip));

        private readonly FrequencyLoweringModel _FrequencyLoweringModel;

        /// <summary>
        /// Knee point and compression ratio of the program last passed to LoadFreqLoweringRegion.
        /// The clipping checks in FindHighestUnclippedFrequency and GetFilteredCurves read these
        /// fields, so that program must be loaded first or stale values are used.
        /// </summary>
        protected double _KneepointFreq;
        protected double _FrequencyLoweringCompressionRatio;

        protected readonly ChartBrandCustomization _Customization;

        /// <summary> 
        ///     Defines how the main curves should be plotted 
        /// </summary>
        protected readonly DoubleCollection _SolidLine;

        /// <summary> 
        ///     Defines how the reference curves should be plotted 
        /// </summary>
        protected readonly DoubleCollection _DashedLine = new DoubleCollection() { 2, 2 };

        private static readonly PropertyChangedEventArgs _IsSoftCurveVisibleEventArgs = new PropertyChangedEventArgs(nameof(IsSoftCurveVisible));
        private static readonly PropertyChangedEventArgs _IsMediumCurveVisibleEventArgs = new PropertyChangedEventArgs(nameof(IsMediumCurveVisible));
        protected static readonly PropertyChangedEventArgs _IsLoudCurveVisibleEventArgs = new PropertyChangedEventArgs(nameof(IsLoudCurveVisible));
        private static readonly PropertyChangedEventArgs _MarkedFrequenciesEventArgs = new PropertyChangedEventArgs(nameof(MarkedFrequencies));
        
        private static readonly PropertyChangedEventArgs _StandardCurvePointRadiusEventArgs = new PropertyChangedEventArgs(nameof(StandardCurvePointRadius));
        private static readonly PropertyChangedEventArgs _SatisfyCurvePointRadiusEventArgs = new PropertyChangedEventArgs(nameof(SatisfyCurvePointRadius));
        private static readonly PropertyChangedEventArgs _StandardCurveDashArrayEventArgs = new PropertyChangedEventArgs(nameof(StandardCurveDashArray));

        // Max displayed frequency is 6 kHz, but allow a bit of slack, so we don't trip over rounding errors.
        public const double MaximumDisplayedFrequency = 6000;

        /// <summary>
        /// Tolerance added to MaximumDisplayedFrequency. A point at 6000 Hz is kept, while one at
        /// 6000.01 Hz or above is dropped.
        /// </summary>
        private const double Epsilon = 0.01;

        // Series point markers radiuses
        private const int OpenRadius = 10;
        /// <summary>
        /// A radius of 0 hides the point markers, so curves that are not selected draw without them.
        /// </summary>
        private const int ClosedRadius = 0;

        private bool _IsSoftCurveVisible = true;
        protected bool _IsMediumCurveVisible = true;
        protected bool _IsLoudCurveVisible = true;
        private PointCollection _FrequencyLoweringActiveHighlightedPoints;
        private PointCollection _FrequencyLoweringInactiveHighlightedPoints;
        private ObjectName _FrequencyLoweringInactiveRegionTooltip;
        private ObjectName _FrequencyLoweringActiveRegionTooltip;
        private DoubleCollection _MarkedFrequencies;
        private bool _InLinearMode;
        protected SatisfySelectedDisplayCurves _SelectedSatisfyCurves;
        private double _StandardCurvePointRadius;
        private double _SatisfyCurvePointRadius;
        private DoubleCollection _StandardCurveDashArray;

        #endregion

        /// <summary>
        /// Only customization is checked for null. The frequency lowering model is stored as given
        /// and is dereferenced later by the frequency lowering methods.
        /// </summary>
        protected ResponseChartBase(IFrameWorkController frameworkController, ISession session, FrequencyLoweringModel frequencyLoweringModel, IStringServiceManager stringService, EarSide side, ChartBrandCustomization customization)
            : base(frameworkController, session, stringService, side)
        {
            if (customization == null)
            {
                throw new ArgumentNullException(nameof(customization));
            }

            _FrequencyLoweringModel = frequencyLoweringModel;

            FrequencyLoweringInactiveHighlightedPoints = new PointCollection();
            FrequencyLoweringActiveHighlightedPoints = new PointCollection();

            // Starts with one marked frequency for each entry in the base class's fit chart
            // frequency list, copied in the same order.
            MarkedFrequencies = new DoubleCollection();
            foreach (var frequency in _FitChartFrequencies)
            {
                MarkedFrequencies.Add(frequency);
            }

            _Customization = customization;

            // Both curve sets start with open markers until a selection look is applied.
            StandardCurvePointRadius = OpenRadius;
            SatisfyCurvePointRadius = OpenRadius;
        }

        protected bool IsFrequencyLoweringEnabled(IProgram program) => _FrequencyLoweringModel.IsFrequencyLoweringEnabled(program);

        protected abstract double FindHighestUnclippedFrequency(IProgram curProgram);

        /// <summary>
        /// Applies marker radii, dash style and the Selected flag to the six named response series,
        /// based on whether the active product has Satisfy enabled. Every series name from the
        /// customization must exist in Series.
        /// </summary>
        protected virtual void SetResponseCurvesSelectionLook()
        {
            var activeProduct = _Session.GetActiveProduct(_Side);
            // With no active product on this side, nothing changes and the previous look stays.
            if (activeProduct is null)
            {
                return;
            }

            if (activeProduct.IsSatisfyEnabled)
            {
                var standardPointsSelectionState = true;
                var satisfyPointsSelectionState = false;

                // When the Satisfy curves are not the selected set, the standard series are
                // selected and get open markers and the Satisfy series get none; otherwise the
                // reverse. In both branches the standard curves are drawn dashed.
                if (_SelectedSatisfyCurves != SatisfySelectedDisplayCurves.Current)
                {
                    standardPointsSelectionState = false;
                    satisfyPointsSelectionState = true;
                    StandardCurvePointRadius = OpenRadius;
                    SatisfyCurvePointRadius = ClosedRadius;
                }
                else
                {
                    StandardCurvePointRadius = ClosedRadius;
                    SatisfyCurvePointRadius = OpenRadius;
                }

                // The dash array is set after the radii, and each property raises its own
                // notification.
                StandardCurveDashArray = _DashedLine;

                Series[_Customization.SoftSatisfyCurrentResponseString].Selected = standardPointsSelectionState;
                Series[_Customization.MediumSatisfyCurrentResponseString].Selected = standardPointsSelectionState;
                Series[_Customization.LoudSatisfyCurrentResponseString].Selected = standardPointsSelectionState;
                Series[_Customization.SoftResponseString].Selected = satisfyPointsSelectionState;
                Series[_Customization.MediumResponseString].Selected = satisfyPointsSelectionState;
                Series[_Customization.LoudResponseString].Selected = satisfyPointsSelectionState;
            }

            else 
            {
                // Without Satisfy, all six series are marked selected with open markers and solid
                // lines.
                Series[_Customization.SoftResponseString].Selected = true;
                Series[_Customization.MediumResponseString].Selected = true;
                Series[_Customization.LoudResponseString].Selected = true;

                Series[_Customization.SoftSatisfyCurrentResponseString].Selected = true;
                Series[_Customization.MediumSatisfyCurrentResponseString].Selected = true;
                Series[_Customization.LoudSatisfyCurrentResponseString].Selected = true;
                // The Satisfy series are emptied so that points left from an earlier
                // Satisfy-enabled product are not drawn.
                Series[_Customization.SoftSatisfyCurrentResponseString].Clear();
                Series[_Customization.MediumSatisfyCurrentResponseString].Clear();
                Series[_Customization.LoudSatisfyCurrentResponseString].Clear();

                StandardCurvePointRadius = OpenRadius;
                SatisfyCurvePointRadius = OpenRadius;
                StandardCurveDashArray = _SolidLine;
            }
        }

        /// <summary>
        /// Rebuilds the frequency lowering highlight for a program: the active polygon, the
        /// inactive polygon, the knee line in the named series and the active tooltip. A program
        /// without frequency lowering, or with it switched off, gets empty polygons and an empty
        /// knee series instead.
        /// </summary>
        protected void LoadFreqLoweringRegion(IProgram curProgram, string kneePointSeriesName)
        {
            var kneePointSeries = Series[kneePointSeriesName];

            // A missing program, environment or feature set returns early, leaving the existing
            // region and the knee and ratio fields untouched.
            if (curProgram?.Environment?.Features == null)
            {
                return;
            }

            if (!_FrequencyLoweringModel.HasFrequencyLoweringOnProgram(curProgram))
            {
                ClearFrequencyLoweringRegion(kneePointSeries);
                return;
            }

            var compressionRatio = _FrequencyLoweringModel.GetCompressionRatio(curProgram);

            // The ratio is parsed with the invariant culture and a decimal point only, so "2.5"
            // gives 2.5. A failed parse is logged and falls back to 1.
            if (!double.TryParse(compressionRatio, NumberStyles.AllowDecimalPoint, CultureInfo.InvariantCulture, out _FrequencyLoweringCompressionRatio))
            {
                Logger.LogData("double.TryParse failed for FreqLow.CompressionRatio", false);
                _FrequencyLoweringCompressionRatio = 1;
            }

            // The knee point and ratio are stored before the enabled check. A disabled program
            // therefore still updates the fields that later clipping checks use.
            _KneepointFreq = _FrequencyLoweringModel.GetKneePoint(curProgram);

            if (!_FrequencyLoweringModel.IsFrequencyLoweringEnabled(curProgram))
            {
                ClearFrequencyLoweringRegion(kneePointSeries);
                return;
            }
           
            // Both fields are set by this point, so an override that reads them sees this
            // program's values.
            var highestUnclippedFreq = FindHighestUnclippedFrequency(curProgram);

            // Both polygons span the full Y range. For example, with knee 2000, highest unclipped
            // 4500 and XMaximum 6000, the active band covers 2000 to 4500 and the inactive band
            // covers 4500 to 6000.
            FrequencyLoweringActiveHighlightedPoints = new PointCollection(new List<Point>
            {
                new Point(_KneepointFreq, YMinimum),
                new Point(_KneepointFreq, YMaximum),
                new Point(highestUnclippedFreq, YMaximum),
                new Point(highestUnclippedFreq, YMinimum)
            });

            FrequencyLoweringInactiveHighlightedPoints = new PointCollection(new List<Point>
            {
                new Point(highestUnclippedFreq, YMinimum),
                new Point(highestUnclippedFreq, YMaximum),
                new Point(XMaximum, YMaximum),
                new Point(XMaximum, YMinimum)
            });

            // The knee series is redrawn as a vertical line at the knee frequency, from YMinimum
            // to YMaximum.
            if (kneePointSeries != null)
            {
                kneePointSeries.Clear();
                kneePointSeries.Add(new SeriesPoint(_KneepointFreq, YMinimum));
                kneePointSeries.Add(new SeriesPoint(_KneepointFreq, YMaximum));
            }
        
            var tooltip = _StringService.GetStringValueByID(LocalStrings.FrequencyLoweringTooltip);
            // The knee point is shown in kHz with the ratio text as read from the model; for
            // example, knee 3200 and ratio "2" give "(3.2K, 2:1)". The index of -1 is passed
            // through as given.
            FrequencyLoweringActiveRegionTooltip = new ObjectName(-1, $"{tooltip} ({_KneepointFreq/1000}K, {compressionRatio}:1)");
        }

        /// <summary>
        /// Empties the knee series, if present, and replaces both polygons with empty collections
        /// so the view hides the region.
        /// </summary>
        private void ClearFrequencyLoweringRegion(SeriesPoints series)
        {
            series?.Clear();
            FrequencyLoweringActiveHighlightedPoints = new PointCollection();
            FrequencyLoweringInactiveHighlightedPoints = new PointCollection();
        }

        /// <summary>
        /// Returns the largest frequency key across all curves that is not clipped under the stored
        /// knee point and ratio. The result is NaN for null input, for empty curves, or when every
        /// point is clipped.
        /// </summary>
        protected double FindHighestUnclippedFrequency(CurveCollection curves)
        {
            if (curves == null)
            {
                return double.NaN;
            }

            var retVal = double.NaN;
            foreach (var curve in curves)
            {
                foreach (var pair in curve.Pairs)
                {
                    if (CompressorLimitationEvaluator.IsFrequencyClipped(pair.Key, _KneepointFreq, _FrequencyLoweringCompressionRatio))
                    {
                        continue;
                    }

                    // The NaN start value makes the first unclipped key win, because any
                    // comparison with NaN is false. For example, keys 1000, 2000 and 4000 with
                    // 4000 clipped give 2000.
                    if (pair.Key > retVal || double.IsNaN(retVal))
                    {
                        retVal = pair.Key;
                    }
                }
            }
            return retVal;
        }

        /// <summary>
        /// Builds new curves that keep each point below the display limit and, when the program has
        /// the FreqLow.Level feature, drop points clipped under the stored knee point and ratio.
        /// </summary>
        protected CurveCollection GetFilteredCurves(IEnumerable<SysCurve> curves, IProgram curProgram)
        {
            Feature frqLow = null;
            if (curProgram != null)
            {
                // Without a program, no feature is looked up, so only the display limit filters
                // points.
                frqLow = curProgram.Environment.Features.Values.FirstOrDefault(x => x.ID == "FreqLow.Level");
            }

            var hasFrqLow = frqLow != null;
            var curveCollection = new CurveCollection();
            // Always spin the limit down to the the compression ratio and back up again since the
            // extended (internal only) response curves can extend beyond the filtered version.
            foreach (var curve in curves)
            {
                var filteredCurve = new SysCurve();
                foreach (var pair in curve.Pairs)
                {
                    // The clipping check uses the fields set by the last LoadFreqLoweringRegion
                    // call, not values read from curProgram.
                    if (hasFrqLow && CompressorLimitationEvaluator.IsFrequencyClipped(pair.Key, _KneepointFreq, _FrequencyLoweringCompressionRatio))
                    {
                        continue;
                    }

                    if (pair.Key >= MaximumDisplayedFrequency + Epsilon)
                    {
                        continue;
                    }

                    // Each kept point is copied into a new SysCurvePoint with the same frequency,
                    // intensity, masked and no-response values, so the input curves stay
                    // unchanged.
                    filteredCurve.Pairs.Add(pair.Key, new SysCurvePoint(pair.Key, pair.Value.Intensity, pair.Value.IsMasked, pair.Value.IsNoResponse));
                }

                // Type and input level are copied so the filtered curve can still be matched to
                // its soft, medium or loud series. A curve whose points were all dropped is still
                // added, with no pairs.
                filteredCurve.Type = curve.Type;
                filteredCurve.SoundInputLevel = curve.SoundInputLevel;
                curveCollection.Add(filteredCurve);
            }

            return curveCollection;
        }

    }
}
