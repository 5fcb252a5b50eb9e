/*
 * Keeps the chart data for one ear side of an audiogram view and tells WPF bindings when it
 * changes. Eleven named point series live in one bindable hash keyed by the SeriesNames members,
 * all created in the constructor. The Load methods clear and refill those same SeriesPoints
 * objects in place from SysCurve data, so views bound to an entry keep following it. Fitting
 * ranges are instead rebuilt as new PointCollection outlines and assigned through their
 * properties. The display flags are plain notifying properties, but LoadNoahAudiogram reads
 * IsNoahBoneConductionVisible and IsNoahUCLVisible, so those flags must be set before it is called
 * if those series are to load.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using CyveZo.Fuse.Charting;
using CyveZo.Fuse.Common;
using CyveZo.Fuse.DomainSupport;
using CyveZo.Fuse.UI.Support.ViewModelSupport;
using CyveZo.Fuse3.Collections;

namespace CyveZo.Fuse.UI.Pediatrics
{
    /// <summary>
    /// Implements INotifyPropertyChanged by hand with cached event arguments rather than through a
    /// base class.
    /// </summary>
    public class AudiogramChartSideViewModel : INotifyPropertyChanged
    {
        private PointCollection _ClosedFittingRangeSeries;
        private PointCollection _OpenFittingRangeSeries;

        private bool _IsExclamationPointVisible;
        private string _ExclamationToolTip;

        private bool _IsUCLVisible;

        private bool _IsBoneConductionVisible;
        private bool _IsAirConductionVisible;

        private bool _IsNoahAirConductionVisible;
        private bool _IsNoahUCLVisible;
        private bool _IsNoahBoneConductionVisible;
        
        private bool _IsInsituAirConductionVisible;
        
        private bool _IsOpenFittingRangeVisible;
        private bool _IsClosedFittingRangeVisible;

        private bool _IsSpeechBananaVisible;
        private bool _IsNordic;
        private bool _IsPhonemesVisible;
        private bool _IsSeverityOfLossVisible;
        private bool _IsFamiliarSoundsVisible;

        private bool _HasCorrectionCurves;
        private bool _HasNoahCurves;

        /// <summary>
        /// Argument objects are built once and shared by all instances, so raising a change
        /// allocates nothing; each string must equal its property name exactly or bindings will not
        /// refresh.
        /// </summary>
        private static readonly PropertyChangedEventArgs _ClosedFittingRangeSeriesEventArgs = new PropertyChangedEventArgs("ClosedFittingRangeSeries");
        private static readonly PropertyChangedEventArgs _OpenFittingRangeSeriesEventArgs = new PropertyChangedEventArgs("OpenFittingRangeSeries");
        private static readonly PropertyChangedEventArgs _IsExclamationPointVisibleEventArgs = new PropertyChangedEventArgs("IsExclamationPointVisible");
        private static readonly PropertyChangedEventArgs _ExclamationToolTipEventArgs = new PropertyChangedEventArgs("ExclamationToolTip");
        private static readonly PropertyChangedEventArgs _IsUCLVisibleEventArgs = new PropertyChangedEventArgs("IsUCLVisible");
        private static readonly PropertyChangedEventArgs _IsBoneConductionVisibleEventArgs = new PropertyChangedEventArgs("IsBoneConductionVisible");
        private static readonly PropertyChangedEventArgs _IsAirConductionVisibleEventArgs = new PropertyChangedEventArgs("IsAirConductionVisible");
        private static readonly PropertyChangedEventArgs _IsNoahAirConductionVisibleEventArgs = new PropertyChangedEventArgs("IsNoahAirConductionVisible");
        private static readonly PropertyChangedEventArgs _IsNoahUCLVisibleEventArgs = new PropertyChangedEventArgs("IsNoahUCLVisible");
        private static readonly PropertyChangedEventArgs _IsNoahBoneConductionVisibleEventArgs = new PropertyChangedEventArgs("IsNoahBoneConductionVisible");
        private static readonly PropertyChangedEventArgs _IsInsituAirConductionVisibleEventArgs = new PropertyChangedEventArgs("IsInsituAirConductionVisible");
        private static readonly PropertyChangedEventArgs _IsOpenFittingRangeVisibleEventArgs = new PropertyChangedEventArgs("IsOpenFittingRangeVisible");
        private static readonly PropertyChangedEventArgs _IsClosedFittingRangeVisibleEventArgs = new PropertyChangedEventArgs("IsClosedFittingRangeVisible");
        private static readonly PropertyChangedEventArgs _IsSpeechBananaVisibleEventArgs = new PropertyChangedEventArgs("IsSpeechBananaVisible");
        private static readonly PropertyChangedEventArgs _IsNordicEventArgs = new PropertyChangedEventArgs("IsNordic");
        private static readonly PropertyChangedEventArgs _IsPhonemesVisibleEventArgs = new PropertyChangedEventArgs("IsPhonemesVisible");
        private static readonly PropertyChangedEventArgs _IsSeverityOfLossVisibleEventArgs = new PropertyChangedEventArgs("IsSeverityOfLossVisible");
        private static readonly PropertyChangedEventArgs _IsFamiliarSoundsVisibleEventArgs = new PropertyChangedEventArgs("IsFamiliarSoundsVisible");
        private static readonly PropertyChangedEventArgs _HasCorrectionCurvesEventArgs = new PropertyChangedEventArgs("HasCorrectionCurves");
        private static readonly PropertyChangedEventArgs _HasNoahCurvesEventArgs = new PropertyChangedEventArgs("HasNoahCurves");

        /// <summary>
        /// Readonly and filled only by InitializeSeries, so every SeriesNames key is present for
        /// the indexer lookups below; the entries are never replaced, only cleared and refilled.
        /// </summary>
        private readonly BindableHash<SeriesPoints> _Series = new BindableHash<SeriesPoints>();
        /// <summary>
        /// Member names double as the hash keys via ToString, so renaming a member changes the key
        /// a view must bind to, and adding one adds a series automatically.
        /// </summary>
        private enum SeriesNames
        {
            ACCorrection,
            UCLCorrection,
            InsituCorrection,

            AirConduction,
            BoneConduction,

            LoudnessDiscomfortLevel,
            InsituLoudnessDiscomfortLevel,
            InsituAirConduction,

            NoahAirConduction,
            NoahLoudnessDiscomfortLevel,
            NoahBoneConduction
        }

        public AudiogramChartSideViewModel(EarSide side)
        {
            Side = side;

            // Runs in the constructor so the series exist before any Load call indexes into them.
            InitializeSeries();
        }

        /// <summary>
        /// Fixed at construction; the private setter is used only by the constructor.
        /// </summary>
        public EarSide Side { get; private set; }

        public BindableHash<SeriesPoints> Series
        {
            get { return _Series; }
        }

        /// <summary>
        /// Like most setters here, this notifies on every assignment, even when the value is
        /// unchanged; LoadClosedFittingRange replaces it wholesale.
        /// </summary>
        public PointCollection ClosedFittingRangeSeries
        {
            get
            {
                return _ClosedFittingRangeSeries;
            }
            set
            {
                _ClosedFittingRangeSeries = value;
                OnPropertyChanged(_ClosedFittingRangeSeriesEventArgs);
            }
        }

        public PointCollection OpenFittingRangeSeries
        {
            get { return _OpenFittingRangeSeries; }
            set
            {
                _OpenFittingRangeSeries = value;
                OnPropertyChanged(_OpenFittingRangeSeriesEventArgs);
            }
        }

        public bool IsExclamationPointVisible
        {
            get { return _IsExclamationPointVisible; }
            set
            {
                _IsExclamationPointVisible = value;
                OnPropertyChanged(_IsExclamationPointVisibleEventArgs);
            }
        }

        public string ExclamationToolTip
        {
            get { return _ExclamationToolTip; }
            set
            {
                _ExclamationToolTip = value;
                OnPropertyChanged(_ExclamationToolTipEventArgs);
            }
        }

        public bool IsUCLVisible
        {
            get { return _IsUCLVisible; }
            set
            {
                _IsUCLVisible = value;
                OnPropertyChanged(_IsUCLVisibleEventArgs);
            }
        }

        public bool IsBoneConductionVisible
        {
            get { return _IsBoneConductionVisible; }
            set
            {
                _IsBoneConductionVisible = value;
                OnPropertyChanged(_IsBoneConductionVisibleEventArgs);
            }
        }

        public bool IsAirConductionVisible
        {
            get { return _IsAirConductionVisible; }
            set
            {
                _IsAirConductionVisible = value;
                OnPropertyChanged(_IsAirConductionVisibleEventArgs);
            }
        }

        public bool IsNoahAirConductionVisible
        {
            get { return _IsNoahAirConductionVisible; }
            set
            {
                _IsNoahAirConductionVisible = value;
                OnPropertyChanged(_IsNoahAirConductionVisibleEventArgs);
            }
        }

        public bool IsNoahUCLVisible
        {
            get { return _IsNoahUCLVisible; }
            set
            {
                _IsNoahUCLVisible = value;
                OnPropertyChanged(_IsNoahUCLVisibleEventArgs);
            }
        }

        public bool IsNoahBoneConductionVisible
        {
            get { return _IsNoahBoneConductionVisible; }
            set
            {
                _IsNoahBoneConductionVisible = value;
                OnPropertyChanged(_IsNoahBoneConductionVisibleEventArgs);
            }
        }

        public bool IsInsituAirConductionVisible
        {
            get { return _IsInsituAirConductionVisible; }
            set
            {
                _IsInsituAirConductionVisible = value;
                OnPropertyChanged(_IsInsituAirConductionVisibleEventArgs);
            }
        }

        public bool IsOpenFittingRangeVisible
        {
            get { return _IsOpenFittingRangeVisible; }
            set
            {
                _IsOpenFittingRangeVisible = value;
                OnPropertyChanged(_IsOpenFittingRangeVisibleEventArgs);
            }
        }

        public bool IsClosedFittingRangeVisible
        {
            get { return _IsClosedFittingRangeVisible; }
            set
            {
                _IsClosedFittingRangeVisible = value;
                OnPropertyChanged(_IsClosedFittingRangeVisibleEventArgs);
            }
        }

        public bool IsSpeechBananaVisible
        {
            get { return _IsSpeechBananaVisible; }
            set
            {
                _IsSpeechBananaVisible = value;
                OnPropertyChanged(_IsSpeechBananaVisibleEventArgs);
            }
        }

        public bool IsNordic
        {
            get { return _IsNordic; }
            set
            {
                // Unlike the other flags, IsNordic notifies only when the value actually changes,
                // so setting it to its current value raises nothing.
                if (value != _IsNordic)
                {
                    _IsNordic = value;
                    OnPropertyChanged(_IsNordicEventArgs);
                }
            }
        }

        public bool IsPhonemesVisible
        {
            get { return _IsPhonemesVisible; }
            set
            {
                _IsPhonemesVisible = value;
                OnPropertyChanged(_IsPhonemesVisibleEventArgs);
            }
        }

        public bool IsSeverityOfLossVisible
        {
            get { return _IsSeverityOfLossVisible; }
            set
            {
                _IsSeverityOfLossVisible = value;
                OnPropertyChanged(_IsSeverityOfLossVisibleEventArgs);
            }
        }

        public bool IsFamiliarSoundsVisible
        {
            get { return _IsFamiliarSoundsVisible; }
            set
            {
                _IsFamiliarSoundsVisible = value;
                OnPropertyChanged(_IsFamiliarSoundsVisibleEventArgs);
            }
        }

        /// <summary>
        /// HasCorrectionCurves and HasNoahCurves are plain flags; nothing in this class sets them
        /// or checks them before loading.
        /// </summary>
        public bool HasCorrectionCurves
        {
            get { return _HasCorrectionCurves; }
            set
            {
                _HasCorrectionCurves = value;
                OnPropertyChanged(_HasCorrectionCurvesEventArgs);
            }
        }

        public bool HasNoahCurves
        {
            get { return _HasNoahCurves; }
            set
            {
                _HasNoahCurves = value;
                OnPropertyChanged(_HasNoahCurvesEventArgs);
            }
        }

        private void InitializeSeries()
        {
            // Enum.GetValues yields every SeriesNames member, giving one empty SeriesPoints per
            // member.
            foreach (SeriesNames name in Enum.GetValues(typeof(SeriesNames)))
            {
                _Series.Add(name.ToString(), new SeriesPoints());
            }
        }

        /// <summary>
        /// A null curve leaves the insitu correction series empty rather than keeping its old
        /// points.
        /// </summary>
        public void LoadInsituCorrectionCurve(SysCurve audiogramInsituCorrection)
        {
            LoadPointsFromCurveOrClear(Series[SeriesNames.InsituCorrection.ToString()], audiogramInsituCorrection);
        }

        /// <summary>
        /// Same pattern as the insitu loader, targeting the ACCorrection series.
        /// </summary>
        public void LoadAirConductionCorrectionCurve(SysCurve audiogramAirConductionCorrection)
        {
            LoadPointsFromCurveOrClear(Series[SeriesNames.ACCorrection.ToString()], audiogramAirConductionCorrection);
        }

        public void LoadUCLCorrectionCurve(SysCurve audiogramUCLCorrection)
        {
            LoadPointsFromCurveOrClear(Series[SeriesNames.UCLCorrection.ToString()], audiogramUCLCorrection);
        }

        /// <summary>
        /// Nothing is changed when the audiogram or its air-conduction curve is null, so the Noah
        /// series keep whatever they showed before. Bone conduction and loudness discomfort are
        /// reloaded only when their visibility flags are true at the time of the call; with a flag
        /// false, that series keeps its earlier points even if the audiogram changed.
        /// </summary>
        public void LoadNoahAudiogram(Audiogram noahAudiogram)
        {
            if (noahAudiogram == null) return;

            var AirConduction = noahAudiogram.AirConduction;
            if (AirConduction == null) return;

            LoadPointsFromCurveOrClear(Series[SeriesNames.NoahAirConduction.ToString()], AirConduction);

            if (IsNoahBoneConductionVisible)
                LoadPointsFromCurveOrClear(Series[SeriesNames.NoahBoneConduction.ToString()], noahAudiogram.BoneConduction);

            if (IsNoahUCLVisible)
                LoadPointsFromCurveOrClear(Series[SeriesNames.NoahLoudnessDiscomfortLevel.ToString()], noahAudiogram.LoudnessDiscomfort);
        }


        /// <summary>
        /// Clears first so that a null curve ends with an empty series; a null target is skipped
        /// without error. Routing through here keeps LoadPointsFromCurve's null checks from
        /// throwing.
        /// </summary>
        private void LoadPointsFromCurveOrClear(SeriesPoints pointsToLoadInto, SysCurve curveToLoad)
        {
            if (pointsToLoadInto != null) pointsToLoadInto.Clear();

            if (pointsToLoadInto != null && curveToLoad != null) 
                LoadPointsFromCurve(pointsToLoadInto, curveToLoad);
        }

        /// <summary>
        /// Overridable conversion of a whole curve; it throws on null arguments and clears again so
        /// direct callers from subclasses also start from an empty list. Points are added in the
        /// order of AssignedFrequencies, each looked up in Pairs and converted by
        /// SeriesPointFromCurvePoint.
        /// </summary>
        protected virtual void LoadPointsFromCurve(SeriesPoints points, SysCurve curve)
        {
            if (points == null) throw new ArgumentNullException("points");
            if (curve == null) throw new ArgumentNullException("curve");

            points.Clear();
            foreach (var freq in curve.AssignedFrequencies)
            {
                var curvePoint = curve.Pairs[freq];

                var seriesPoint = SeriesPointFromCurvePoint(curvePoint);
                points.Add(seriesPoint);
            }
        }

        /// <summary>
        /// Frequency becomes the x value and Intensity the level; the masked and no-response flags
        /// are carried over unchanged. Overriding this changes the mapping for every loader, since
        /// LoadPointsFromCurve calls it once per point.
        /// </summary>
        protected virtual SeriesPoint SeriesPointFromCurvePoint(SysCurvePoint curvePoint)
        {
            if (curvePoint == null) throw new ArgumentNullException("curvePoint");

            var freq = curvePoint.Frequency;
            var level = curvePoint.Intensity;

            var seriesPoint = new SeriesPoint(freq, level)
            {
                IsMasked = curvePoint.IsMasked,
                IsNoResponse = curvePoint.IsNoResponse
            };
            return seriesPoint;
        }

        /// <summary>
        /// Loads the five measured series from one audiogram; each absent curve empties its series.
        /// A null audiogram changes nothing, so all five keep their previous points. Correction and
        /// Noah series are not touched here.
        /// </summary>
        public void LoadCurvesIntoSeries(Audiogram audiogram)
        {
            if (audiogram != null)
            {
                LoadPointsFromCurveOrClear(Series[SeriesNames.AirConduction.ToString()], audiogram.AirConduction);

                LoadPointsFromCurveOrClear(Series[SeriesNames.BoneConduction.ToString()], audiogram.BoneConduction);

                // In-situ air conduction and both loudness discomfort curves come from Audiogram
                // helper methods rather than properties.
                LoadPointsFromCurveOrClear(Series[SeriesNames.InsituAirConduction.ToString()], audiogram.GetInSituACCurve());

                LoadPointsFromCurveOrClear(Series[SeriesNames.LoudnessDiscomfortLevel.ToString()], audiogram.GetConventionalLDLCurve());

                LoadPointsFromCurveOrClear(Series[SeriesNames.InsituLoudnessDiscomfortLevel.ToString()], audiogram.GetInSituLDLCurve());
            }
        }

        /// <summary>
        /// Replaces the whole collection and raises OpenFittingRangeSeries through the property
        /// setter.
        /// </summary>
        public void LoadOpenFittingRange(IEnumerable<FittingRangeValue> fittingRangeValues)
        {
            OpenFittingRangeSeries = BuildFittingRangeCollection(fittingRangeValues);
        }

        /// <summary>
        /// Builds a closed outline for a filled band: minima in input order, then maxima in reverse
        /// order, so the path runs along the bottom and back along the top. For example, (250 Hz,
        /// min 10, max 40) and (1000 Hz, min 20, max 60) give (250,10), (1000,20), (1000,60),
        /// (250,40). A null input yields an empty collection.
        /// </summary>
        private PointCollection BuildFittingRangeCollection(IEnumerable<FittingRangeValue> fittingRangeValues)
        {
            if (fittingRangeValues == null)
                return new PointCollection();

            // Copied into a list so the input is enumerated once and Reverse affects only this
            // copy, not the caller's sequence.
            List<FittingRangeValue> values = new List<FittingRangeValue>(fittingRangeValues);
            PointCollection data = new PointCollection();

            foreach (var value in values)
            {
                data.Add(new Point(value.Frequency, value.MinValue));
            }

            values.Reverse();

            foreach (var value in values)
            {
                data.Add(new Point(value.Frequency, value.MaxValue));
            }

            return data;
        }

        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Raised synchronously on the calling thread with the cached argument objects; with no
        /// subscribers it does nothing.
        /// </summary>
        protected void OnPropertyChanged(PropertyChangedEventArgs eventArgs)
        {
            if (PropertyChanged != null)
                PropertyChanged.Invoke(this, eventArgs);
        }

        /// <summary>
        /// Counterpart of LoadOpenFittingRange, using the same outline builder.
        /// </summary>
        public void LoadClosedFittingRange(IEnumerable<FittingRangeValue> fittingRangeValues)
        {
            ClosedFittingRangeSeries = BuildFittingRangeCollection(fittingRangeValues);
        }
    }
}
