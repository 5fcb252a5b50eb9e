/*
 * Holds the curves shown on a WPF chart and the chart's axis bounds and visibility flags.
 * UpdateCurve keeps at most one curve per curve type and input level by replacing the first match
 * or appending, and Trim cuts each stored curve to MaximumXAxis. After every add, replace or
 * clear, the Y-axis range is recomputed from the intensities of all stored points. Each method
 * that changes Curves or the axes first checks the application dispatcher and, when called from
 * another thread, re-queues itself there with BeginInvoke. Curves stays null until Initialize
 * runs, and every method checks for that.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using CyveZo.Fuse2.StringService.Interfaces;
using CyveZo.Fuse2.UICommon;
using CyveZo.Fuse3.Dialogs.Interfaces;
using CyveZo.XPlatform.Common;
using CyveZo.XPlatform.Curves;

using DRANOZA.Fitting.Preferences;


namespace CyveZo.Fuse2.AutoREM2.ViewModels
{
    public class ChartViewModel : BaseViewModel, IRegionContextAware<EarSide>
    {
        #region RunTimeStringIDs

        // These strings are needed to be compiled into the binary in order to support different languages

        public static class RunTimeStringIDs
        {
            /// <summary>
            /// Initialize hands the type of this class to AddStrings, so these fields are read
            /// through the type rather than referenced by name.
            /// </summary>
            public static readonly string Frequency = "2836";
            public static readonly string Decibel = "3801";
            public static readonly string MSG = "9654";
            public static readonly string MSGClamping = "5342";
            public static readonly string MPO = "5343";
            public static readonly string TargetRule = "3149";
        }

        #endregion

        #region DesignTimeStringIDs

        // These strings are not needed, since they only appear in the designer and
        // can therefore be specified directly with the design time view model.

        public static class DesignTimeStringIDs
        {
            /// <summary>
            /// Each entry pairs a key with an ObjectName whose id is -1 and whose text repeats the
            /// key.
            /// </summary>
            public static readonly Tuple<string, ObjectName> Frequency = new Tuple<string, ObjectName>("Frequency", new ObjectName(-1, "Frequency"));
            public static readonly Tuple<string, ObjectName> Decibel = new Tuple<string, ObjectName>("Decibel", new ObjectName(-1, "Decibel"));
            public static readonly Tuple<string, ObjectName> MSG = new Tuple<string, ObjectName>("MSG", new ObjectName(-1, "MSG"));
            public static readonly Tuple<string, ObjectName> MSGClamping = new Tuple<string, ObjectName>("MSGClamping", new ObjectName(-1, "MSGClamping"));
            public static readonly Tuple<string, ObjectName> MPO = new Tuple<string, ObjectName>("MPO", new ObjectName(-1, "MPO"));
            public static readonly Tuple<string, ObjectName> TargetRule = new Tuple<string, ObjectName>("TargetRule", new ObjectName(-1, "TargetRule"));
        }

        #endregion

        #region Constants

        /// <summary>
        /// UpdateMinimumMaximum moves a bound that already lies beyond the default range only when
        /// the new extreme differs from it by more than this delta. This keeps the axis from
        /// rescaling on small changes.
        /// </summary>
        private const Double MINIMUM_Y_AXIS_DELTA = 2.5;
        private const Double MAXIMUM_Y_AXIS_DELTA = 2.5;
        /// <summary>
        /// Default Y range. The bounds only ever extend outward from 0 and 110, never inward.
        /// </summary>
        private const Double MINIMUM_Y_AXIS = 0.0;
        private const Double MAXIMUM_Y_AXIS = 110.0;

        #endregion

        #region Private fields

        /// <summary>
        /// While this is set, UpdateCurve returns without doing anything. A nested call made during
        /// an update is therefore dropped, not queued.
        /// </summary>
        volatile bool _IsUpdatingChart = false;

        private EarSide _RegionContext;

        private Double _MinimumYAxis;
        private Double _MaximumYAxis;
        /// <summary>
        /// Set only through MaximumXAxis. Until it is set it is 0, and Trim then keeps only points
        /// whose Frequency is at most 0.
        /// </summary>
        private Double _MaximumXAxis;
        
        private Boolean _IsTubeCalibrationVisible;
        private Boolean _IsREUGVisible;
        private Boolean _IsSoftCurveVisible;
        private Boolean _IsMediumCurveVisible;
        private Boolean _IsLoudCurveVisible;

        private Boolean _IsEnabled;

        /// <summary>
        /// Null until Initialize. Every method that uses it checks for null first.
        /// </summary>
        private ObservableCollection<ICurve> _Curves;

        private bool _ShowTargetRule;

        private ObjectName _TargetRuleName;
        #endregion

        #region Public properties

        public EarSide RegionContext
        {
            get { return _RegionContext; }
            set { SetProperty(ref _RegionContext, value); }
        }
        public Double MinimumYAxis
        {
            get { return _MinimumYAxis; }
            set { SetProperty(ref _MinimumYAxis, value); }
        }

        public Double MaximumYAxis
        {
            get { return _MaximumYAxis; }
            set { SetProperty(ref _MaximumYAxis, value); }
        }

        public Double MaximumXAxis
        {
            get { return _MaximumXAxis; }
            set { SetProperty(ref _MaximumXAxis, value); }
        }

        public Boolean IsTubeCalibrationVisible
        {
            get { return _IsTubeCalibrationVisible; }
            set { SetProperty(ref _IsTubeCalibrationVisible, value); }
        }

        public Boolean IsREUGVisible
        {
            get { return _IsREUGVisible; }
            set { SetProperty(ref _IsREUGVisible, value); }
        }

        public Boolean IsSoftCurveVisible
        {
            get { return _IsSoftCurveVisible; }
            set { SetProperty(ref _IsSoftCurveVisible, value); }
        }

        public Boolean IsMediumCurveVisible
        {
            get { return _IsMediumCurveVisible; }
            set { SetProperty(ref _IsMediumCurveVisible, value); }
        }

        public Boolean IsLoudCurveVisible
        {
            get { return _IsLoudCurveVisible; }
            set { SetProperty(ref _IsLoudCurveVisible, value); }
        }

        public Boolean IsEnabled
        {
            get { return _IsEnabled; }
            set { SetProperty(ref _IsEnabled, value); }
        }

        public ObservableCollection<ICurve> Curves
        {
            get { return _Curves; }
            private set { SetProperty(ref _Curves, value); }
        }

        public bool ShowTargetRule
        {
            get { return _ShowTargetRule; }
            set { SetProperty(ref _ShowTargetRule, value); }
        }
        /// <summary>
        /// TargetRuleDisplayName is derived from this value, so its change is raised only when
        /// SetProperty reports an actual change.
        /// </summary>
        public ObjectName TargetRuleName
        {
            get { return _TargetRuleName; }
            set
            {
                if (SetProperty(ref _TargetRuleName, value))
                {
                    RaisePropertyChanged(nameof(TargetRuleDisplayName));
                }
            }
        }

        /// <summary>
        /// Shows an empty string when no rule name is set.
        /// </summary>
        public string TargetRuleDisplayName
        {
            get { return TargetRuleName?.StringValue ?? string.Empty; }
        }
        #endregion

        #region Construction

        public ChartViewModel()
            : this( null )
        {
        }

        /// <summary>
        /// No state is prepared here. Initialize creates the curve collection and sets the axis
        /// defaults.
        /// </summary>
        public ChartViewModel( IStringServiceManager stringServiceManager )
            : base( stringServiceManager, null )
        {
        }

        #endregion

        #region Public methods

        /// <summary>
        /// The IsInitialized guard stops a second call from replacing Curves with a new empty
        /// collection, which would drop the curves already plotted.
        /// </summary>
        public override void Initialize()
        {
            if( !IsInitialized )
            {
                base.Initialize();

                // Add runtime strings - strings needed to be compiled into the binary in order to support different languages
                AddStrings( typeof( ChartViewModel.RunTimeStringIDs ) );

                this.IsEnabled = true;
                this.IsTubeCalibrationVisible = true;

                this.ShowTargetRule = false;

                this.MinimumYAxis = MINIMUM_Y_AXIS;
                this.MaximumYAxis = MAXIMUM_Y_AXIS;
                this.Curves = new ObservableCollection<ICurve>();

                IsInitialized = true;
            }
        }

        /// <summary>
        /// IsInitialized is cleared before base.Dispose, so a second Dispose does nothing. A later
        /// Initialize runs in full again and creates a fresh Curves.
        /// </summary>
        public override void Dispose()
        {
            if( IsInitialized )
            {
                IsInitialized = false;
                base.Dispose();
            }
        }

        #endregion

        #region Internal methods

        /// <summary>
        /// Name is looked up through GetString first. A non-empty NameId.DefaultValue then
        /// overrides it: a rule with Name "X" and DefaultValue "Y" ends with the text "Y". A null
        /// rule gives an empty name. The final ?? covers GetString returning null.
        /// </summary>
        internal void SetTargetRule(RulePrefValue targetRule)
        {
            ObjectName targetRuleName = new ObjectName(-1, string.Empty);

            if (targetRule != null)
            {
                if (!string.IsNullOrEmpty(targetRule?.Name))
                {
                    targetRuleName = GetString(targetRule.Name);
                }

                if (!string.IsNullOrEmpty(targetRule?.NameId?.DefaultValue))
                {
                    targetRuleName = new ObjectName(-1, targetRule.NameId.DefaultValue);
                }
            }

            TargetRuleName = targetRuleName ?? new ObjectName(-1, string.Empty);
        }

        internal void ClearCurve( CurveType curveType, InputLevel level )
        {
            // Changes to a bound ObservableCollection must happen on the dispatcher thread. Off
            // that thread the call is only queued and returns at once, so callers can't rely on
            // Curves having changed when it returns.
            if( !( System.Windows.Application.Current.Dispatcher.CheckAccess() ) )
            {
                System.Windows.Application.Current.Dispatcher.BeginInvoke(
                    () =>
                    {
                        ClearCurve( curveType, level );
                    } );
            }
            else
            {
                if( ( Curves != null ) )
                {
                    // After a removal, i-- makes the element that shifted into slot i get checked
                    // too. With two matching curves [A, B], A goes at i = 0, i becomes -1 and then
                    // 0, and B is examined.
                    for( Int32 i = 0; ( i < Curves.Count ); i++ )
                    {
                        // Entries that are not IDomainCurve fail the as-cast and are skipped.
                        IDomainCurve curve = Curves[ i ] as IDomainCurve;

                        if( ( curve != null ) && ( ( curve.CurveType == curveType ) && ( curve.SoundInputLevel == level ) ) )
                        {
                            Curves.Remove( curve );
                            i--;
                        }
                    }
                }

                // Runs even when Curves is null. In that case UpdateMinimumMaximum resets both
                // bounds to the defaults.
                UpdateMinimumMaximum();
            }

        }

        /// <summary>
        /// Same removal loop as ClearCurve, but it matches on curve type alone, across every input
        /// level.
        /// </summary>
        internal void ClearCurves( CurveType curveType )
        {
            if( !( System.Windows.Application.Current.Dispatcher.CheckAccess() ) )
            {
                System.Windows.Application.Current.Dispatcher.BeginInvoke(
                    () =>
                    {
                        ClearCurves( curveType );
                    } );
            }
            else
            {
                if( ( Curves != null ) )
                {
                    for( Int32 i = 0; ( i < Curves.Count ); i++ )
                    {
                        IDomainCurve curve = Curves[ i ] as IDomainCurve;

                        if( ( curve != null ) && ( curve.CurveType == curveType ) )
                        {
                            Curves.Remove( curve );
                            i--;
                        }
                    }
                }

                UpdateMinimumMaximum();
            }

        }

        /// <summary>
        /// Once the collection is empty, UpdateMinimumMaximum finds no points and resets the range
        /// to 0 to 110.
        /// </summary>
        internal void ClearCurves()
        {
            if( !( System.Windows.Application.Current.Dispatcher.CheckAccess() ) )
            {
                System.Windows.Application.Current.Dispatcher.BeginInvoke(
                    () =>
                    {
                        ClearCurves();
                    } );
            }
            else
            {
                if( ( Curves != null ) )
                {
                    Curves.Clear();
                }

                UpdateMinimumMaximum();

            }
        }

        /// <summary>
        /// A curve with null or empty CurvePoints is ignored entirely, so it does not remove an
        /// existing curve of the same type and level. Use ClearCurve for that.
        /// </summary>
        internal void UpdateCurve(IDomainCurve curve)
        {
            if (!(System.Windows.Application.Current.Dispatcher.CheckAccess()))
            {
                System.Windows.Application.Current.Dispatcher.BeginInvoke(
                    () =>
                    {
                        UpdateCurve(curve);
                    });
            }
            else
            {
                if (!_IsUpdatingChart && (Curves != null))
                {
                    if ((curve?.CurvePoints != null) && (curve.CurvePoints.Count > 0))
                    {
                        _IsUpdatingChart = true;

                        bool updated = false;
                        for (Int32 i = 0; i < Curves.Count; i++)
                        {
                            IDomainCurve c = Curves[i] as IDomainCurve;

                            if ((c != null) && (c.SoundInputLevel == curve.SoundInputLevel) && (c.CurveType == curve.CurveType))
                            {
                                // Replacing by index keeps the curve's position in the collection
                                // and raises a single Replace notification. Only the first match
                                // is replaced.
                                Curves[i] = Trim(curve);
                                updated = true;
                                break;
                            }
                        }

                        if (!updated)
                        {
                            // No curve of this type and level exists yet, so the curve is appended
                            // at the end.
                            Curves.Add(Trim(curve));
                        }

                        UpdateMinimumMaximum();

                        _IsUpdatingChart = false;
                    }
                }
            }
        }

        /// <summary>
        /// Mutates the passed curve: it gives it a new point collection holding only points with
        /// Frequency at most MaximumXAxis, then returns the same instance. With MaximumXAxis 8000
        /// and points at 4000, 8000 and 10000, the first two are kept.
        /// </summary>
        private IDomainCurve Trim( IDomainCurve curve )
        {
            ObservableCollection<IPoint> points = new ObservableCollection<IPoint>();

            foreach( IPoint point in curve.CurvePoints.Where( p => p.Frequency <= this.MaximumXAxis ) )
            {
                points.Add( point );
            }
            
            curve.CurvePoints = points;

            return curve;
        }

        #endregion

        #region Private methods

        /// <summary>
        /// Finds the lowest and highest Intensity over all stored points and derives the Y bounds
        /// from them. Int32.MaxValue and Int32.MinValue act as markers meaning no point was seen.
        /// </summary>
        internal void UpdateMinimumMaximum()
        {
            if( !( System.Windows.Application.Current.Dispatcher.CheckAccess() ) )
            {
                System.Windows.Application.Current.Dispatcher.BeginInvoke(
                    () =>
                    {
                        UpdateMinimumMaximum();
                    } );
            }
            else
            {
                if( ( Curves != null ) )
                {
                    Double newMinimum = Int32.MaxValue;
                    Double newMaximum = Int32.MinValue;

                    // The foreach casts each element to IDomainCurve, so this loop assumes every
                    // entry in Curves implements it.
                    foreach( IDomainCurve curve in Curves )
                    {
                        if( ( curve != null ) && ( curve.CurvePoints != null ) )
                        {
                            foreach( IPoint point in curve.CurvePoints )
                            {
                                if( point.Intensity < newMinimum )
                                {
                                    newMinimum = point.Intensity;
                                }

                                if( point.Intensity > newMaximum )
                                {
                                    newMaximum = point.Intensity;
                                }
                            }
                        }
                    }

                    // With no points, or a lowest intensity above 0, the lower bound returns to 0.
                    // Otherwise it moves only on a jump over 2.5. From 0, a minimum of -2 leaves
                    // the bound at 0, while -5 sets it to -5. A later minimum of -6 then leaves it
                    // at -5.
                    if( newMinimum == Int32.MaxValue || newMinimum > MINIMUM_Y_AXIS )
                    {
                        this.MinimumYAxis = MINIMUM_Y_AXIS;
                    }
                    else
                    {
                        if( Math.Abs( newMinimum - this.MinimumYAxis ) > MINIMUM_Y_AXIS_DELTA )
                        {
                            this.MinimumYAxis = newMinimum;
                        }
                    }

                    // Mirrors the lower bound. Starting at 110, a maximum of 112 keeps 110, and
                    // 120 sets the bound to 120. A maximum below 110, or no points at all,
                    // restores 110.
                    if( newMaximum == Int32.MinValue || newMaximum < MAXIMUM_Y_AXIS )
                    {
                        this.MaximumYAxis = MAXIMUM_Y_AXIS;
                    }
                    else
                    {
                        if( Math.Abs( newMaximum - this.MaximumYAxis ) > MAXIMUM_Y_AXIS_DELTA )
                        {
                            this.MaximumYAxis = newMaximum;
                        }
                    }
                }
                else
                {
                    // Without a curve collection there is nothing to measure, so both bounds take
                    // their defaults.
                    this.MinimumYAxis = MINIMUM_Y_AXIS;
                    this.MaximumYAxis = MAXIMUM_Y_AXIS;
                }
            }
        }

        #endregion


    }
}
