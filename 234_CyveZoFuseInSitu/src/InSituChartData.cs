/*
 * Holds the state behind an in situ chart as bindable properties: the editable in situ air
 * conduction and UCL series, the read-only conventional, MPO and noise floor series, two text
 * entry grids, and the crosshair readout. Curves come in from an audiogram or SysCurve through
 * LoadPointsFromCurve, which refills the existing series objects in place. The user then edits
 * them through MarkResponsePoint, MarkNoResponsePoint, RemovePoint or MergeWithAirConduction, and
 * they go back out as new SysCurve objects through CurveFromSeries. Snapshot copies of the two in
 * situ series support change detection through UpdateReferences and HasDataChanged. The
 * constructor must build the text grids before Init, because Init sets CurrentSeries, and that
 * setter writes into them.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Data;
using CyveZo.Fuse.Charting;
using CyveZo.Fuse.Common;
using CyveZo.Fuse.Domain.Interfaces;
using CyveZo.Fuse.DomainSupport;
using CyveZo.Fuse.Library.StringService;

namespace CyveZo.Fuse.InSitu
{
    /// <summary>
    /// Class representing all data needed to display and save InSitu data in the IQ chart.
    /// </summary>
    public class InSituChartData : INotifyPropertyChanged
    {
        #region Private members
        /// <summary>
        /// Supplies the Nordic market flag read once in Init.
        /// </summary>
        private readonly ISession _Session;
        /// <summary>
        /// Looks up the localized format strings for the crosshair and disabled-cell tooltips.
        /// </summary>
        private readonly IStringServiceManager _StrSvcMgr;

        /// <summary>
        /// Stays false until LoadCurvesFromAudiogram runs. Until then CurveFromSeries returns null,
        /// so every Get...Curve method returns null.
        /// </summary>
        private bool _CurvesLoadedFromAudiogram;
        private bool _IsNordic;
        private bool _IsEnabled;
        private bool _IsTextEntryEnabled;
        /// <summary>
        /// Text entry grid bound to CurrentSeries. The constructor replaces it once, and it is
        /// never replaced after that.
        /// </summary>
        private TextPoints _TextPoints;
        /// <summary>
        /// Text entry grid bound to the conventional series that matches CurrentSeries:
        /// ConventionalAC when air conduction is current, ConventionalUCL otherwise.
        /// </summary>
        private TextPoints _ConventionalTextPoints;
        private bool _ShowExtendedRange;

        /// <summary>
        /// Eleven frequency columns shown in both text grids.
        /// </summary>
        private readonly double[] _TextFrequencies = new[] { 125d, 250d, 500d, 750d, 1000d, 1500d, 2000d, 3000d, 4000d, 6000d, 8000d };
        /// <summary>
        /// The four columns among _TextFrequencies that are passed to TextPoints as inter-octave
        /// frequencies.
        /// </summary>
        private readonly double[] _InterOctaves = new[] { 750d, 1500d, 3000d, 6000d };

        /// <summary>
        /// Null until Init assigns AirConduction. After that it always refers to either
        /// AirConduction or UCL, unless a caller assigns some other series.
        /// </summary>
        private SeriesPoints _CurrentSeries;
        private bool _CurrentSeriesIsAirConduction;

        /// <summary>
        /// Snapshot of AirConduction used only by HasDataChanged and
        /// GetAirconductionReferenceCurve. It is filled on load and by UpdateReferences, never by
        /// the edit methods.
        /// </summary>
        private readonly SeriesPoints _ACReference = new SeriesPoints();
        private readonly SeriesPoints _UCLReference = new SeriesPoints();

        /// <summary>
        /// Effects for the two conventional series (AC, UCL) and the two in situ series (IAC,
        /// IUCL). CreateDesaturationEffects creates them, and Dispose clears and nulls them.
        /// </summary>
        private DesaturationEffect _DesaturationEffectAC;
        private DesaturationEffect _DesaturationEffectUCL;
        private DesaturationEffect _DesaturationEffectIAC;
        private DesaturationEffect _DesaturationEffectIUCL;
        /// <summary>
        /// Frequencies that SetTextEntryRestrictions leaves enabled. Of the text columns, 125 and
        /// 250 are not in this default list, so those cells get disabled.
        /// </summary>
        private double[] _TestableFrequencies = new[] { 500d, 750d, 1000d, 1500d, 2000d, 3000d, 4000d, 6000d, 8000d };

        private Visibility _CrosshairsVisibility = Visibility.Collapsed;
        private string _CrosshairsTooltip = string.Empty;
        /// <summary>
        /// Start as NaN, so the first tooltip is formatted from two NaN values until the chart sets
        /// real coordinates.
        /// </summary>
        private double _CurrentX = double.NaN;
        private double _CurrentY = double.NaN;

        /// <summary>
        /// The series objects are created once and refilled in place, so bindings and desaturation
        /// effects that hold these instances stay valid across loads.
        /// </summary>
        private SeriesPoints _AirConduction = new SeriesPoints();
        private SeriesPoints _UCL = new SeriesPoints();
        private SeriesPoints _ConventionalAC = new SeriesPoints();
        private SeriesPoints _ConventionalUCL = new SeriesPoints();
        private SeriesPoints _NoiseFloor = new SeriesPoints();
        private SeriesPoints _MPO = new SeriesPoints();
        #endregion
        #region Constructors
        /// <summary>
        /// Both arguments are required, because Init and every tooltip update dereference them.
        /// </summary>
        public InSituChartData(ISession session, IStringServiceManager strSvcMgr)
        {
            if (session == null)
                throw new ArgumentNullException("session");
            if (strSvcMgr == null)
                throw new ArgumentNullException("strSvcMgr");

            _Session = session;
            _StrSvcMgr = strSvcMgr;
            // The text grids are created before Init, because the CurrentSeries setter writes into
            // TextPoints and ConventionalTextPoints.
            TextPoints = new TextPoints(_TextFrequencies, _InterOctaves);
            ConventionalTextPoints = new TextPoints(_TextFrequencies, _InterOctaves);
            Init();
        }
        #endregion
        #region Public Properties
        /// <summary>
        /// Set only from the session in Init. It has no effect on any other logic here.
        /// </summary>
        public bool IsNordic
        {
            get { return _IsNordic; }
            private set
            {
                _IsNordic = value;
                OnPropertyChanged(_IsNordicEventArgs);
            }
        }
        
        public bool IsEnabled
        {
            get { return _IsEnabled; }
            set
            {
                _IsEnabled = value;
                OnPropertyChanged(_IsEnabledEventArgs);
            }
        }

        public bool IsTextEntryEnabled
        {
            get { return _IsTextEntryEnabled; }
            set
            {
                _IsTextEntryEnabled = value;
                OnPropertyChanged(_IsTextEntryEnabledEventArgs);
            }
        }

        public TextPoints TextPoints
        {
            get { return _TextPoints; }
            private set
            {
                _TextPoints = value;
                OnPropertyChanged(_TextPointsEventArgs);
            }
        }
        
        public TextPoints ConventionalTextPoints
        {
            get { return _ConventionalTextPoints; }
            private set
            {
                _ConventionalTextPoints = value;
                OnPropertyChanged(_ConventionalTextPointsEventArgs);
            }
        }

        /// <summary>
        /// Replacing the array takes effect only at the next SetTextEntryRestrictions call. Cells
        /// already enabled or disabled keep their state until then.
        /// </summary>
        public double[] TestableFrequencies
        {
            get { return _TestableFrequencies; }
            set
            {
                _TestableFrequencies = value;
                OnPropertyChanged(_TestableFrequenciesEventArgs);
            }
        }

        public bool ShowExtendedRange
        {
            get { return _ShowExtendedRange; }
            set
            {
                _ShowExtendedRange = value;
                OnPropertyChanged(_ShowExtendedRangeEventArgs);
            }
        }

        public Visibility CrosshairsVisibility
        {
            get { return _CrosshairsVisibility; }
            set
            {
                _CrosshairsVisibility = value;
                OnPropertyChanged(_CrosshairsVisibilityEventArgs);
            }
        }

        public string CrosshairsTooltip
        {
            get { return _CrosshairsTooltip; }
            private set
            {
                _CrosshairsTooltip = value;
                OnPropertyChanged(_CrosshairsTooltipEventArgs);
            }
        }

        /// <summary>
        /// The tooltip is rebuilt before the CurrentX notification. Listeners to CurrentX therefore
        /// already see the matching CrosshairsTooltip, which raised its own notification first.
        /// </summary>
        public double CurrentX
        {
            get { return _CurrentX; }
            set
            {
                _CurrentX = value;
                UpdateCrosshairsTooltip();
                OnPropertyChanged(_CurrentXEventArgs);
            }
        }

        /// <summary>
        /// Same order as CurrentX: tooltip first, then the CurrentY notification.
        /// </summary>
        public double CurrentY
        {
            get { return _CurrentY; }
            set
            {
                _CurrentY = value;
                UpdateCrosshairsTooltip();
                OnPropertyChanged(_CurrentYEventArgs);
            }
        }

        public SeriesPoints AirConduction
        {
            get { return _AirConduction; }
            private set
            {
                _AirConduction = value;
                OnPropertyChanged(_AirConductionEventArgs);
            }
        }

        public SeriesPoints UCL
        {
            get { return _UCL; }
            private set
            {
                _UCL = value;
                OnPropertyChanged(_UCLEventArgs);
            }
        }

        public SeriesPoints ConventionalAC
        {
            get { return _ConventionalAC; }
            private set
            {
                _ConventionalAC = value;
                OnPropertyChanged(_ConventionalACEventArgs);
            }
        }

        public SeriesPoints ConventionalUCL
        {
            get { return _ConventionalUCL; }
            private set
            {
                _ConventionalUCL = value;
                OnPropertyChanged(_ConventionalUCLEventArgs);
            }
        }

        public SeriesPoints NoiseFloor
        {
            get { return _NoiseFloor; }
            private set
            {
                _NoiseFloor = value;
                OnPropertyChanged(_NoiseFloorEventArgs);
            }
        }

        public SeriesPoints MPO
        {
            get { return _MPO; }
            private set
            {
                _MPO = value;
                OnPropertyChanged(_MPOEventArgs);
            }
        }

        /// <summary>
        /// Switches which series is edited and highlighted. The new value is dereferenced, so it
        /// must not be null. Assigning the series that is already current does nothing and raises
        /// no notification.
        /// </summary>
        public SeriesPoints CurrentSeries
        {
            get { return _CurrentSeries; }
            set
            {
                // Both in situ series are dimmed first, and then only the new one is brightened.
                // Whichever of the two is not current therefore ends at Dim (0.75) and the current
                // one at Bright (2).
                if (value != _CurrentSeries)
                {
                    // dim current series
                    AirConduction.DesaturationFactor = SaturationLevel.Dim;
                    UCL.DesaturationFactor = SaturationLevel.Dim;

                    // set new current series
                    _CurrentSeries = value;
                    _CurrentSeries.DesaturationFactor = SaturationLevel.Bright;

                    // Rebinds the existing grids rather than replacing them, so TextPoints and
                    // ConventionalTextPoints raise no change notification here.
                    TextPoints.SeriesPoints = value;
                    // Any series other than AirConduction pairs with ConventionalUCL. For example,
                    // assigning UCL shows ConventionalUCL in the conventional grid.
                    ConventionalTextPoints.SeriesPoints = value.Equals(AirConduction) ? ConventionalAC : ConventionalUCL;
                    CurrentSeriesIsAirConduction = value.Equals(AirConduction);

                    OnPropertyChanged(_CurrentSeriesEventArgs);
                }
            }
        }

        /// <summary>
        /// Derived only inside the CurrentSeries setter, and stays in step with it.
        /// </summary>
        public bool CurrentSeriesIsAirConduction
        {
            get { return _CurrentSeriesIsAirConduction; }
            private set
            {
                _CurrentSeriesIsAirConduction = value;
                OnPropertyChanged(_CurrentSeriesIsAirConductionEventArgs);
            }
        }

        /// <summary>
        /// Effect for the conventional AC series. It is null after Dispose.
        /// </summary>
        public DesaturationEffect DesaturationEffectAC
        {
            get { return _DesaturationEffectAC; }
            private set
            {
                _DesaturationEffectAC = value;
                OnPropertyChanged(_DesaturationEffectACEventArgs);
            }
        }

        /// <summary>
        /// Represents the effect representing the conventional UCL
        /// </summary>
        public DesaturationEffect DesaturationEffectUCL
        {
            get { return _DesaturationEffectUCL; }
            private set
            {
                _DesaturationEffectUCL = value;
                OnPropertyChanged(_DesaturationEffectUCLEventArgs);
            }
        }

        /// <summary>
        /// Effects for the in situ series. Their factor follows the DesaturationFactor that the
        /// CurrentSeries setter sets on AirConduction and UCL.
        /// </summary>
        public DesaturationEffect DesaturationEffectIAC
        {
            get { return _DesaturationEffectIAC; }
            private set
            {
                _DesaturationEffectIAC = value;
                OnPropertyChanged(_DesaturationEffectIACEventArgs);
            }
        }

        public DesaturationEffect DesaturationEffectIUCL
        {
            get { return _DesaturationEffectIUCL; }
            private set
            {
                _DesaturationEffectIUCL = value;
                OnPropertyChanged(_DesaturationEffectIUCLEventArgs);
            }
        }
        #endregion

        #region Public methods
        /// <summary>
        /// Loads series from the audiogram for both air conduction and UCL series
        /// </summary>
        /// <param name="audiogram">Audiogram containing the InSitu curve</param>
        public void LoadCurvesFromAudiogram(Audiogram audiogram)
        {
            if (audiogram == null)
                throw new ArgumentNullException("audiogram");

            // Any of the four curves may be null. A null curve leaves the matching series exactly
            // as it was, including any points loaded earlier.
            SysCurve airConductionCurve = audiogram.GetInSituACCurve();
            SysCurve conventionalACCurve = audiogram.GetConventionalACCurve();

            SysCurve uclCurve = audiogram.GetInSituLDLCurve();
            SysCurve conventionalUCLCurve = audiogram.GetConventionalLDLCurve();

            // The in situ curves also fill their reference snapshots, so HasDataChanged reports
            // false right after a load.
            if (airConductionCurve != null)
            {
                LoadPointsFromCurve(AirConduction, airConductionCurve);
                LoadPointsFromCurve(_ACReference, airConductionCurve);
            }

            if (uclCurve != null)
            {
                LoadPointsFromCurve(UCL, uclCurve);
                LoadPointsFromCurve(_UCLReference, uclCurve);
            }

            // Conventional curves have no reference copy, because they are never checked for
            // changes.
            if (conventionalACCurve != null)
            {
                LoadPointsFromCurve(ConventionalAC, conventionalACCurve);
            }

            if (conventionalUCLCurve != null)
            {
                LoadPointsFromCurve(ConventionalUCL, conventionalUCLCurve);
            }

            // Set even when all four curves were null, which lets CurveFromSeries return empty
            // curves.
            _CurvesLoadedFromAudiogram = true;
        }

        /// <summary>
        /// Replaces MPO with the curve's points, then pads both ends of the chart range flat. For
        /// example, points (250, 90) and (8000, 110) gain (100, 90) and (10000, 110). An empty
        /// curve gets no padding.
        /// </summary>
        public void LoadMPO(SysCurve curve)
        {
            if (curve == null)
                throw new ArgumentNullException("curve");

            LoadPointsFromCurve(MPO, curve);

            // The padding point copies the Y of the lowest-frequency point. It is added only when
            // no point sits exactly at MinFreq.
            if (!MPO.Any(p => p.X == ChartConstants.MinFreq))
            {
                SeriesPoint first = MPO.OrderBy(p => p.X).FirstOrDefault();
                if (first != null)
                {
                    MPO.Add(new SeriesPoint(ChartConstants.MinFreq, first.Y));
                }
            }

            if (!MPO.Any(p => p.X == ChartConstants.MaxFreq))
            {
                SeriesPoint last = MPO.OrderBy(p => p.X).LastOrDefault();
                if (last != null)
                {
                    MPO.Add(new SeriesPoint(ChartConstants.MaxFreq, last.Y));
                }
            }
        }

        /// <summary>
        /// Same reload and flat end padding as LoadMPO, applied to NoiseFloor.
        /// </summary>
        public void LoadNoiseFloor(SysCurve curve)
        {
            if (curve == null)
                throw new ArgumentNullException("curve");

            LoadPointsFromCurve(NoiseFloor, curve);
            if (!NoiseFloor.Any(p => p.X == ChartConstants.MinFreq))
            {
                SeriesPoint first = NoiseFloor.OrderBy(p => p.X).FirstOrDefault();
                if (first != null)
                {
                    NoiseFloor.Add(new SeriesPoint(ChartConstants.MinFreq, first.Y));
                }
            }

            if (!NoiseFloor.Any(p => p.X == ChartConstants.MaxFreq))
            {
                SeriesPoint last = NoiseFloor.OrderBy(p => p.X).LastOrDefault();
                if (last != null)
                {
                    NoiseFloor.Add(new SeriesPoint(ChartConstants.MaxFreq, last.Y));
                }
            }
        }
        
        /// <summary>
        /// Marks a point as no response
        /// </summary>
        /// <param name="series">Series to which the point belongs</param>
        /// <param name="x">x-coordinate of the point</param>
        /// <param name="y">y-coordinate of the point</param>
        /// <returns>The affected SeriesPoint instance</returns>
        public SeriesPoint MarkNoResponsePoint(SeriesPoints series, double x, double y)
        {
            // Builds on MarkResponsePoint, so the same NaN rule applies. The flag is set after the
            // point has been added to the series.
            SeriesPoint point = MarkResponsePoint(series, x, y);
            if (point != null)
                point.IsNoResponse = true;
            return point;
        }

        /// <summary>
        /// Marks a point as a response point
        /// </summary>
        /// <param name="series">Series to which the point belongs</param>
        /// <param name="x">x-coordinate of the point</param>
        /// <param name="y">y-coordinate of the point</param>
        /// <returns>The affected SeriesPoint instance</returns>
        public SeriesPoint MarkResponsePoint(SeriesPoints series, double x, double y)
        {
            if (series == null)
                throw new ArgumentNullException("series");

            SeriesPoint result = null;
            // A NaN x or y leaves the series unchanged, and the method returns null.
            if (!x.IsNaN() && !y.IsNaN())
            {
                SeriesPoint newPoint = new SeriesPoint(x, y);
                // The series keeps at most one point per exact X value. An existing point is
                // replaced with a new instance, which drops its no-response and masked flags. The
                // new point goes to the end of the collection.
                SeriesPoint existingPoint = series.FirstOrDefault(p => p.X == x);
                if (existingPoint == null)
                {
                    series.Add(newPoint);
                }
                else
                {
                    series.Remove(existingPoint);
                    series.Add(newPoint);
                }

                result = newPoint;
            }

            return result;
        }

        /// <summary>
        /// Removes a point from a series
        /// </summary>
        /// <param name="series">The series to which the point belongs</param>
        /// <param name="x">x-coordinate of the point</param>
        public void RemovePoint(SeriesPoints series, double x)
        {
            if (series == null)
                throw new ArgumentNullException("series");

            // A NaN x is ignored, and an x with no exact match is not an error. Only the first
            // matching point is removed.
            if (!x.IsNaN())
            {
                SeriesPoint point = series.FirstOrDefault(p => p.X == x);
                if (point == null)
                    return;

                series.Remove(point);
            }
        }

        /// <summary>
        /// Updates reference data. To be used for detecting changes e.g. before saving
        /// </summary>
        public void UpdateReferences()
        {
            // Snapshots the current in situ series, so later edits show up in HasDataChanged.
            // Conventional, MPO and noise floor series are not tracked.
            UpdateReference(AirConduction, _ACReference);
            UpdateReference(UCL, _UCLReference);
        }

        /// <summary>
        /// Determines if the data has been changed since the references were last updated
        /// </summary>
        /// <returns>True if changed</returns>
        public bool HasDataChanged()
        {
            // Both series are always compared. The result is true if either differs from its
            // snapshot.
            bool acChanged = HasSeriesChanged(AirConduction, _ACReference);
            bool uclChanged = HasSeriesChanged(UCL, _UCLReference);

            return (acChanged || uclChanged);
        }

        /// <summary>
        /// Retrieves air conduction curve from the chart for persistence
        /// </summary>
        /// <returns>New air conduction curve</returns>
        public SysCurve GetAirconductionCurve()
        {
            // Returns null until LoadCurvesFromAudiogram has run. Otherwise it returns a new curve
            // typed as air conduction.
            SysCurve curve = CurveFromSeries(AirConduction);
            if (curve != null)
                curve.Type = CurveTypes.AirConduction;
            
            return curve;
        }

        /// <summary>
        /// Retrieves air conduction reference curve from the chart for persistence
        /// </summary>
        /// <returns>New air conduction reference curve</returns>
        public SysCurve GetAirconductionReferenceCurve()
        {
            // Built from the snapshot, so it holds the state as of the last load or
            // UpdateReferences, not the current edits.
            SysCurve curve = CurveFromSeries(_ACReference);
            if (curve != null)
                curve.Type = CurveTypes.AirConduction;

            return curve;
        }

        /// <summary>
        /// Retrieves UCL curve from the chart for persistence
        /// </summary>
        /// <returns>New UCL curve</returns>
        public SysCurve GetUCLCurve()
        {
            // Typed as InSituUCL. Like the other getters, it returns null before the first
            // audiogram load.
            SysCurve curve = CurveFromSeries(UCL);
            if (curve != null)
                curve.Type = CurveTypes.InSituUCL;

            return curve;
        }

        /// <summary>
        /// Retrieves UCL reference curve from the chart for persistence
        /// </summary>
        /// <returns>New UCL reference curve</returns>
        public SysCurve GetUCLReferenceCurve()
        {
            SysCurve curve = CurveFromSeries(_UCLReference);
            if (curve != null)
                curve.Type = CurveTypes.InSituUCL;

            return curve;
        }

       /// <summary>
       /// Sets text entry restrictions on text points based on what's allowed for the program
       /// </summary>
        public void SetTextEntryRestrictions(IInSituCommunication program)
        {
            // A null program, or a program missing either amplitude curve, leaves every text
            // cell's enabled state and limits untouched.
            if (program == null)
                return;

            SysCurve maxToneAmplitude = program.MaxToneAmplitude;
            SysCurve minToneAmplitude = program.MinToneAmplitude;

            if (maxToneAmplitude == null || minToneAmplitude == null)
            {
                return;
            }

            // first - find testable frequencies and update tooltip
            foreach (TextPoint pt in TextPoints)
            {
                // Cells whose X text does not parse as a double are skipped, and they keep their
                // previous enabled state.
                double freq = Double.NaN;
                if (Double.TryParse(pt.X, out freq))
                {
                    // Uses exact equality. For example, 125 is not in the default list, so its
                    // cell is disabled and gets the disabled tooltip, while 500 is enabled.
                    double found = TestableFrequencies.FirstOrDefault(p => p == freq);
                    if (0.0 == found) // 0 is the double that's returned if the item isn't found in the array
                    {
                        pt.IsEnabled = false;
                        UpdateDisabledTextPointTooltip(pt);
                    }
                    else
                    {
                        pt.IsEnabled = true;
                    }
                }
            }

            // Then - set min/max intensities
            foreach (TextPoint pt in TextPoints.Where(p=>p.IsEnabled))
            {
                // This pass runs after the enable pass, so limits are set only on cells that are
                // testable now.
                double freq = Double.NaN;
                if (Double.TryParse(pt.X, out freq))
                {
                    // Limits are read from the program's curves at the cell's frequency, so each
                    // enabled frequency must be valid for their indexers.
                    double min = minToneAmplitude[freq];
                    double max = maxToneAmplitude[freq];
                    pt.Minimum = min;
                    pt.Maximum = max;
                }
            }
        }

        /// <summary>
        /// Gets the intensity of a response (not no-response) marked point at a given frequency
        /// </summary>
        /// <param name="frequency">Frequency to test</param>
        /// <returns>Marked intensity or NaN</returns>
        public double GetMarkedIntensity(double frequency)
        {
            // Looks only at AirConduction and needs an exact frequency match. A missing point or a
            // no-response point gives NaN.
            SeriesPoint pt = AirConduction.FirstOrDefault(p => p.X == frequency);
            if (pt != null && !pt.IsNoResponse)
            {
                return pt.Y;
            }
      
            return Double.NaN;
        }

        /// <summary>
        /// Clears each effect's bindings and nulls it through its property, so bound views get a
        /// notification and drop the effect. Calling it a second time does nothing.
        /// </summary>
        public void Dispose()
        {
            if (DesaturationEffectAC != null)
            {
                BindingOperations.ClearAllBindings(DesaturationEffectAC);
                DesaturationEffectAC = null;
            }
            if (DesaturationEffectUCL != null)
            {
                BindingOperations.ClearAllBindings(DesaturationEffectUCL);
                DesaturationEffectUCL = null;
            }
            if (DesaturationEffectIAC != null)
            {
                BindingOperations.ClearAllBindings(DesaturationEffectIAC);
                DesaturationEffectIAC = null;
            }
            if (DesaturationEffectIUCL != null)
            {
                BindingOperations.ClearAllBindings(DesaturationEffectIUCL);
                DesaturationEffectIUCL = null;
            }
        }
        #endregion
        #region Private methods
        /// <summary>
        /// Runs once from the constructor, after the text grids exist.
        /// </summary>
        private void Init()
        {
            // CurrentSeries is null at this point, so the setter always runs. It dims UCL,
            // brightens AirConduction and binds the grids.
            CurrentSeries = AirConduction;
            // Read once here and not refreshed later.
            IsNordic = _Session.IsNordicMarket;

            UpdateCrosshairsTooltip();
            // Must run after the CurrentSeries assignment above. Each effect starts from the series
            // factor as it stands at this call, so the effects start at 2 for IAC (air conduction
            // is current) and 0.75 for IUCL.
            CreateDesaturationEffects();
        }

        /// <summary>
        /// Creates the four effects and binds each effect's Factor before exposing it through its
        /// property.
        /// </summary>
        private void CreateDesaturationEffects()
        {
            DesaturationEffect ebwEffectAC = new DesaturationEffect();
            // This binding has no path, so its source is the factor's value read here. The IAC and
            // IUCL bindings below instead go through the DesaturationFactor path on their series
            // instances.
            Binding ebwBindingAC = new Binding { Source = ConventionalAC.DesaturationFactor };
            BindingOperations.SetBinding(ebwEffectAC, DesaturationEffect.FactorProperty, ebwBindingAC);
            DesaturationEffectAC = ebwEffectAC;

            DesaturationEffect ebwEffectUCL = new DesaturationEffect();
            Binding ebwBindingUCL = new Binding { Source = ConventionalUCL.DesaturationFactor };
            BindingOperations.SetBinding(ebwEffectUCL, DesaturationEffect.FactorProperty, ebwBindingUCL);
            DesaturationEffectUCL = ebwEffectUCL;

            DesaturationEffect ebwEffectIAC = new DesaturationEffect();
            // Bound to this particular AirConduction instance. This is one reason every load
            // refills that instance rather than assigning a new one.
            Binding ebwBindingIAC = new Binding("DesaturationFactor") { Source = AirConduction };
            BindingOperations.SetBinding(ebwEffectIAC, DesaturationEffect.FactorProperty, ebwBindingIAC);
            DesaturationEffectIAC = ebwEffectIAC;

            DesaturationEffect ebwEffectIUCL = new DesaturationEffect();
            Binding ebwBindingIUCL = new Binding("DesaturationFactor") { Source = UCL };
            BindingOperations.SetBinding(ebwEffectIUCL, DesaturationEffect.FactorProperty, ebwBindingIUCL);
            DesaturationEffectIUCL = ebwEffectIUCL;
        }

        /// <summary>
        /// Called on every CurrentX or CurrentY change and once from Init. If the string service
        /// returns null, the previous tooltip text stays.
        /// </summary>
        private void UpdateCrosshairsTooltip()
        {
            ObjectName name = _StrSvcMgr.GetString(LocalStrings.CrosshairsTooltip);
            if (name != null)
            {
                // The format string receives Y as argument 0 and X as argument 1.
                CrosshairsTooltip = String.Format(name.StringValue, CurrentY, CurrentX);
            }
        }

        /// <summary>
        /// In the shown code it is called only for disabled cells, which therefore get the
        /// localized text.
        /// </summary>
        private void UpdateDisabledTextPointTooltip(TextPoint textPoint)
        {
            if (textPoint == null)
                return;

            ObjectName name = _StrSvcMgr.GetString(LocalStrings.DisabledTextPointTooltip);
            if (name != null)
            {
                // A cell that is enabled at call time gets an empty tooltip instead.
                textPoint.ToolTip = !textPoint.IsEnabled ? name.StringValue : String.Empty;
            }
        }

        /// <summary>
        /// Clears the series before filling it, so the result holds only the curve's points and
        /// nothing from before. Both arguments are required.
        /// </summary>
        private void LoadPointsFromCurve(SeriesPoints points, SysCurve curve)
        {
            if (points == null)
                throw new ArgumentNullException("points");

            if (curve == null)
                throw new ArgumentNullException("curve");

            points.Clear();
            // One point is added per assigned frequency, in the curve's own order. Each point is
            // looked up in Pairs under that frequency.
            foreach (double frequency in curve.AssignedFrequencies)
            {
                SysCurvePoint pt = curve.Pairs[frequency];
                SeriesPoint sp = SeriesPointFromCurvePoint(pt);
                points.Add(sp);
            }
        }

        /// <summary>
        /// Copies frequency, intensity and both the masked and no-response flags.
        /// </summary>
        private SeriesPoint SeriesPointFromCurvePoint(SysCurvePoint curvePoint)
        {
            if (curvePoint == null)
                throw new ArgumentNullException("curvePoint");

            double x = curvePoint.Frequency;
            double y = curvePoint.Intensity;
            bool isNoResponse = curvePoint.IsNoResponse;
            bool isMasked = curvePoint.IsMasked;

            return new SeriesPoint(x, y) {IsMasked = isMasked, IsNoResponse = isNoResponse};
        }

        /// <summary>
        /// Copies X, Y and the no-response flag into new points, so later edits to the series do
        /// not change the snapshot. The masked flag is not copied.
        /// </summary>
        private void UpdateReference(SeriesPoints series, SeriesPoints reference)
        {
            if (series == null)
                throw new ArgumentNullException("series");

            if (reference == null)
                throw new ArgumentNullException("reference");

            // The snapshot is cleared first, so it ends up with exactly the series' current
            // points.
            reference.Clear();
            foreach (SeriesPoint pt in series)
            {
                SeriesPoint clone = new SeriesPoint(pt.X, pt.Y) { IsNoResponse = pt.IsNoResponse };
                reference.Add(clone);
            }
        }

        /// <summary>
        /// Compares a series with its snapshot on count, then per exact X on Y and the no-response
        /// flag. For example, series {(500,40),(1000,45)} against snapshot {(500,40),(1000,50)}
        /// returns true at 1000.
        /// </summary>
        private bool HasSeriesChanged(SeriesPoints series, SeriesPoints reference)
        {
            if (series == null)
                throw new ArgumentNullException("series");

            if (reference == null)
                throw new ArgumentNullException("reference");

            // Adding or removing a point is caught here, before any points are compared.
            if (series.Count != reference.Count)
                return true;

            bool changed = false;
            foreach(SeriesPoint pt in series)
            {
                double x = pt.X;
                double y = pt.Y;

                // Points with a NaN coordinate are not compared, although they still count toward
                // the count check.
                if (x.IsNaN() || y.IsNaN())
                    continue;

                SeriesPoint existingPoint = reference.FirstOrDefault(p => p.X == x);
                if (existingPoint != null)
                {
                    // Masked state is not compared, so toggling only IsMasked counts as no change.
                    if( existingPoint.Y != y || existingPoint.IsNoResponse != pt.IsNoResponse)
                    {
                        changed = true;
                        break;
                    }
                }
                else
                {
                    changed = true;
                    break;
                }
            }

            return changed;
        }

        /// <summary>
        /// Builds a new curve keyed by frequency, one pair per point, in series order.
        /// </summary>
        private SysCurve CurveFromSeries(SeriesPoints series)
        {
            if (series == null)
                throw new ArgumentNullException("series");

            // Returns null when no audiogram has been loaded, even if the series contains points.
            if (!_CurvesLoadedFromAudiogram)
                return null;

            SysCurve curve = new SysCurve();
            foreach(SeriesPoint point in series)
            {
                double x = point.X;
                if (x.IsNaN())
                    continue;

                SysCurvePoint curvePoint = PointFromSeriesPoint(point);
                // Each point is keyed by its X. The edit methods keep at most one point per X
                // value.
                curve.Pairs.Add(x, curvePoint);
            }

            return curve;
        }

        /// <summary>
        /// Creates the newly persisted version of a SeriesPoint (SysCurvePoint)
        /// </summary>
        /// <param name="sp">SeriesPoint to convert to SysCurvePoint</param>
        /// <returns>New SysCurvePoint</returns>
        private SysCurvePoint PointFromSeriesPoint(SeriesPoint sp)
        {
            if (sp == null)
                throw new ArgumentNullException("sp");

            double frequency = sp.X;
            double intensity = sp.Y;
            bool isNoResponse = sp.IsNoResponse;
            bool isMasked = sp.IsMasked;

            // The argument order here is frequency, intensity, masked, no-response.
            return new SysCurvePoint(frequency, intensity, isMasked, isNoResponse);
        }

        /// <summary>
        /// Fills gaps in AirConduction from the curve. A frequency that already has a point keeps
        /// it. For example, with AC points at 500 and 1000, a curve with 1000 and 2000 adds only
        /// 2000. The reference snapshot is not updated, so HasDataChanged reports the merge.
        /// </summary>
        public void MergeWithAirConduction(SysCurve curve)
        {
            if (curve == null)
                throw new ArgumentNullException("curve");

            foreach(double frequency in curve.AssignedFrequencies)
            {
                // Uses an exact frequency match, the same one the edit methods use to identify a
                // point.
                if (!AirConduction.Any(p => p.X == frequency))
                {
                    SeriesPoint point = SeriesPointFromCurvePoint(curve.Pairs[frequency]);
                    if (point != null)
                    {
                        AirConduction.Add(point);
                    }
                }
            }
        }

        #endregion
        #region private static members
        /// <summary>
        /// The frequency range LoadMPO and LoadNoiseFloor pad their series to.
        /// </summary>
        private static class ChartConstants
        {
            public const double MinFreq = 100d;
            public const double MaxFreq = 10000d;
            public const double MinIntensity = -15d;
            public const double MaxIntensity = 125d;
        }

        /// <summary>
        /// One shared instance per property. Each name string must match its property name exactly,
        /// or bound views will not refresh.
        /// </summary>
        private static readonly PropertyChangedEventArgs _IsNordicEventArgs
                                               = new PropertyChangedEventArgs("IsNordic");
        private static readonly PropertyChangedEventArgs _IsEnabledEventArgs
                                               = new PropertyChangedEventArgs("IsEnabled");
        private static readonly PropertyChangedEventArgs _IsTextEntryEnabledEventArgs
                                               = new PropertyChangedEventArgs("IsTextEntryEnabled");
        private static readonly PropertyChangedEventArgs _TextPointsEventArgs
               = new PropertyChangedEventArgs("TextPoints");
        private static readonly PropertyChangedEventArgs _ConventionalTextPointsEventArgs
               = new PropertyChangedEventArgs("ConventionalTextPoints");
        private static readonly PropertyChangedEventArgs _TestableFrequenciesEventArgs
                = new PropertyChangedEventArgs("TestableFrequencies");
        private static readonly PropertyChangedEventArgs _ShowExtendedRangeEventArgs
                                               = new PropertyChangedEventArgs("ShowExtendedRange");
        private static readonly PropertyChangedEventArgs _CrosshairsVisibilityEventArgs
                = new PropertyChangedEventArgs("CrosshairsVisibility");
        private static readonly PropertyChangedEventArgs _CrosshairsTooltipEventArgs
                = new PropertyChangedEventArgs("CrosshairsTooltip");
        private static readonly PropertyChangedEventArgs _CurrentXEventArgs
                = new PropertyChangedEventArgs("CurrentX");
        private static readonly PropertyChangedEventArgs _CurrentYEventArgs
                = new PropertyChangedEventArgs("CurrentY");
        private static readonly PropertyChangedEventArgs _AirConductionEventArgs
               = new PropertyChangedEventArgs("AirConduction");
        private static readonly PropertyChangedEventArgs _UCLEventArgs
                = new PropertyChangedEventArgs("UCL");
        private static readonly PropertyChangedEventArgs _ConventionalACEventArgs
               = new PropertyChangedEventArgs("ConventionalAC");
        private static readonly PropertyChangedEventArgs _ConventionalUCLEventArgs
                = new PropertyChangedEventArgs("ConventionalUCL");
        private static readonly PropertyChangedEventArgs _NoiseFloorEventArgs
               = new PropertyChangedEventArgs("NoiseFloor");
        private static readonly PropertyChangedEventArgs _MPOEventArgs
               = new PropertyChangedEventArgs("MPO");
        private static readonly PropertyChangedEventArgs _CurrentSeriesEventArgs
                = new PropertyChangedEventArgs("CurrentSeries");
        private static readonly PropertyChangedEventArgs _CurrentSeriesIsAirConductionEventArgs
                = new PropertyChangedEventArgs("CurrentSeriesIsAirConduction");
        private static readonly PropertyChangedEventArgs _DesaturationEffectACEventArgs
                = new PropertyChangedEventArgs("DesaturationEffectAC");
        private static readonly PropertyChangedEventArgs _DesaturationEffectUCLEventArgs
               = new PropertyChangedEventArgs("DesaturationEffectUCL");
        private static readonly PropertyChangedEventArgs _DesaturationEffectIACEventArgs
               = new PropertyChangedEventArgs("DesaturationEffectIAC");
        private static readonly PropertyChangedEventArgs _DesaturationEffectIUCLEventArgs
               = new PropertyChangedEventArgs("DesaturationEffectIUCL");

        /// <summary>
        /// Values written to a series' DesaturationFactor: Dim for the in situ series that is not
        /// current, Bright for the current one.
        /// </summary>
        private static class SaturationLevel
        {
            public const double Dim = 0.75;
            public const double Bright = 2;
        }

        /// <summary>
        /// Keys passed to the string service. UpdateCrosshairsTooltip and
        /// UpdateDisabledTextPointTooltip use them to look up their text.
        /// </summary>
        private static class LocalStrings {
            public const string CrosshairsTooltip = "5879";
            public const string DisabledTextPointTooltip = "7912";
        }
#endregion
        #region INotifyPropertyChanged Members

        /// <summary>
        /// Raised from every property setter, including the private ones, so bindings follow loads
        /// and series switches.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Nothing happens when no handler is attached.
        /// </summary>
        protected void OnPropertyChanged(PropertyChangedEventArgs eventArgs)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, eventArgs);
            }
        }

        #endregion
    }
}
