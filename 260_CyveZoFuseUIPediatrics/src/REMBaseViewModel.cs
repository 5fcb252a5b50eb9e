/*
 * Backs a left/right ear chart view of real-ear measurement curves (RECD or REUG). For each ear it
 * keeps a saved RealEarMeasurementData, a reference clone of its measured curve and a working
 * clone that the user edits. Initialize loads the saved data into these clones and the Use
 * Measured flags. Chart events and commands change only the working curves, and HaveChanges
 * compares them with the references. SaveChanges writes changed sides to the session, ORs the
 * caller's dirty flags into the session flag and reloads through Initialize. Edit mode sets up
 * chart listeners and commands; otherwise DataUpdated listeners are attached and radio and
 * transducer changes reach the session at once.
 */
using System;
using System.Linq;
using System.Windows;
using System.ComponentModel;
using System.Runtime.InteropServices;

using CyveZo.Fuse;
using CyveZo.Fuse.Support;
using CyveZo.Fuse.Common;
using CyveZo.Fuse.DomainSupport;
using CyveZo.Fuse.FrameWorkController.Interfaces;
using CyveZo.Fuse.Domain;
using CyveZo.Fuse.Domain.Interfaces;
using CyveZo.Fuse.UI;
using CyveZo.Fuse.UI.Support;
using CyveZo.Fuse.UI.CustomWindows.DomainBase;
using CyveZo.Fuse.UI.CustomControls;
using CyveZo.Fuse.Charting;
using CyveZo.Fuse.Library.StringService;
using CyveZo.Fuse.DeviceManager.UI.ViewModels;
using CyveZo.Fuse.Config;
namespace CyveZo.Fuse.UI.Pediatrics
{
    /// <summary>
    /// Derived classes must supply the two transducer PropertyChanged handlers.
    /// _MeasuredDataLeft/_MeasuredDataRight and _TransducerLeft/_TransducerRight are never assigned
    /// in this class. Members such as EstimatedLeft, SaveChanges and PopulateEstimatedValues
    /// dereference them without null checks.
    /// </summary>
    public abstract class REMBaseViewModel : BaseViewModel, INotifyPropertyChanged
    {
        #region DesignTime StringIds

        /// <summary>
        /// Design-time strings: each entry pairs a lookup key with an ObjectName holding an id of
        /// -1 and literal fallback text. The constructor passes this type to base.AddStrings when
        /// IsInDesignMode is true.
        /// </summary>
        internal static class DesignTimeStringIDs
        {
            public static readonly Tuple<string, ObjectName> AccuracyOfSelection = new Tuple<string, ObjectName>("AccuracyOfSelection", new ObjectName(-1, "Accuracy of Selection:"));
            public static readonly Tuple<string, ObjectName> InfoText = new Tuple<string, ObjectName>("InfoText", new ObjectName(-1, "Predicted values are based on DSL v5b and age :"));
            public static readonly Tuple<string, ObjectName> RemovePoint = new Tuple<string, ObjectName>("RemovePoint", new ObjectName(-1, "Remove Point"));
            public static readonly Tuple<string, ObjectName> RemoveAllPoints = new Tuple<string, ObjectName>("RemoveAllPoints", new ObjectName(-1, "Remove All Points"));
            public static readonly Tuple<string, ObjectName> CopyCurve = new Tuple<string, ObjectName>("CopyCurve", new ObjectName(-1, "Copy Curve"));
            #region PERM 2.0
            public static readonly Tuple<string, ObjectName> ToolTipCopyRecdLeftToRight = new Tuple<string, ObjectName>("ToolTipCopyRecdLeftToRight", new ObjectName(-1, "Copy left RECD to right side"));
            public static readonly Tuple<string, ObjectName> ToolTipCopyRecdRightToLeft = new Tuple<string, ObjectName>("ToolTipCopyRecdRightToLeft", new ObjectName(-1, "Copy right RECD to left side"));
            public static readonly Tuple<string, ObjectName> ToolTipCopyReugLeftToRight = new Tuple<string, ObjectName>("ToolTipCopyReugRightToLeft", new ObjectName(-1, "Copy left REUG to right side"));
            public static readonly Tuple<string, ObjectName> ToolTipCopyReugRightToLeft = new Tuple<string, ObjectName>("ToolTipCopyReugLeftToRight", new ObjectName(-1, "Copy right REUG to left side"));
            #endregion
            public static readonly Tuple<string, ObjectName> Measured = new Tuple<string, ObjectName>("Measured", new ObjectName(-1, "Entered / Measured"));
            public static readonly Tuple<string, ObjectName> UsePredictedReug= new Tuple<string, ObjectName>("UsePredictedReug", new ObjectName(-1, "Use Predicted REUG"));
            public static readonly Tuple<string, ObjectName> UseMeasuredReug = new Tuple<string, ObjectName>("UseMeasuredReug", new ObjectName(-1, "Use Entered / Measured REUG"));
            public static readonly Tuple<string, ObjectName> UsePredictedRecd = new Tuple<string, ObjectName>("UsePredictedRecd", new ObjectName(-1, "Use Predicted RECD"));
            public static readonly Tuple<string, ObjectName> UseMeasuredRecd = new Tuple<string, ObjectName>("UseMeasuredRecd", new ObjectName(-1, "Use Entered / Measured RECD"));
            public static readonly Tuple<string, ObjectName> ReferenceCoupler = new Tuple<string, ObjectName>("ReferenceCoupler", new ObjectName(-1, "Reference Coupler:"));
            public static readonly Tuple<string, ObjectName> MeasurementConditions = new Tuple<string, ObjectName>("MeasurementConditions", new ObjectName(-1, "Measurement Conditions:"));
        }

        #endregion

        #region RunTime StringIds

        /// <summary>
        /// Run-time string ids resolved through the string service; the constructor passes this
        /// type to base.AddStrings outside design mode. The keys mirror the member names of
        /// DesignTimeStringIDs, with Years and Months present only here.
        /// </summary>
        internal static class RunTimeStringIDs
        {
            public const string Years = "10128";
            public const string Months = "10129";
            public const string AccuracyOfSelection = "6671";
            public const string InfoText = "6673";
            public const string RemovePoint = "6275";
            public const string RemoveAllPoints = "6276";
            public const string CopyCurve = "6712";

            #region PERM 2.0
            public const string ToolTipCopyRecdLeftToRight = "6714";
            public const string ToolTipCopyRecdRightToLeft = "6713";
            public const string ToolTipCopyReugLeftToRight = "6715";
            public const string ToolTipCopyReugRightToLeft = "6716";
            #endregion
            public const string Measured = "6666";
            public const string UsePredictedReug = "6669";
            public const string UseMeasuredReug = "6670";
            public const string UsePredictedRecd = "6667";
            public const string UseMeasuredRecd = "6668";
            public const string ReferenceCoupler = "6663";
            public const string MeasurementConditions = "6664";
        }
        #endregion

        #region constants
        /// <summary>
        /// Raised through OnCurveChanged whenever a curve, an Estimated/Measured value or a Use
        /// Predicted/Measured choice changes, so dependent UI such as the chart can redraw.
        /// </summary>
        public event EventHandler CurveChanged;
        /// <summary>
        /// Argument objects are cached statically and reused for every notification, so these
        /// setters raise PropertyChanged without allocating. Each name string must match its
        /// property exactly, or bindings on that property will not refresh.
        /// </summary>
        private static readonly PropertyChangedEventArgs _IsPredictedCheckedEventArgs = new PropertyChangedEventArgs("IsPredictedChecked");
        private static readonly PropertyChangedEventArgs _IsMeasuredCheckedEventArgs = new PropertyChangedEventArgs("IsMeasuredChecked");
        private static readonly PropertyChangedEventArgs _IsMeasuredEnabledEventArgs = new PropertyChangedEventArgs("IsMeasuredEnabled");
        private static readonly PropertyChangedEventArgs _IsUseMeasuredLeftEnabledEventArgs = new PropertyChangedEventArgs("IsUseMeasuredLeftEnabled");
        private static readonly PropertyChangedEventArgs _IsUseMeasuredRigtEnabledEventArgs = new PropertyChangedEventArgs("IsUseMeasuredRightEnabled");

        public static readonly PropertyChangedEventArgs IsUseMeasuredLeftCheckedEventArgs = new PropertyChangedEventArgs("IsUseMeasuredLeftChecked");

        public static readonly PropertyChangedEventArgs IsUseMeasuredRightCheckedEventArgs = new PropertyChangedEventArgs("IsUseMeasuredRightChecked");

        private static readonly PropertyChangedEventArgs _RightReferenceCurveEventArgs = new PropertyChangedEventArgs("RightReferenceCurve");
        private static readonly PropertyChangedEventArgs _LeftWorkingCurveEventArgs = new PropertyChangedEventArgs("LeftWorkingCurve");
        private static readonly PropertyChangedEventArgs _RightWorkingCurveEventArgs = new PropertyChangedEventArgs("RightWorkingCurve");
        private static readonly PropertyChangedEventArgs _LeftReferenceCurveEventArgs = new PropertyChangedEventArgs("LeftReferenceCurve");

        private const string _YearsandMonthsFormatStringId = "6865";
        private const string _AdultStringId = "5807";

        private static readonly PropertyChangedEventArgs _LeftCreationDateStringEventArgs = new PropertyChangedEventArgs("LeftCreationDateString");
        private static readonly PropertyChangedEventArgs _RightCreationDateStringEventArgs = new PropertyChangedEventArgs("RightCreationDateString");
        private static readonly PropertyChangedEventArgs _AccuracyofSelectionStringEventArgs = new PropertyChangedEventArgs("AccuracyofSelectionString");

        #endregion

        #region private members
        /// <summary>
        /// Session that supplies the patient age, the measurement dirty flag and the store for
        /// saved measurement data; the constructor rejects null.
        /// </summary>
        private readonly ISession _Session;
        /// <summary>
        /// Saved per-ear records. Their Measured curves are cloned into the reference and working
        /// curves, and SaveChanges writes a clone of the working curve back into them.
        /// </summary>
        protected RealEarMeasurementData _MeasuredDataLeft;
        protected RealEarMeasurementData _MeasuredDataRight;
        private bool _IsInEditMode;
        /// <summary>
        /// Static, so one value is shared by every instance of every derived view model; each
        /// constructor resets it to false. While it is true, Initialize leaves the transducer
        /// preferences unchanged.
        /// </summary>
        protected static bool _IsInternalUpdate = false;

        /// <summary>
        /// Chart controls handed over by the ChartLoaded commands. They stay null until the view
        /// loads them, and every chart update checks for null first.
        /// </summary>
        private RecdReugChart _ChartLeft;
        private RecdReugChart _ChartRight;
        /// <summary>
        /// Transducer preference lists per ear. The selected Value's ID is parsed as an
        /// Acoustic_Transform_Procedures member name when estimates are fetched or data is saved.
        /// </summary>
        protected PreferenceEnum _TransducerLeft;
        protected PreferenceEnum _TransducerRight;
        /// <summary>
        /// Frequency last reported by the chart's CurrentFrequncyChangedEvent. NaN means no
        /// frequency has been reported yet, which keeps Remove Point disabled for that side.
        /// </summary>
        private double _CurrentLeftFrequency = double.NaN;
        private double _CurrentRightFrequency = double.NaN;
        /// <summary>
        /// UsingMeasured as loaded by Initialize. HasLeftRadioButtonsChanged and
        /// HasRightRadioButtonsChanged compare the current Use Measured check against these values.
        /// </summary>
        private bool _DefaultMeasuredLeftChecked = false;
        private bool _DefaultMeasuredRightChecked = false;
        /// <summary>
        /// DateTime.MinValue means no creation date; the matching date string is then empty.
        /// </summary>
        private DateTime _LeftCreationDate = DateTime.MinValue;
        private DateTime _RightCreationDate = DateTime.MinValue;
        /// <summary>
        /// Extra change markers read by HaveChanges and SaveChanges alongside the curve and
        /// radio-button checks. SaveChanges clears both after every save attempt, even a failed
        /// one.
        /// </summary>
        protected bool _HasPredictedValueLeftChanged = false;
        protected bool _HasPredictedValueRightChanged = false;
        /// <summary>
        /// Patient age split into whole years and remaining months by
        /// InitializeAccuracyOfSelectionString. The two visibility flags tell the view which parts
        /// to show.
        /// </summary>
        private int _AgeYear;
        private int _AgeMonthsAfterYears;
        private bool _IsMonthsVisible;
        private bool _IsYearsVisible;
        #endregion

        //Used for getting String value from StringServiceManager
        private readonly IStringServiceManager _StringServiceManager;

        #region Constructor
        /// <summary>
        /// editMode selects between the editable view, which gets commands and chart listeners, and
        /// the notebook page, which gets DataUpdated listeners and writes changes to the session
        /// immediately.
        /// </summary>
        public REMBaseViewModel(ISession session, IStringServiceManager strSvcMager, bool editMode)
            : base(strSvcMager)
        {
            if (session == null)
            {
                throw new ArgumentNullException("You must provide a valid ISession instance.");
            }

            _Session = session;
            _StringServiceManager = strSvcMager;
            _IsInEditMode = editMode;

            // Registers the string table that fits the environment: literal fallbacks in the
            // designer, service ids at run time.
            if (base.IsInDesignMode)
            {
                this.InitializeDesignFields();
            }
            else
            {
                this.InitializeRunTimeFields();
            }

            // Resets the shared static flag, so constructing any instance clears it for all
            // instances.
            _IsInternalUpdate = false;

            // Commands exist only in edit mode; in notebook mode every command property stays
            // null.
            if (_IsInEditMode)
            {
                CreateCommands();
            }
        }

        #endregion

        #region Commands
        /// <summary>
        /// Command properties are assigned once, by CreateCommands. A binding that reads them in
        /// notebook mode gets null.
        /// </summary>
        public DelegateCommand RemovePointLeftSide
        {
            get;
            private set;
        }

        public DelegateCommand RemovePointRightSide
        {
            get;
            private set;
        }

        public DelegateCommand RemoveAllPointsLeftSide
        {
            get;
            private set;
        }

        public DelegateCommand RemoveAllPointsRightSide
        {
            get;
            private set;
        }

        public DelegateCommand CopyAllPointsFromLeftToRight
        {
            get;
            private set;
        }

        public DelegateCommand CopyAllPointsFromRightToLeft
        {
            get;
            private set;
        }

        public DelegateCommand CopyLeftSideToRightSide
        {
            get;
            private set;
        }

        public DelegateCommand CopyRightSideToLeftSide
        {
            get;
            private set;
        }

        /// <summary>
        /// The view passes its chart control as the command parameter when the chart loads. The
        /// handler stores the chart and draws the current curves on it.
        /// </summary>
        public DelegateCommand<RecdReugChart> RightChartLoadedCommand
        {
            get;
            private set;
        }

        public DelegateCommand<RecdReugChart> LeftChartLoadedCommand
        {
            get;
            private set;
        }
        #endregion
        // This function create  commands of the DelegateCommand type and
        //define the functions to run when the commands are invoked
        private void CreateCommands()
        {
            // Each command ignores its parameter. Remove Point is gated on a reported frequency
            // that is assigned on the working curve. Remove All and both kinds of copy are gated
            // on the source side having assigned frequencies (see CanCopyOrRemove).
            this.RemovePointLeftSide = new DelegateCommand((p) => this.ExecuteRemovePointLeftSide(), (p) => this.CanExecuteRemovePointLeftSide());
            this.RemovePointRightSide = new DelegateCommand((p) => this.ExecuteRemovePointRightSide(), (p) => this.CanExecuteRemovePointRightSide());
            this.RemoveAllPointsLeftSide = new DelegateCommand((p) => this.ExecuteRemoveAllPointsLeftSide(), (p) => this.CanExecuteRemoveAllPointsLeftSide());
            this.RemoveAllPointsRightSide = new DelegateCommand((p) => this.ExecuteRemoveAllPointsRightSide(), (p) => this.CanExecuteRemoveAllPointsRightSide());
            this.CopyAllPointsFromLeftToRight = new DelegateCommand((p) => this.ExecuteCopyAllPointsFromLeftToRight(), (p) => this.CanExecuteCopyAllPointsFromLeftToRight());
            this.CopyAllPointsFromRightToLeft = new DelegateCommand((p) => this.ExecuteCopyAllPointsFromRightToLeft(), (p) => this.CanExecuteCopyAllPointsFromRightToLeft());
            this.CopyRightSideToLeftSide = new DelegateCommand((p) => this.ExecuteCopyRightSideToLeftSide(), (p) => this.CanExecuteCopyRightSideToLeftSide());
            this.CopyLeftSideToRightSide = new DelegateCommand((p) => this.ExecuteCopyLeftSideToRightSide(), (p) => this.CanExecuteCopyLeftSideToRightSide());
            // The chart-loaded commands have no can-execute check; a null chart is ignored inside
            // the handlers.
            this.RightChartLoadedCommand = new DelegateCommand<RecdReugChart>((c) => this.ExecuteRightChartLoaded(c));
            this.LeftChartLoadedCommand = new DelegateCommand<RecdReugChart>((c) => this.ExecuteLeftChartLoaded(c));
        }

        #region private event functions
        /// <summary>
        /// No-op when nothing is subscribed; otherwise raises CurveChanged with empty arguments.
        /// </summary>
        private void OnCurveChanged()
        {
            if (this.CurveChanged != null)
                this.CurveChanged(this, new EventArgs());
        }

        //This function runs when RealEarMeasurementData right type data is updated
        private void OnRealEarMeasurementDataRight_DataUpdatedEvent(object sender, EventArgs e)
        {
            // The saved right record changed underneath the view, so the reference and working
            // curves and the flags are reloaded from it before listeners are told to redraw.
            // Attached only in notebook mode.
            this.Initialize(false);
            //Update any dependednt portions of the UI (e.g. chart)
            this.OnCurveChanged();
        }

        //This function runs when RealEarMeasurementData left type data is updated
        private void OnRealEarMeasurementDataLeft_DataUpdatedEvent(object sender, EventArgs e)
        {
            // Same reload for the left record; because Initialize handles both ears, an update on
            // either side refreshes both.
            this.Initialize(false);
            //Update any dependednt portions of the UI (e.g. chart)
            this.OnCurveChanged();
        }

        // This function adds the measurement of left side to the Left working curve
        private void OnChartLeft_MeasuredCurveChangedEvent(object sender, MeasuredPointChangedEventArgs e)
        {
            // An edit counts as a new measurement only when the left working curve now differs
            // from the reference. The creation date then becomes the current UTC time, and Use
            // Measured is enabled if needed and checked. If the edit restores the reference, these
            // are left as they are. CurveChanged is raised either way.
            if (this.HasCurveChanged(this.LeftReferenceCurve, this.LeftWorkingCurve))
            {
                this.LeftCreationDate = DateTime.UtcNow;
                if (!this.IsUseMeasuredLeftEnabled)
                {
                    this.IsUseMeasuredLeftEnabled = true;
                }

                // Setting the check runs HandleRadioButtonChanges and notifies the view only when
                // the value actually changes.
                this.IsUseMeasuredLeftChecked = true;
            }
            this.OnCurveChanged();
        }

        // This function adds the measurement of right side to the Right working curve
        private void OnChartRight_MeasuredCurveChangedEvent(object sender, MeasuredPointChangedEventArgs e)
        {
            // Same rule as the left side, applied to the right reference and working curves.
            if (this.HasCurveChanged(this.RightReferenceCurve, this.RightWorkingCurve))
            {
                this.RightCreationDate = DateTime.UtcNow;
                if (!this.IsUseMeasuredRightEnabled)
                {
                    this.IsUseMeasuredRightEnabled = true;
                }

                this.IsUseMeasuredRightChecked = true;
            }
            this.OnCurveChanged();
        }

        // This function does the task of acquiring the frequency when left chart is changed
        private void OnChartLeft_CurrentFrequencyChangedEvent(object sender, MeasuredPointChangedEventArgs e)
        {
            // Keeps the last reported frequency for Remove Point; a null argument leaves the
            // previous frequency in place.
            if (e != null)
            {
                this._CurrentLeftFrequency = e.Frequency;
            }
        }

        // This function does the task of acquiring the frequency when right chart is changed
        private void OnChartRight_CurrentFrequencyChangedEvent(object sender, MeasuredPointChangedEventArgs e)
        {
            // Right-side counterpart; the stored frequency is what ExecuteRemovePointRightSide
            // removes.
            if (e != null)
            {
                this._CurrentRightFrequency = e.Frequency;
            }
        }
        #endregion

        #region public members

        /// <summary>
        /// The age properties raise PropertyChanged on every set, even when the value is unchanged.
        /// InitializeAccuracyOfSelectionString fills them.
        /// </summary>
        public int AgeYear
        {
            get { return _AgeYear; }
            set
            {
                _AgeYear = value;
                OnPropertyChanged(new PropertyChangedEventArgs("AgeYear"));
            }
        }

        public int AgeMonthsAfterYears
        {
            get { return _AgeMonthsAfterYears; }
            set
            {
                _AgeMonthsAfterYears = value;
                OnPropertyChanged(new PropertyChangedEventArgs("AgeMonthsAfterYears"));
            }
        }

        public bool IsMonthsVisible
        {
            get { return _IsMonthsVisible; }
            set
            {
                _IsMonthsVisible = value;
                OnPropertyChanged(new PropertyChangedEventArgs("IsMonthsVisible"));
            }
        }

        public bool IsYearsVisible
        {
            get { return _IsYearsVisible; }
            set
            {
                _IsYearsVisible = value;
                OnPropertyChanged(new PropertyChangedEventArgs("IsYearsVisible"));
            }
        }

        /// <summary>
        /// Setting the date also refreshes LeftCreationDateString: MinValue gives an empty string,
        /// and any other value gives ToShortDateString of the stored value. No time-zone conversion
        /// is applied, so a UTC stamp from the chart handler shows its UTC date.
        /// </summary>
        public DateTime LeftCreationDate
        {
            get
            {
                return _LeftCreationDate;
            }
            set
            {
                _LeftCreationDate = DateTime.MinValue; //Added to avoid the warning/cautionary messge in the app
                _LeftCreationDate = value;
                LeftCreationDateString = _LeftCreationDate == DateTime.MinValue ? String.Empty : _LeftCreationDate.ToShortDateString();
            }
        }

        public DateTime RightCreationDate
        {
            get
            {
                return _RightCreationDate;
            }
            set
            {
                _RightCreationDate = DateTime.MinValue; //Added to avoid the warning/cautionary messge in the app
                _RightCreationDate = value;
                RightCreationDateString = _RightCreationDate == DateTime.MinValue ? String.Empty : _RightCreationDate.ToShortDateString();
            }
        }

        /// <summary>
        /// Forwards to the saved left record, which must already be set. Each set raises
        /// CurveChanged but no PropertyChanged.
        /// </summary>
        public SysCurve EstimatedLeft
        {
            get { return _MeasuredDataLeft.Estimated; }
            set
            {
                _MeasuredDataLeft.Estimated = value;
                OnCurveChanged();
            }
        }

        public SysCurve MeasuredLeft
        {
            get { return _MeasuredDataLeft.Measured; }

            set
            {
                _MeasuredDataLeft.Measured = value;
                OnCurveChanged();
            }
        }

        /// <summary>
        /// Right-side counterpart of EstimatedLeft; it also requires _MeasuredDataRight to be set.
        /// </summary>
        public SysCurve EstimatedRight
        {
            get { return _MeasuredDataRight.Estimated; }
            set
            {
                _MeasuredDataRight.Estimated = value;
                OnCurveChanged();
            }
        }

        public SysCurve MeasuredRight
        {
            get { return _MeasuredDataRight.Measured; }

            set
            {
                _MeasuredDataRight.Measured = value;
                OnCurveChanged();
            }
        }

        /// <summary>
        /// The flag indicating whether the current view model instance is in edit mode or in notebook page mode.
        /// </summary>
        public bool IsInEditMode
        {
            get { return _IsInEditMode; }
        }


        /// <summary>
        /// Starts checked. Each set raises CurveChanged and PropertyChanged even when the value is
        /// unchanged, and Initialize forces it to true on the first load in notebook mode.
        /// </summary>
        private bool _IsPredictedChecked = true;
        /// <summary>
        /// Bool to determine if the Use Predicted RB is checked
        /// </summary>
        public bool IsPredictedChecked
        {
            get { return this._IsPredictedChecked; }
            set
            {
                    this._IsPredictedChecked = value;
                    OnCurveChanged();
                    OnPropertyChanged(_IsPredictedCheckedEventArgs);
            }
        }

        /// <summary>
        /// Initialize sets this to true together with IsPredictedChecked on the first load in
        /// notebook mode.
        /// </summary>
        private bool _IsMeasuredChecked;

        /// <summary>
        /// Bool to determine if the Use Measured RB is checked.
        /// </summary>
        public bool IsMeasuredChecked
        {
            get { return this._IsMeasuredChecked; }
            set
            {
                    this._IsMeasuredChecked = value;
                    OnCurveChanged();
                    OnPropertyChanged(_IsMeasuredCheckedEventArgs);
            }
        }

        /// <summary>
        /// Initialize sets this to true when the Use Measured option of either side is enabled.
        /// </summary>
        private bool _IsMeasuredEnabled;

        /// <summary>
        /// Determine if the Use Measured RB is enabled or not .
        /// </summary>
        public bool IsMeasuredEnabled
        {
            get { return this._IsMeasuredEnabled; }
            set
            {
                    this._IsMeasuredEnabled = value;
                    OnPropertyChanged(_IsMeasuredEnabledEventArgs);
            }
        }

        /// <summary>
        /// Initialize enables this only when the left measured curve has at least one assigned
        /// frequency. A chart edit that makes the working curve differ from the reference also
        /// enables it.
        /// </summary>
        private bool _IsUseMeasuredLeftEnabled;
        /// <summary>
        /// Determine if the Left side Use Measured RB is enabled or not .
        /// </summary>
        public bool IsUseMeasuredLeftEnabled
        {
            get { return this._IsUseMeasuredLeftEnabled; }
            set
            {
                    this._IsUseMeasuredLeftEnabled = value;
                    OnPropertyChanged(_IsUseMeasuredLeftEnabledEventArgs);
            }
        }

        private bool _IsUseMeasuredRightEnabled;
        /// <summary>
        /// Determine if the Right side Use Measured RB is enabled or not .
        /// </summary>
        public bool IsUseMeasuredRightEnabled
        {
            get { return this._IsUseMeasuredRightEnabled; }
            set
            {
                    this._IsUseMeasuredRightEnabled = value;
                    OnPropertyChanged(_IsUseMeasuredRigtEnabledEventArgs);
            }
        }

        /// <summary>
        /// The setter acts only on a real change. It first lets HandleRadioButtonChanges push the
        /// choice to the session in notebook mode, then notifies the view. Setting the same value
        /// does nothing.
        /// </summary>
        private bool _IsUseMeasuredLeftChecked;
        /// <summary>
        /// Bool to determine if the Left side Measured RB is checked.
        /// </summary>
        public bool IsUseMeasuredLeftChecked
        {
            get { return this._IsUseMeasuredLeftChecked; }
            set
            {
                if (this._IsUseMeasuredLeftChecked != value)
                {
                    this._IsUseMeasuredLeftChecked = value;
                    HandleRadioButtonChanges();
                    OnPropertyChanged(IsUseMeasuredLeftCheckedEventArgs);
                }
            }
        }

        private bool _IsUseMeasuredRightChecked;
        /// <summary>
        /// Bool to determine if the Right side Measured RB is checked.
        /// </summary>
        public bool IsUseMeasuredRightChecked
        {
            get { return this._IsUseMeasuredRightChecked; }
            set
            {
                if (this._IsUseMeasuredRightChecked != value)
                {
                    this._IsUseMeasuredRightChecked = value;
                    HandleRadioButtonChanges();
                    OnPropertyChanged(IsUseMeasuredRightCheckedEventArgs);
                }
            }
        }

        /// <summary>
        /// Reference curves are clones of the saved Measured curve, taken at load or after a save.
        /// Edits never touch them, so comparing them with the working curves tells whether anything
        /// changed.
        /// </summary>
        private SysCurve _RightReferenceCurve;
        // This private member stores the special PersistSysCurve for the right side
        public SysCurve RightReferenceCurve
        {
            get { return this._RightReferenceCurve; }
            set
            {
                _RightReferenceCurve = value;
                OnPropertyChanged(_RightReferenceCurveEventArgs);
            }
        }

        /// <summary>
        /// Working curves are separate clones. Chart edits and the point and copy commands modify
        /// them in place or replace them, and SaveChanges stores a clone of them.
        /// </summary>
        private SysCurve _LeftWorkingCurve;
        /// <summary>
        /// This private member stores the special PersistSysCurve for the left side of that changes with user interaction.
        /// </summary>
        public SysCurve LeftWorkingCurve
        {
            get { return this._LeftWorkingCurve; }
            set
            {
                _LeftWorkingCurve = value;
                OnPropertyChanged(_LeftWorkingCurveEventArgs);
            }
        }

        private SysCurve _RightWorkingCurve;
        /// <summary>
        // This private member stores the special PersistSysCurve for the right side of that changes with user interaction.
        /// </summary>
        public SysCurve RightWorkingCurve
        {
            get { return this._RightWorkingCurve; }
            set
            {
                _RightWorkingCurve = value;
                OnPropertyChanged(_RightWorkingCurveEventArgs);
            }
        }

        private SysCurve _LeftReferenceCurve;
        // This private member stores the special PersistSysCurve for the left side
        public SysCurve LeftReferenceCurve
        {
            get { return this._LeftReferenceCurve; }
            set
            {
                _LeftReferenceCurve = value;
                OnPropertyChanged(_LeftReferenceCurveEventArgs);
            }
        }

        /// <summary>
        /// The setter is private; the creation date setters and Initialize keep this string in step
        /// with the dates.
        /// </summary>
        private string _LeftCreationDateString = String.Empty;
        /// <summary>
        /// Date property used to display creation date in view.
        /// </summary>
        public string LeftCreationDateString
        {
            get { return this._LeftCreationDateString; }
            private set
            {
                _LeftCreationDateString = value;
                OnPropertyChanged(_LeftCreationDateStringEventArgs);
            }
        }

        private string _RightCreationDateString = String.Empty;
        /// <summary>
        /// Date property used to display creation date in view.
        /// </summary>
        public string RightCreationDateString
        {
            get { return this._RightCreationDateString; }
            private set
            {
                _RightCreationDateString = value;
                OnPropertyChanged(_RightCreationDateStringEventArgs);
            }
        }

        private string _AccuracyofSelectionString;
        /// <summary>
        /// Label string to display accuracy of Selection text box.
        /// </summary>
        public string AccuracyofSelectionString
        {
            get { return this._AccuracyofSelectionString; }
            private set
            {
                _AccuracyofSelectionString = value;
                OnPropertyChanged(_AccuracyofSelectionStringEventArgs);
            }
        }

        #endregion

        #region public member functions

        // This function adds a point changed by the user to the working curve
        public void AddWorkingPoint(EarSide side, SysCurvePoint point)
        {
            // Points for no ear or both ears are ignored. Otherwise any existing value at the
            // point's frequency is cleared before the point is added.
            if (point == null || side == EarSide.NO_EARS || side == EarSide.BOTH_EARS)
            {
                return;
            }
            this.AddPointToWorkingCurve(side, point);
            this.OnCurveChanged();
        }

        // This function does the removing of changes made by the users from the curve
        public void RemoveWorkingPoint(EarSide side, double freq)
        {
            // Only one ear at a time; NO_EARS and BOTH_EARS return without change.
            if (side == EarSide.NO_EARS || side == EarSide.BOTH_EARS)
            {
                return;
            }

            // The value at that frequency is set to NaN rather than the key being dropped. A
            // frequency that is not on the curve is left alone.
            this.RemovePointFromWorkingCurve(side, freq);

            // Must readd reference comparison curve after removing a point
            this.AddMeasuredCurvesToChartControl(side);

            this.OnCurveChanged();
        }

        // This function loads the saved measurement data into the view model state
        protected void Initialize(bool isInitial)
        {
            // DataUpdated listeners are attached only on the first load and only in notebook mode;
            // the side-specific helpers check edit mode as well.
            if (isInitial && !_IsInEditMode)
            {
                ToggleDataChangeEventListeners(EarSide.BOTH_EARS, true);
            }

            if (_MeasuredDataRight != null)
            {
                // Loads the saved choice and captures it as the default that
                // HasRightRadioButtonsChanged compares against.
                IsUseMeasuredRightChecked = _MeasuredDataRight.UsingMeasured;
                _DefaultMeasuredRightChecked = _MeasuredDataRight.UsingMeasured;
                // Use Measured stays disabled unless the saved measured curve has assigned
                // frequencies. For example, an empty curve gives false and three assigned points
                // give true.
                IsUseMeasuredRightEnabled = false;

                RightCreationDate = _MeasuredDataRight.CreationDate;
                RightCreationDateString = _RightCreationDate == DateTime.MinValue ? String.Empty : _RightCreationDate.ToShortDateString();
                if (_MeasuredDataRight.Measured != null)
                {
                    IsUseMeasuredRightEnabled = _MeasuredDataRight.Measured.AssignedFrequencies.Count > 0;
                    // Two independent clones: the reference stays fixed while the working copy is
                    // edited, so HasRightCurveChanged can detect edits. When Measured is null, the
                    // previous clones are kept.
                    RightReferenceCurve = _MeasuredDataRight.Measured.Clone();
                    RightWorkingCurve = _MeasuredDataRight.Measured.Clone();
                }

                // In notebook mode, and outside an internal update, this selects the transducer
                // entry whose ID equals the saved Transducer's enum name. Nothing changes if no
                // entry matches or no value is selected yet.
                if (!_IsInEditMode && _TransducerRight != null && !_IsInternalUpdate)
                {
                    PreferenceValue transducerValueRight = _TransducerRight.Values.Find(x => x.ID == _MeasuredDataRight.Transducer.ToString());
                    // Compares IDs, so a matching entry that is already the current value is not
                    // reassigned.
                    if (transducerValueRight != null && _TransducerRight.Value != null && transducerValueRight.ID != _TransducerRight.Value.ID)
                    {
                        _TransducerRight.Value = transducerValueRight;
                    }
                }
            }

            // The left side follows the same steps as the right: saved choice and default,
            // creation date, enablement, the two clones, and transducer sync.
            if (_MeasuredDataLeft != null)
            {
                IsUseMeasuredLeftChecked = _MeasuredDataLeft.UsingMeasured;
                _DefaultMeasuredLeftChecked = _MeasuredDataLeft.UsingMeasured;
                IsUseMeasuredLeftEnabled = false;
                LeftCreationDate = _MeasuredDataLeft.CreationDate;
                LeftCreationDateString = _LeftCreationDate == DateTime.MinValue ? String.Empty : _LeftCreationDate.ToShortDateString();
                if (_MeasuredDataLeft.Measured != null)
                {
                    IsUseMeasuredLeftEnabled = _MeasuredDataLeft.Measured.AssignedFrequencies.Count > 0;

                    LeftReferenceCurve = _MeasuredDataLeft.Measured.Clone();
                    LeftWorkingCurve = _MeasuredDataLeft.Measured.Clone();
                }

                if (!_IsInEditMode && _TransducerLeft != null && !_IsInternalUpdate)
                {
                    PreferenceValue transducerValueLeft = _TransducerLeft.Values.Find(x => x.ID == _MeasuredDataLeft.Transducer.ToString());
                    if (transducerValueLeft != null && _TransducerLeft.Value != null && _TransducerLeft.Value.ID != transducerValueLeft.ID)
                    {
                        _TransducerLeft.Value = transducerValueLeft;
                    }
                }
            }
            // The shared Use Measured option is enabled when either ear has measured points.
            IsMeasuredEnabled = IsUseMeasuredLeftEnabled || IsUseMeasuredRightEnabled;

            // The first load in notebook mode shows both the predicted and the measured curves.
            if (isInitial && !IsInEditMode)
            {
                IsPredictedChecked = true;
                IsMeasuredChecked = true;
            }

            // Refreshes the age fields from the patient on every call, including after a save or a
            // DataUpdated reload.
            InitializeAccuracyOfSelectionString();
        }

        // This function assigns the Right Chart that was loaded through the UI
        private void ExecuteRightChartLoaded(RecdReugChart chart)
        {
            // Listeners are removed before being added, so loading the same chart again does not
            // double-subscribe. The curves are assigned before listening starts. Both toggles do
            // nothing outside edit mode.
            if (chart != null)
            {
                this._ChartRight = chart;
                ToggleChartEventListeners(EarSide.RIGHT_EAR, false);
                this.AddCurvesToChartControl(EarSide.RIGHT_EAR);
                ToggleChartEventListeners(EarSide.RIGHT_EAR, true);
            }
        }

        // This function assigns the Left Chart that was loaded through the UI
        private void ExecuteLeftChartLoaded(RecdReugChart chart)
        {
            if (chart != null)
            {
                this._ChartLeft = chart;
                ToggleChartEventListeners(EarSide.LEFT_EAR, false);
                this.AddCurvesToChartControl(EarSide.LEFT_EAR);
                ToggleChartEventListeners(EarSide.LEFT_EAR, true);
            }            
        }

        // This function updates the measured data changes of the curve
        public void UpdateMeasuredDataChanges()
        {
            // Assigns both working curves to their charts again, then raises CurveChanged.
            this.AddMeasuredCurvesToChartControl(EarSide.BOTH_EARS);
            this.OnCurveChanged();
        }

        // This function saves the changes made by the user to the respective curves
        protected void SaveChanges(DirtyFlagMeasurementData rightDirtyFlagMeasurementData, DirtyFlagMeasurementData leftDirtyFlagMeasurementData)
        {
                // Flags are gathered in a local copy and written once in finally. A change to only
                // one ear, or an exception part-way through, still records the flags gathered so
                // far; the exception then propagates.
                DirtyFlagMeasurementData tempSessionDataDirtyFlag = _Session.MeasurementDataDirtyFlag;
                try
                {
                    // A side is saved when its curve was edited, when its predicted value was
                    // marked changed, or when its Use Measured check differs from the loaded
                    // default.
                    if (this.HasRightCurveChanged() || _HasPredictedValueRightChanged || this.HasRightRadioButtonsChanged())
                    {
                        tempSessionDataDirtyFlag |= rightDirtyFlagMeasurementData;
                        _MeasuredDataRight.UsingMeasured = this.IsUseMeasuredRightChecked;
                        _MeasuredDataRight.CreationDate = this.RightCreationDate;
                        // The transducer is parsed from the selected preference ID by enum member
                        // name. Enum.Parse throws if the ID is not a member name, and the finally
                        // block still runs.
                        _MeasuredDataRight.Transducer = (Acoustic_Transform_Procedures)Enum.Parse(typeof(Acoustic_Transform_Procedures),_TransducerRight.Value.ID);
                        // A clone is stored, so later edits to the working curve do not alter the
                        // saved record before the next save.
                        _MeasuredDataRight.Measured = this.RightWorkingCurve.Clone();
                        // The data type comes from the flag the caller passed.
                        // DF_RECD_RIGHT saves as RECD and any other flag saves as REUG.
                        // For example, passing DF_REUG_RIGHT stores the data under
                        // REUG.
                        this._Session.SetRealEarMeasurementData(EarSide.RIGHT_EAR, rightDirtyFlagMeasurementData == DirtyFlagMeasurementData.DF_RECD_RIGHT ? RemDataType.RECD : RemDataType.REUG, _MeasuredDataRight);
                        // Reference and working curves are recloned from the just-saved Measured
                        // curve, so HasRightCurveChanged reports no change until the next edit.
                        this.RightReferenceCurve = this.MeasuredRight.Clone();
                        this.RightWorkingCurve = this.MeasuredRight.Clone();
                    }

                    if (this.HasLeftCurveChanged() || _HasPredictedValueLeftChanged || this.HasLeftRadioButtonsChanged())
                    {
                        tempSessionDataDirtyFlag |= leftDirtyFlagMeasurementData;

                        _MeasuredDataLeft.UsingMeasured = this.IsUseMeasuredLeftChecked;
                        _MeasuredDataLeft.CreationDate = this.LeftCreationDate;
                        _MeasuredDataLeft.Transducer = (Acoustic_Transform_Procedures)Enum.Parse(typeof(Acoustic_Transform_Procedures), _TransducerLeft.Value.ID);
                        _MeasuredDataLeft.Measured = this.LeftWorkingCurve.Clone();

                        // As on the right side, DF_RECD_LEFT saves as RECD and any other flag
                        // saves as REUG.
                        this._Session.SetRealEarMeasurementData(EarSide.LEFT_EAR, leftDirtyFlagMeasurementData == DirtyFlagMeasurementData.DF_RECD_LEFT ? RemDataType.RECD : RemDataType.REUG, _MeasuredDataLeft);
                        this.LeftReferenceCurve = this.MeasuredLeft.Clone();
                        this.LeftWorkingCurve = this.MeasuredLeft.Clone();
                    }
                }
                finally
                {
                    //Setting this out of the 'if' checks so changes to only one ear will also update the session dirty flag.
                    if (_Session.MeasurementDataDirtyFlag != tempSessionDataDirtyFlag)
                    {
                        // The assignment is skipped when nothing new was ORed in. For example, a
                        // session flag that already holds DF_RECD_LEFT, with DF_RECD_LEFT added,
                        // stays equal.
                        _Session.MeasurementDataDirtyFlag = tempSessionDataDirtyFlag;
                    }

                    // Clears the predicted-value markers, then reloads the saved records, which
                    // resets the defaults, clones and flags. Finally both charts are redrawn with
                    // predicted and measured curves.
                    _HasPredictedValueRightChanged = false;
                    _HasPredictedValueLeftChanged = false;
                    this.Initialize(false); //  Re-Initialize the default values
                    this.AddCurvesToChartControl(EarSide.BOTH_EARS); // Draw graphs
                }              
         }

        // This function populates the estimated values 
        protected void PopulateEstimatedValues(RemDataType remDataType, EarSide side, bool isInitial = false)
        {
            // For each requested side, parses the selected transducer, fetches estimates for it
            // and records a changed transducer on the saved record. In notebook mode, outside the
            // initial call, the session dirty flag is then set to that side's RECD or REUG value,
            // chosen by the record's DataType.
            Acoustic_Transform_Procedures transDucer = default(Acoustic_Transform_Procedures);

             //Left ear has the PreferenceValue_LeftEarTransducer populated first and provides the Transducer value for the Estimate value call
             if (side == EarSide.BOTH_EARS || side == EarSide.LEFT_EAR)
             {
                 // Assumes the left preference and its Value are set; a null Value throws here.
                 PreferenceValue _PreferenceValue_LeftEarTransducer = _TransducerLeft.Value;

                 transDucer = (Acoustic_Transform_Procedures)Enum.Parse(typeof(Acoustic_Transform_Procedures), _PreferenceValue_LeftEarTransducer.ID.ToString());
                 // A failed estimate call yields null; the null is stored and CurveChanged is
                 // still raised.
                 EstimatedLeft = GetEstimatedValues(remDataType, transDucer);
                 if (transDucer != _MeasuredDataLeft.Transducer)
                 {
                     _MeasuredDataLeft.Transducer = transDucer;
                     if (!_IsInEditMode && !isInitial)
                     {
                         // The session flag is set to exactly this side's flag, e.g. DF_RECD_LEFT
                         // for a left RECD record.
                         _Session.MeasurementDataDirtyFlag = _MeasuredDataLeft.DataType == RemDataType.RECD ? DirtyFlagMeasurementData.DF_RECD_LEFT : DirtyFlagMeasurementData.DF_REUG_LEFT;
                     }
                 }
             }

            // Right ear has the PreferenceValue_RightEarTransducer populated first and provides the Transducer value for the Estimate value call
             if (side == EarSide.BOTH_EARS || side == EarSide.RIGHT_EAR)
             {
                 PreferenceValue _PreferenceValue_RightEarTransducer = _TransducerRight.Value;

                 // For BOTH_EARS, the shared local is overwritten by the right transducer after
                 // the left one has been used.
                 transDucer = (Acoustic_Transform_Procedures)Enum.Parse(typeof(Acoustic_Transform_Procedures), _PreferenceValue_RightEarTransducer.ID.ToString());
                 EstimatedRight = GetEstimatedValues(remDataType, transDucer);
                 if (_MeasuredDataRight.Transducer != transDucer)
                 {
                     _MeasuredDataRight.Transducer = transDucer;
                     if (!_IsInEditMode && !isInitial)
                     {
                         _Session.MeasurementDataDirtyFlag = _MeasuredDataRight.DataType == RemDataType.RECD ? DirtyFlagMeasurementData.DF_RECD_RIGHT : DirtyFlagMeasurementData.DF_REUG_RIGHT;
                     }
                 }
             }
        }

        public bool HaveChanges()
        {
            // True if either working curve differs from its reference, either predicted marker is
            // set, or either Use Measured check differs from its loaded default.
            return this.HaveCurvesChanged() || this._HasPredictedValueRightChanged || this._HasPredictedValueLeftChanged || this.HasRadioButtonsChanged();
        }

        public bool HaveCurvesChanged()
        {
            // Both sides are evaluated; each is false when its reference curve is null.
            bool rightCurveChanged = this.HasRightCurveChanged();
            bool leftCurveChanged = this.HasLeftCurveChanged();
            return rightCurveChanged || leftCurveChanged;
        }

        public bool HasRightCurveChanged()
        {
            return this.HasCurveChanged(this.RightReferenceCurve, this.RightWorkingCurve);
        }

        public bool HasLeftCurveChanged()
        {
            return this.HasCurveChanged(this.LeftReferenceCurve, this.LeftWorkingCurve);
        }

        private void ExecuteRemovePointLeftSide()
        {
            // Uses the frequency last reported by the left chart; nothing happens when none has
            // been reported.
            if (!double.IsNaN(this._CurrentLeftFrequency))
            {
                this.RemoveWorkingPoint(EarSide.LEFT_EAR, this._CurrentLeftFrequency);
            }
        }

        private bool CanExecuteRemovePointLeftSide()
        {
            // Enabled only when a frequency was reported and the left working curve has a point
            // assigned at exactly that frequency value.
            if (!double.IsNaN(this._CurrentLeftFrequency) && this.LeftWorkingCurve != null && this.LeftWorkingCurve.AssignedFrequencies.Contains(this._CurrentLeftFrequency))
            {
                return true;
            }
            return false;
        }

        private void ExecuteRemovePointRightSide()
        {
            if (!double.IsNaN(this._CurrentRightFrequency))
            {
                this.RemoveWorkingPoint(EarSide.RIGHT_EAR, this._CurrentRightFrequency);
            }
        }

        private bool CanExecuteRemovePointRightSide()
        {
            // Same test on the right side, using the right chart's last reported frequency.
            if (!double.IsNaN(this._CurrentRightFrequency) && this.RightWorkingCurve != null && this.RightWorkingCurve.AssignedFrequencies.Contains(this._CurrentRightFrequency))
            {
                return true;
            }
            return false;
        }

        private void ExecuteRemoveAllPointsLeftSide()
        {
            // Clears every pair of the working curve in place, then assigns the curve to the chart
            // again so the emptied curve is shown. The reference is untouched, so HaveChanges
            // reports the clear.
            SysCurve curveToClear = this.GetWorkingCurve(EarSide.LEFT_EAR);
            if (curveToClear != null)
            {
                curveToClear.Pairs.Clear();

                // Must readd reference comparison curve after removing a point
                this.AddMeasuredCurvesToChartControl(EarSide.LEFT_EAR);

                this.OnCurveChanged();
            }
        }

        private bool CanExecuteRemoveAllPointsLeftSide()
        {
            // Remove All needs at least one assigned frequency on this side.
            return CanCopyOrRemove(EarSide.LEFT_EAR);
        }

        private void ExecuteRemoveAllPointsRightSide()
        {
            // Right-side counterpart; clearing the right working curve leaves the left curve and
            // both references unchanged.
            SysCurve curveToClear = this.GetWorkingCurve(EarSide.RIGHT_EAR);
            if (curveToClear != null)
            {
                curveToClear.Pairs.Clear();

                // Must readd reference comparison curve after removing a point
                this.AddMeasuredCurvesToChartControl(EarSide.RIGHT_EAR);

                this.OnCurveChanged();
            }
        }

        private bool CanExecuteRemoveAllPointsRightSide()
        {
            return CanCopyOrRemove(EarSide.RIGHT_EAR);
        }

        private void ExecuteCopyAllPointsFromLeftToRight()
        {
            // rightCurve holds the left working curve. Its clone replaces the right working curve,
            // and then the left creation date and the Use Measured enabled and checked states are
            // copied to the right.
            SysCurve rightCurve = this.GetWorkingCurve(EarSide.LEFT_EAR);
            if (rightCurve != null)
            {
                this.RightWorkingCurve = rightCurve.Clone();
                CopyMeasuredParamsValue(EarSide.LEFT_EAR);

                this.AddMeasuredCurvesToChartControl(EarSide.RIGHT_EAR);
                OnCurveChanged();
            }
        }

        private bool CanExecuteCopyAllPointsFromLeftToRight()
        {
            // Copying needs points on the source side, here the left.
            return CanCopyOrRemove(EarSide.LEFT_EAR);
        }

        private void ExecuteCopyAllPointsFromRightToLeft()
        {
            // Mirror of the left-to-right copy: the right working curve's clone replaces the left
            // one, and the right-side date and Use Measured states follow.
            SysCurve leftCurve = this.GetWorkingCurve(EarSide.RIGHT_EAR);
            if (leftCurve != null)
            {
                this.LeftWorkingCurve = leftCurve.Clone();
                CopyMeasuredParamsValue(EarSide.RIGHT_EAR);

                this.AddMeasuredCurvesToChartControl(EarSide.LEFT_EAR);
                OnCurveChanged();
            }
        }

        private bool CanExecuteCopyAllPointsFromRightToLeft()
        {
            return CanCopyOrRemove(EarSide.RIGHT_EAR);
        }

        private void ExecuteCopyLeftSideToRightSide()
        {
            // Same as the copy above, except that CopyParamsFromOneSidetoOther also copies the
            // left transducer selection to the right preference.
            SysCurve rightCurve = this.GetWorkingCurve(EarSide.LEFT_EAR);
            if (rightCurve != null)
            {
                this.RightWorkingCurve = rightCurve.Clone();
                CopyParamsFromOneSidetoOther(EarSide.LEFT_EAR);

                this.AddMeasuredCurvesToChartControl(EarSide.RIGHT_EAR);
                OnCurveChanged();
            }
        }

        private bool CanExecuteCopyLeftSideToRightSide()
        {
            return this.CanCopyOrRemove(EarSide.LEFT_EAR);
        }

        private void ExecuteCopyRightSideToLeftSide()
        {
            // Mirror of the full left-to-right copy, including the transducer selection moving
            // from right to left.
            SysCurve leftCurve = this.GetWorkingCurve(EarSide.RIGHT_EAR);
            if (leftCurve != null)
            {
                this.LeftWorkingCurve = leftCurve.Clone();
                CopyParamsFromOneSidetoOther(EarSide.RIGHT_EAR);

                this.AddMeasuredCurvesToChartControl(EarSide.LEFT_EAR);
                OnCurveChanged();
            }
        }

        private bool CanExecuteCopyRightSideToLeftSide()
        {
            return this.CanCopyOrRemove(EarSide.RIGHT_EAR);
        }

        /// <summary>
        /// Returns false for NO_EARS and BOTH_EARS. For a single ear it is true only when that
        /// ear's working curve exists and has at least one assigned frequency.
        /// </summary>
        private bool CanCopyOrRemove(EarSide side)
        {
            bool canExecuteCommand = false;
            switch (side)
            {
                case EarSide.NO_EARS:
                case EarSide.BOTH_EARS:
                    break;
                default:
                    SysCurve c = this.GetWorkingCurve(side);
                    canExecuteCommand = (c != null && c.AssignedFrequencies.Count > 0);
                    break;
            }
            return canExecuteCommand;
        }
        #endregion

        #region private member functions
        private void InitializeDesignFields()
        {
            // The base class reads the entries of the given type; which table is used depends on
            // IsInDesignMode in the constructor.
            base.AddStrings(typeof(DesignTimeStringIDs));
        }

        private void InitializeRunTimeFields()
        {
            base.AddStrings(typeof(RunTimeStringIDs));
        }

        /// <summary>
        /// In notebook mode, a Use Measured change is written to the saved record and flagged at
        /// once. This happens for each side whose saved measured curve has points and whose check
        /// differs from the loaded default. In edit mode the change waits for SaveChanges.
        /// </summary>
        private void HandleRadioButtonChanges()
        {
            if (!_IsInEditMode)
            {
                if (this._MeasuredDataRight != null && this._MeasuredDataRight.Measured != null && this._MeasuredDataRight.Measured.AssignedFrequencies.Count > 0 && this.HasRightRadioButtonsChanged())
                {
                    this._MeasuredDataRight.UsingMeasured = this.IsUseMeasuredRightChecked;
                    // Sets the session flag to that side's RECD or REUG value, chosen by the
                    // record's DataType.
                    this._Session.MeasurementDataDirtyFlag = this._MeasuredDataRight.DataType == RemDataType.RECD ? DirtyFlagMeasurementData.DF_RECD_RIGHT : DirtyFlagMeasurementData.DF_REUG_RIGHT;
                }

                if (this._MeasuredDataLeft != null && this._MeasuredDataLeft.Measured != null && this._MeasuredDataLeft.Measured.AssignedFrequencies.Count > 0 && this.HasLeftRadioButtonsChanged())
                {
                    this._MeasuredDataLeft.UsingMeasured = this.IsUseMeasuredLeftChecked;
                    this._Session.MeasurementDataDirtyFlag = this._MeasuredDataLeft.DataType == RemDataType.RECD ? DirtyFlagMeasurementData.DF_RECD_LEFT : DirtyFlagMeasurementData.DF_REUG_LEFT;
                }
            }
        }

        private bool HasRadioButtonsChanged()
        {
            return this.HasRightRadioButtonsChanged() || this.HasLeftRadioButtonsChanged();
        }

        private bool HasRightRadioButtonsChanged()
        {
            // Compares with the value captured by Initialize; for example, loaded false and now
            // checked gives true.
            if (this.IsUseMeasuredRightChecked != this._DefaultMeasuredRightChecked)
            {
                return true;
            }
            return false;
        }

        private bool HasLeftRadioButtonsChanged()
        {
            if (this.IsUseMeasuredLeftChecked != this._DefaultMeasuredLeftChecked)
            {
                return true;
            }
            return false;
        }

        private bool HasCurveChanged(SysCurve referenceCurve, SysCurve curve)
        {
            // False when there is no reference curve. Otherwise SysCurve.Equals decides, with the
            // working curve as its argument.
            return (referenceCurve != null && (!referenceCurve.Equals(curve)));
        }

        private void AddPointToWorkingCurve(EarSide side, SysCurvePoint point)
        {
            if (point == null || side == EarSide.NO_EARS || side == EarSide.BOTH_EARS)
            {
                return;
            }
            // Clears the old value at this frequency before adding the new point under the same
            // frequency key.
            double freq = point.Frequency;

            this.RemovePointFromWorkingCurve(side, freq);
            SysCurve curve = this.GetWorkingCurve(side);
            if (curve != null)
            {
                curve.Pairs.Add(freq, point);
            }
        }

        private void RemovePointFromWorkingCurve(EarSide side, double freq)
        {
            SysCurve curve = this.GetWorkingCurve(side);
            if (curve == null)
            {
                return;
            }

            if (curve.Pairs.ContainsKey(freq))
            {
                // The entry is kept and its value set to NaN.
                curve[freq] = double.NaN;
            }
        }

        private SysCurve GetWorkingCurve(EarSide side)
        {
            if (side == EarSide.NO_EARS || side == EarSide.BOTH_EARS)
            {
                return null;
            }
            // Only LEFT_EAR maps to the left curve; the other single-side value returns the right
            // working curve.
            return (side == EarSide.LEFT_EAR) ? this.LeftWorkingCurve : this.RightWorkingCurve;
        }

        private void InitializeAccuracyOfSelectionString()
        {
            // Skipped when there is no session patient or when AgeInMonths is -1, which leaves the
            // previous age values. For example, 30 months gives 2 years and 6 months, both
            // visible. 5 months gives 0 years with only months visible, and 240 months gives 20
            // years with months hidden.
            if (_Session != null && _Session.Patient != null)
            {
                int months = _Session.Patient.AgeInMonths;
                if (months != -1)
                {
                    AgeYear = months / 12;
                    AgeMonthsAfterYears = months % 12;
                    // Months are shown only under 18 years and only when nonzero. For example, 220
                    // months is 18 years and 4 months and shows years only.
                    IsMonthsVisible = AgeYear < 18 && AgeMonthsAfterYears > 0;
                    IsYearsVisible = AgeYear >= 1;
                }
            }
        }

        /// <summary>
        /// side names the source ear. LEFT_EAR copies the left date and Use Measured enabled and
        /// checked states to the right; RIGHT_EAR does the reverse. Setting the checked state can
        /// trigger HandleRadioButtonChanges for the target side.
        /// </summary>
        private void CopyMeasuredParamsValue(EarSide side)
        {

            if (side == EarSide.BOTH_EARS || side == EarSide.NO_EARS) return;
            else if (side == EarSide.LEFT_EAR)
            {
                RightCreationDate = LeftCreationDate;
                IsUseMeasuredRightEnabled = IsUseMeasuredLeftEnabled;
                IsUseMeasuredRightChecked = IsUseMeasuredLeftChecked;
            }
            else
            {
                LeftCreationDate = RightCreationDate;
                IsUseMeasuredLeftEnabled = IsUseMeasuredRightEnabled;
                IsUseMeasuredLeftChecked = IsUseMeasuredRightChecked;
            }
        }

        /// <summary>
        /// Also copies the selected transducer value from the source preference to the target
        /// preference; both preferences must be set.
        /// </summary>
        private void CopyParamsFromOneSidetoOther(EarSide side)
        {
            if (side != EarSide.BOTH_EARS && side != EarSide.NO_EARS)
            {
                CopyMeasuredParamsValue(side);

                if (side == EarSide.LEFT_EAR)
                {
                    _TransducerRight.Value = _TransducerLeft.Value;
                }
                else
                {
                    _TransducerLeft.Value = _TransducerRight.Value;
                }
            }
        }

        // This function does the task of populating transducer preferences in the view model
        protected PreferenceEnum GetTransducerPreference(EarSide side, string preferenceString, string remDataType)
        {
            // An existing preference for the side is returned as it is; the result is not stored
            // in the field here.
            PreferenceEnum preference = (side == EarSide.RIGHT_EAR) ? _TransducerRight : _TransducerLeft;
            RealEarMeasurementData savedMeasurementData = (side == EarSide.RIGHT_EAR) ? _MeasuredDataRight : _MeasuredDataLeft;

            if (preference == null)
            {
                preference = new PreferenceEnum();
                // With a blank preference name, the result is an empty PreferenceEnum with no
                // handlers attached.
                if (!string.IsNullOrWhiteSpace(preferenceString))
                {
                    // Looks up the named preference on Session.Instance rather than on the
                    // injected _Session, and works on the value returned by Utils.Clone. A null
                    // result throws DFuseException naming the data type.
                    PreferenceEnum sourcePreference = (PreferenceEnum)Session.Instance.FindPreference(preferenceString);
                    preference = Utils.Clone(sourcePreference) as PreferenceEnum;
                    if (preference == null)
                    {
                        throw new DFuseException("No " + remDataType + " Preference cloned", ExceptionSeverity.Intermediate);
                    }

                    // The selection falls back in order. First comes the source's default, if the
                    // clone has an entry with its ID; else the clone's first value, which is
                    // logged. Finally the saved record's transducer, when nonzero and found,
                    // overrides both. E.g. source default A and saved transducer B present gives
                    // B.
                    PreferenceValue defaultPreferenceValue = null;
                    if (sourcePreference.DefaultValue != null)
                    {
                        defaultPreferenceValue = preference.Values.Find(p => p.ID == sourcePreference.DefaultValue.ID);
                    }
                    if (defaultPreferenceValue != null)
                    {
                        preference.DefaultValue = defaultPreferenceValue;
                        preference.Value = defaultPreferenceValue;
                    }
                    else
                    {
                        Logger.LogData(remDataType + " preference missing, use first one", false);
                        if (preference.Values != null && preference.Values.Count > 0)
                        {
                            preference.DefaultValue = preference.Value = preference.Values.FirstOrDefault();
                        }
                    }

                    if (savedMeasurementData != null && savedMeasurementData.Transducer != 0)
                    {
                        defaultPreferenceValue = preference.Values.Find(p => p.ID == savedMeasurementData.Transducer.ToString());
                        if (defaultPreferenceValue != null)
                        {
                            preference.DefaultValue = preference.Value = defaultPreferenceValue;
                        }
                    }

                    if (side == EarSide.LEFT_EAR)
                    {
                        // Removing before adding keeps exactly one subscription. Removing a new
                        // delegate works because delegates with the same target and method compare
                        // equal.
                        preference.PropertyChanged -= new PropertyChangedEventHandler(TransducerLeft_PropertyChanged);
                        preference.PropertyChanged += new PropertyChangedEventHandler(TransducerLeft_PropertyChanged);
                    }
                    else
                    {
                        preference.PropertyChanged -= new PropertyChangedEventHandler(TransducerRight_PropertyChanged);
                        preference.PropertyChanged += new PropertyChangedEventHandler(TransducerRight_PropertyChanged);
                    }
                }
            }
            return preference;
        }

        /// <summary>
        /// Derived classes react to transducer selection changes here; GetTransducerPreference
        /// attaches these handlers and Dispose detaches them.
        /// </summary>
        protected abstract void TransducerLeft_PropertyChanged(object sender, PropertyChangedEventArgs e);
        protected abstract void TransducerRight_PropertyChanged(object sender, PropertyChangedEventArgs e);

        /// <summary>
        /// Assigns the working curve objects themselves to each present chart's MeasuredCurve; a
        /// chart that has not loaded yet is skipped.
        /// </summary>
        private void AddMeasuredCurvesToChartControl(EarSide earSide)
        {
            if (earSide == EarSide.BOTH_EARS || earSide == EarSide.LEFT_EAR)
            {
                if (this._ChartLeft != null)
                {
                    this._ChartLeft.MeasuredCurve = this.LeftWorkingCurve;
                }
            }

            if (earSide == EarSide.BOTH_EARS || earSide == EarSide.RIGHT_EAR)
            {
                if (this._ChartRight != null)
                {
                    this._ChartRight.MeasuredCurve = this.RightWorkingCurve;
                }
            }
        }

        /// <summary>
        /// Assigns the estimated curves from the saved records to each present chart's
        /// PredictedCurve; the saved records must be set for the sides requested.
        /// </summary>
        protected void AddPredictedCurvesToChartControl(EarSide earSide)
        {
            if (earSide == EarSide.BOTH_EARS || earSide == EarSide.LEFT_EAR)
            {
                if (this._ChartLeft != null)
                {
                    this._ChartLeft.PredictedCurve = this.EstimatedLeft;
                }
            }

            if (earSide == EarSide.BOTH_EARS || earSide == EarSide.RIGHT_EAR)
            {
                if (this._ChartRight != null)
                {
                    this._ChartRight.PredictedCurve = this.EstimatedRight;
                }
            }
        }

        // This function adds the Curves to the chart control object if the object's corresponding code behind member stores a valid object
        private void AddCurvesToChartControl(EarSide earSide)
        {
            // Predicted curves first, then measured ones, each only for charts already loaded.
            this.AddPredictedCurvesToChartControl(earSide);
            this.AddMeasuredCurvesToChartControl(earSide);
        }

        // This function toggles the chart event listeners
        private void ToggleRightChartEventListeners(bool attach)
        {
            // Attach and detach use matching handlers, so detaching removes what attaching added.
            // Nothing happens before the chart is loaded.
            if (this._ChartRight != null)
            {
                if (attach)
                {
                    _ChartRight.MeasuredCurveChangedEvent += new EventHandler<MeasuredPointChangedEventArgs>(this.OnChartRight_MeasuredCurveChangedEvent);
                    _ChartRight.CurrentFrequncyChangedEvent += new EventHandler<MeasuredPointChangedEventArgs>(this.OnChartRight_CurrentFrequencyChangedEvent);
                }
                else
                {
                    _ChartRight.MeasuredCurveChangedEvent -= new EventHandler<MeasuredPointChangedEventArgs>(this.OnChartRight_MeasuredCurveChangedEvent);
                    _ChartRight.CurrentFrequncyChangedEvent -= new EventHandler<MeasuredPointChangedEventArgs>(this.OnChartRight_CurrentFrequencyChangedEvent);
                }
            }
        }

        // This function toggles (adds/removes) specified event listeners to their respective charts
        private void ToggleChartEventListeners(EarSide side, bool attach)
        {
            // Chart listeners are managed only in edit mode; EarSideExtensions.ContainsSide lets
            // BOTH_EARS reach both sides.
            if (side != EarSide.NO_EARS)
            {
                if (EarSideExtensions.ContainsSide(side, EarSide.RIGHT_EAR) && this._IsInEditMode)
                {
                    this.ToggleRightChartEventListeners(attach);
                }
                if (EarSideExtensions.ContainsSide(side, EarSide.LEFT_EAR) && this._IsInEditMode)
                {
                    this.ToggleLeftChartEventListeners(attach);
                }
            }
        }

        // This function toggles the chart event listeners
        private void ToggleLeftChartEventListeners(bool attach)
        {
            if (this._ChartLeft != null)
            {
                if (attach)
                {
                    _ChartLeft.MeasuredCurveChangedEvent += new EventHandler<MeasuredPointChangedEventArgs>(this.OnChartLeft_MeasuredCurveChangedEvent);
                    _ChartLeft.CurrentFrequncyChangedEvent += new EventHandler<MeasuredPointChangedEventArgs>(this.OnChartLeft_CurrentFrequencyChangedEvent);
                }
                else
                {
                    _ChartLeft.MeasuredCurveChangedEvent -= new EventHandler<MeasuredPointChangedEventArgs>(this.OnChartLeft_MeasuredCurveChangedEvent);
                    _ChartLeft.CurrentFrequncyChangedEvent -= new EventHandler<MeasuredPointChangedEventArgs>(this.OnChartLeft_CurrentFrequencyChangedEvent);
                }
            }
        }

        // This function handles the event onces the RealEarMeasurementData Dataupdated even trequires
        private void ToggleDataChangeEventListeners(EarSide side , bool attach)
        {
            // Both side-specific helpers return early in edit mode, so these listeners exist only
            // in notebook mode.
            if (side != EarSide.NO_EARS)
            {
                if (EarSideExtensions.ContainsSide(side, EarSide.RIGHT_EAR))
                {
                    this.ToggleRightDataChangeEventListeners(attach);
                }
                if (EarSideExtensions.ContainsSide(side, EarSide.LEFT_EAR))
                {
                    this.ToggleLeftDataChangeEventListeners(attach);
                }
            }
        }

        // This function toggles the Left data changed event listener
        private void ToggleLeftDataChangeEventListeners(bool attach)
        {
            if (!IsInEditMode)
            {
                if (attach)
                {
                    if(_MeasuredDataLeft != null)
                        _MeasuredDataLeft.DataUpdated += OnRealEarMeasurementDataLeft_DataUpdatedEvent;
                }
                else
                {
                    if (_MeasuredDataLeft != null)
                        _MeasuredDataLeft.DataUpdated -= OnRealEarMeasurementDataLeft_DataUpdatedEvent;
                }
            }
        }

        // This function toggles the right data changed event listener
        private void ToggleRightDataChangeEventListeners(bool attach)
        {
            // Attaching twice would call Initialize twice per update; Initialize attaches only on
            // the first load, and Dispose detaches.
            if (!IsInEditMode)
            {
                if (attach)
                {
                    if (_MeasuredDataRight != null)
                        _MeasuredDataRight.DataUpdated += OnRealEarMeasurementDataRight_DataUpdatedEvent;
                }
                else
                {
                    if (_MeasuredDataRight != null)
                        _MeasuredDataRight.DataUpdated -= OnRealEarMeasurementDataRight_DataUpdatedEvent;
                }
            }
        }

        // This function Gets the estimted values for the respective curves
        private SysCurve GetEstimatedValues(RemDataType remDataType, Acoustic_Transform_Procedures transducer)
        {
            // Creates the helper per call inside using, so it is disposed afterwards. Estimates
            // depend on the data type, the transducer and the patient's age in months. Any
            // exception goes to ExceptionHandler, and null is returned.
            SysCurve estimatedValue = null;
            using (FuseDSLv5WrapperHelper fdsv5 = new FuseDSLv5WrapperHelper())
            {
                try
                {
                    if (fdsv5 != null)
                    {
                        // Assumes _Session.Patient is set; a null patient throws, and the catch
                        // below turns that into a null result.
                        estimatedValue = fdsv5.GetEstimatedValues(remDataType, transducer, this._Session.Patient.AgeInMonths);
                    }
                }
                catch (Exception error)
                {
                    ExceptionHandler.HandleException(error);
                    estimatedValue = null;
                }
            }
            return estimatedValue;
        }

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Raises PropertyChanged with the given cached or new arguments; no-op without
        /// subscribers.
        /// </summary>
        protected void OnPropertyChanged(System.ComponentModel.PropertyChangedEventArgs eventArgs)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, eventArgs);
        }
        #endregion

        // This function remove memory refernece and hence also avoids memory leak(In case there are events attached)
        public void Dispose()
        {
            // Subscribers are dropped first, so the curve resets at the end notify no one. Then
            // the transducer handlers, the chart listeners (edit mode) and the DataUpdated
            // listeners (notebook mode) are detached, and all four curves are released.
            if (PropertyChanged != null)
            {
                PropertyChanged = null;
            }
            if (_TransducerRight != null)
            {
                _TransducerRight.PropertyChanged -= new PropertyChangedEventHandler(TransducerRight_PropertyChanged);
            }
            if (_TransducerLeft != null)
            {
                _TransducerLeft.PropertyChanged -= new PropertyChangedEventHandler(TransducerLeft_PropertyChanged);
            }

            this.ToggleChartEventListeners(EarSide.BOTH_EARS, false);
            this.ToggleDataChangeEventListeners(EarSide.BOTH_EARS, false);
            this.RightReferenceCurve = null;
            this.LeftReferenceCurve = null;
            this.RightWorkingCurve = null;
            this.LeftWorkingCurve = null;
        }
    }
}
