using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using CyveZo.Fuse.Charting;
using CyveZo.Fuse.Common;
using CyveZo.Fuse.Domain.Interfaces;
using CyveZo.Fuse.DomainSupport;
using CyveZo.Fuse.Library.StringService;

namespace CyveZo.Fuse.UI.Pediatrics
{
    /// <summary>
    /// The session's audiograms of both ears on their two charts. In edit mode the points moved on a
    /// chart's air-conduction, bone-conduction and LDL series are its changes: CurveChanged tells of each,
    /// and SaveChanges writes the changed curves back into the session's audiograms. The fitting ranges
    /// show where an ear has a product.
    /// </summary>
    public class AudiogramViewModel : IDisposable
    {
        private static readonly string[] EditableSeries = { "AirConduction", "BoneConduction", "LoudnessDiscomfortLevel" };

        private readonly ISession _Session;
        private readonly bool _IsInEditMode;

        public AudiogramViewModel(ISession session, IStringServiceManager stringService, bool isInEditMode)
        {
            _Session = session;
            _IsInEditMode = isInEditMode;
            RightChartViewModel = new AudiogramChartSideViewModel(EarSide.RIGHT_EAR);
            LeftChartViewModel = new AudiogramChartSideViewModel(EarSide.LEFT_EAR);
            RightChartViewModel.LoadCurvesIntoSeries(GetAudiogram(EarSide.RIGHT_EAR));
            LeftChartViewModel.LoadCurvesIntoSeries(GetAudiogram(EarSide.LEFT_EAR));
            ToggleSeriesListeners(true);
        }

        public event EventHandler CurveChanged;

        public AudiogramChartSideViewModel LeftChartViewModel { get; private set; }

        public AudiogramChartSideViewModel RightChartViewModel { get; private set; }

        public bool HaveChanges()
        {
            return HasChanges(RightChartViewModel) || HasChanges(LeftChartViewModel);
        }

        public void SaveChanges()
        {
            foreach (var chart in new[] { RightChartViewModel, LeftChartViewModel })
            {
                var audiogram = GetAudiogram(chart.Side);
                if (audiogram == null || !HasChanges(chart))
                {
                    continue;
                }

                audiogram.AirConduction = CurveFromSeries(chart, "AirConduction", CurveTypes.AirConduction);
                audiogram.BoneConduction = CurveFromSeries(chart, "BoneConduction", CurveTypes.BoneConduction);
                audiogram.LoudnessDiscomfort = CurveFromSeries(chart, "LoudnessDiscomfortLevel", CurveTypes.LDL);
            }
        }

        /// <summary>
        /// Shows the closed fitting range of each ear that has a product, the open one too where it is
        /// available; hides both otherwise.
        /// </summary>
        public void UpdateFittingRanges(bool isVisible, bool isOpenFittingRangeAvailable, Product productLeft, Product productRight)
        {
            LeftChartViewModel.IsClosedFittingRangeVisible = isVisible && productLeft != null;
            LeftChartViewModel.IsOpenFittingRangeVisible = isVisible && isOpenFittingRangeAvailable && productLeft != null;
            RightChartViewModel.IsClosedFittingRangeVisible = isVisible && productRight != null;
            RightChartViewModel.IsOpenFittingRangeVisible = isVisible && isOpenFittingRangeAvailable && productRight != null;
        }

        public void LoadClosedFittingRange(IEnumerable<FittingRangeValue> fittingRangeValues, EarSide side)
        {
            GetChart(side)?.LoadClosedFittingRange(fittingRangeValues);
        }

        public void LoadOpenFittingRange(IEnumerable<FittingRangeValue> fittingRangeValues, EarSide side)
        {
            GetChart(side)?.LoadOpenFittingRange(fittingRangeValues);
        }

        public void Dispose()
        {
            ToggleSeriesListeners(false);
            CurveChanged = null;
        }

        private AudiogramChartSideViewModel GetChart(EarSide side)
        {
            return side == EarSide.LEFT_EAR ? LeftChartViewModel : side == EarSide.RIGHT_EAR ? RightChartViewModel : null;
        }

        private Audiogram GetAudiogram(EarSide side)
        {
            var audiograms = _Session?.Audiograms;
            return audiograms != null && audiograms.ContainsKey(side) ? audiograms[side] : null;
        }

        private bool HasChanges(AudiogramChartSideViewModel chart)
        {
            var audiogram = GetAudiogram(chart.Side);
            if (!_IsInEditMode || audiogram == null)
            {
                return false;
            }

            return !SameCurve(chart.Series["AirConduction"], audiogram.AirConduction)
                || !SameCurve(chart.Series["BoneConduction"], audiogram.BoneConduction)
                || !SameCurve(chart.Series["LoudnessDiscomfortLevel"], audiogram.GetConventionalLDLCurve());
        }

        private static bool SameCurve(SeriesPoints points, SysCurve curve)
        {
            var frequencies = curve == null ? new List<double>() : curve.AssignedFrequencies;
            return points.Count == frequencies.Count
                && points.Zip(frequencies, (point, frequency) => point.X == frequency && point.Y == curve.Pairs[frequency].Intensity).All(same => same);
        }

        private static SysCurve CurveFromSeries(AudiogramChartSideViewModel chart, string seriesName, CurveTypes type)
        {
            var pairs = new SortedList<double, SysCurvePoint>();
            foreach (var point in chart.Series[seriesName])
            {
                pairs[point.X] = new SysCurvePoint(point.X, point.Y, point.IsMasked, point.IsNoResponse);
            }

            return new SysCurve(pairs, type);
        }

        private void ToggleSeriesListeners(bool attach)
        {
            if (!_IsInEditMode)
            {
                return;
            }

            foreach (var chart in new[] { RightChartViewModel, LeftChartViewModel })
            {
                foreach (var name in EditableSeries)
                {
                    var series = chart.Series[name];
                    series.CollectionChanged -= OnSeriesChanged;
                    foreach (var point in series)
                    {
                        point.PropertyChanged -= OnPointChanged;
                    }

                    if (attach)
                    {
                        series.CollectionChanged += OnSeriesChanged;
                        foreach (var point in series)
                        {
                            point.PropertyChanged += OnPointChanged;
                        }
                    }
                }
            }
        }

        private void OnSeriesChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            foreach (SeriesPoint point in e.NewItems ?? new SeriesPoint[0])
            {
                point.PropertyChanged += OnPointChanged;
            }

            foreach (SeriesPoint point in e.OldItems ?? new SeriesPoint[0])
            {
                point.PropertyChanged -= OnPointChanged;
            }

            CurveChanged?.Invoke(this, EventArgs.Empty);
        }

        private void OnPointChanged(object sender, PropertyChangedEventArgs e)
        {
            CurveChanged?.Invoke(this, EventArgs.Empty);
        }
    }
}
