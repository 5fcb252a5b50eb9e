/*
 * Drives a dialog that calibrates DFS on the connected instrument sides one at a time and shows
 * each side's curve, status and progress. PrepareDfsCalibration and ResetViewModel set the dialog
 * up from the session. StartDfsCalibration queues the chosen sides, and CalibrateDfs sends one
 * side to the framework controller. That controller's completion event calls CalibrateDfs again
 * until the queue empties or a failure clears it. Mute state lives in three linked dependency
 * properties whose change callbacks push values to the active products and to each other, with
 * flags that stop the callbacks feeding back. Close, Cancel and the logging toggle move the
 * connection state machine on or change the session.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows;
using System.Windows.Input;
using CyveZo.Fuse.Charting;
using CyveZo.Fuse.Common;
using CyveZo.Fuse.DeviceAccessLayer;
using CyveZo.Fuse.DeviceManager.UI.Common;
using CyveZo.Fuse.DeviceManager.UI.ConnectionStateMachine;
using CyveZo.Fuse.DeviceManager.UI.Models;
using CyveZo.Fuse.Domain.Interfaces;
using CyveZo.Fuse.FrameWorkController.Interfaces;
using CyveZo.Fuse.Library.StringService;
using CyveZo.Fuse.UI.CustomControls;
using CyveZo.Fuse.UI.Support;
using CyveZo.Fuse.Hosts;

namespace CyveZo.Fuse.DeviceManager.UI.ViewModels
{
    /// <summary>
    /// View model for the DFS calibration step of the connection state machine; it reaches the
    /// instruments only through the session and StateMachine.FrameworkController.
    /// </summary>
    public class ConnectionDFSViewModel : ConnectionBaseViewModel
    {
        /// <summary>
        /// Source of the active products, connected side, logging flag and market flag. The
        /// parameterless constructor passes null, and design-mode initialization never reads it.
        /// </summary>
        private readonly ISession _Session;
        /// <summary>
        /// Side currently sent to DfsCalibrateAsync, taken from the head of the queue in
        /// CalibrateDfs.
        /// </summary>
        private EarSide _CurrentSide = EarSide.NO_EARS;
        /// <summary>
        /// Side chosen when Start was pressed. It drives the fitting dongle LED, and after a
        /// failure it is checked again in CalibrationSides so the next Start targets it; each
        /// success narrows it with GetFilteredSide.
        /// </summary>
        private EarSide _CalibrationSide = EarSide.NO_EARS;
        /// <summary>
        /// Holds entries only for sides that were connected at PrepareDfsCalibration, each starting
        /// at 0. Every failed result adds 1, and the count is passed to the next attempt for that
        /// side.
        /// </summary>
        private Dictionary<EarSide, int> _CalibrationFailureCount = new Dictionary<EarSide, int>(); // dictionary key = side, value = failure count
        /// <summary>
        /// Sides still to calibrate in this run, right before left; CalibrateDfs takes one per call
        /// and a failure empties it.
        /// </summary>
        private Queue<EarSide> _CalibrationQueue = new Queue<EarSide>();
        /// <summary>
        /// True from a Stop request or a 99 percent progress report until the completion event;
        /// while true the start/stop command cannot execute.
        /// </summary>
        private bool _IsStoppping = false;
        #region Init and Reset VM
        public ConnectionDFSViewModel() : this(null, null, null) { }
        /// <summary>
        /// Commands are built before the progress view model and the field setup that use them.
        /// </summary>
        public ConnectionDFSViewModel(ISession session, IStringServiceManager stringService, StateMachine connectionStateMachine) :
            base(stringService, connectionStateMachine)
        {
            _Session = session;
            InitializeCommands();
            // Shares the session, string service and state machine; DfsCalibrationProgressChanged
            // writes its Progress.
            ProgressViewModel = new ProgressViewModel(session, stringService, connectionStateMachine);
            ProgressViewModel.IsHiddenWithNoProgress = true;
            if (IsInDesignMode)
            {
                InitializeDesignFields();
            }
            else
            {
                InitializeRunTimeFields();
            }
        }
        /// <summary>
        /// Registers the runtime string IDs and builds the three side options with Both first.
        /// GetCalibrationSide returns the first checked option in this order, and
        /// SetCalibrationIsChecked leaves exactly one option checked.
        /// </summary>
        private void InitializeRunTimeFields()
        {
            AddStrings(typeof(RunTimeStringIDs));
            CalibrationSides = new ObservableCollection<DFSSelection>();
            CalibrationSides.Add(new DFSSelection(EarSide.BOTH_EARS, GetString(RunTimeStringIDs.BothEars), true, true));
            CalibrationSides.Add(new DFSSelection(EarSide.RIGHT_EAR, GetString(RunTimeStringIDs.RightEar), true, false));
            CalibrationSides.Add(new DFSSelection(EarSide.LEFT_EAR, GetString(RunTimeStringIDs.LeftEar), true, false));
        }
        /// <summary>
        /// Fills the view with fixed sample data for design mode: right waiting, left in error,
        /// flat sample curves and literal texts in place of looked-up strings.
        /// </summary>
        private void InitializeDesignFields()
        {
            AddStrings(typeof(DesignTimeStringIDs));
            SetStatus(EarSide.RIGHT_EAR, ConnectionProgressStates.Waiting);
            SetStatus(EarSide.LEFT_EAR, ConnectionProgressStates.Error);
            ProgressViewModel.Progress = 0;
            IsDfsCalibrating = false;
            
            CalibrationSides = new ObservableCollection<DFSSelection>();
            CalibrationSides.Add(new DFSSelection(EarSide.BOTH_EARS, DesignTimeStringIDs.BothEars.Item2, true, true));
            CalibrationSides.Add(new DFSSelection(EarSide.RIGHT_EAR, DesignTimeStringIDs.RightEar.Item2, true, false));
            CalibrationSides.Add(new DFSSelection(EarSide.LEFT_EAR, DesignTimeStringIDs.LeftEar.Item2, true, false));

            // Sample right curve of seven points, each at level 30; the left sample below uses 50
            // so the two charts look different.
            SysCurve curve = new SysCurve(new SortedList<double, SysCurvePoint>());
            curve.Pairs.Add(125, new SysCurvePoint(125, 30));
            curve.Pairs.Add(250, new SysCurvePoint(250, 30));
            curve.Pairs.Add(500, new SysCurvePoint(500, 30));
            curve.Pairs.Add(1000, new SysCurvePoint(1000, 30));
            curve.Pairs.Add(2000, new SysCurvePoint(2000, 30));
            curve.Pairs.Add(4000, new SysCurvePoint(4000, 30));
            curve.Pairs.Add(8000, new SysCurvePoint(8000, 30));
            RightDFSCurve = ChartingHelper.CreateSeriesPointsBasedOnSysCurve(curve, true, DrawingAlignment.Center);

            SysCurve curve2 = new SysCurve(new SortedList<double, SysCurvePoint>());
            curve2.Pairs.Add(125, new SysCurvePoint(125, 50));
            curve2.Pairs.Add(250, new SysCurvePoint(250, 50));
            curve2.Pairs.Add(500, new SysCurvePoint(500, 50));
            curve2.Pairs.Add(1000, new SysCurvePoint(1000, 50));
            curve2.Pairs.Add(2000, new SysCurvePoint(2000, 50));
            curve2.Pairs.Add(4000, new SysCurvePoint(4000, 50));
            curve2.Pairs.Add(8000, new SysCurvePoint(8000, 50));
            LeftDFSCurve = ChartingHelper.CreateSeriesPointsBasedOnSysCurve(curve2, true, DrawingAlignment.Center);
            WindowTitle = DesignTimeStringIDs.CalibrateDFS.Item2;
        }
        private void InitializeCommands()
        {
            // Each command wraps an Execute method and a Can method. The Can methods read
            // view-model state, so IsDfsCalibratingChanged and UpdateIsStopping call
            // RaiseCanExecuteChanged whenever that state changes.
            StartStopCalibrateCommand = new DelegateCommand(c => { this.ExecuteStartStopCalibrate(); }, c => { return this.CanStartStopCalibrate(); });
            CloseCommand = new DelegateCommand(c => { this.ExecuteClose(); }, c => { return this.CanClose(); });
            CancelCommand = new DelegateCommand(c => { this.ExecuteCancel(); }, c => { return this.CanCancel(); });  
            // Acts as a toggle: it passes the negation of the current session flag, so
            // Ctrl+Alt+Shift+L turns logging on when it is off and off when it is on.
            DFSLoggingCommand = new DelegateCommand(c => { this.ExecuteDFSLogging(!_Session.IsDFSLogEnabled); }, c => { return this.CanDFSLogging(!_Session.IsDFSLogEnabled); }, new KeyGesture(Key.L, ModifierKeys.Alt|ModifierKeys.Shift|ModifierKeys.Control));
        }
        #endregion
        #region Properties
        /// <summary>
        /// Title shown by the view; ExecuteDFSLogging rebuilds it from the calibrate and logging
        /// strings.
        /// </summary>
        public static readonly DependencyProperty WindowTitleProperty = DependencyProperty.Register("WindowTitle", typeof(ObjectName), typeof(ConnectionDFSViewModel));
        public ObjectName WindowTitle
        {
            get { return (ObjectName)GetValue(WindowTitleProperty); }
            set { SetValue(WindowTitleProperty, value); }
        }
        /// <summary>
        /// Central busy flag. Its change callback refreshes Close, Cancel and the side options, and
        /// both mute update methods ignore side changes while it is true.
        /// </summary>
        public static readonly DependencyProperty IsDfsCalibratingProperty =
            DependencyProperty.Register("IsDfsCalibrating", typeof(bool), typeof(ConnectionDFSViewModel),
            new PropertyMetadata(OnIsDfsCalibratingChanged));

        public bool IsDfsCalibrating
        {
            get { return (bool)GetValue(IsDfsCalibratingProperty); }
            set { SetValue(IsDfsCalibratingProperty, value); }
        }

        /// <summary>
        /// Static DependencyProperty callback; the type check routes the change to the owning
        /// instance.
        /// </summary>
        private static void OnIsDfsCalibratingChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d != null && d is ConnectionDFSViewModel)
            {
                ((ConnectionDFSViewModel)d).IsDfsCalibratingChanged();
            }
        }

        /// <summary>
        /// Per-side status shown in the view. SetStatus writes both sides for BOTH_EARS, and
        /// UpdateMsgCurve sets Good or Waiting depending on whether the product has a curve.
        /// </summary>
        public static readonly DependencyProperty RightCalibrateStateProperty = DependencyProperty.Register("RightCalibrateState", typeof(ConnectionProgressStates), typeof(ConnectionDFSViewModel));
        public ConnectionProgressStates RightCalibrateState
        {
            get { return (ConnectionProgressStates)GetValue(RightCalibrateStateProperty); }
            set { SetValue(RightCalibrateStateProperty, value); }
        }

        public static readonly DependencyProperty LeftCalibrateStateProperty = DependencyProperty.Register("LeftCalibrateState", typeof(ConnectionProgressStates), typeof(ConnectionDFSViewModel));
        public ConnectionProgressStates LeftCalibrateState
        {
            get { return (ConnectionProgressStates)GetValue(LeftCalibrateStateProperty); }
            set { SetValue(LeftCalibrateStateProperty, value); }
        }

        /// <summary>
        /// Chart series built from the product's curve in UpdateMsgCurve; ResetViewModel replaces
        /// both with empty series.
        /// </summary>
        public static readonly DependencyProperty RightDFSCurveProperty = DependencyProperty.Register("RightDFSCurve", typeof(SeriesPoints), typeof(ConnectionDFSViewModel));
        public SeriesPoints RightDFSCurve
        {
            get { return (SeriesPoints)GetValue(RightDFSCurveProperty); }
            set { SetValue(RightDFSCurveProperty, value); }
        }

        public static readonly DependencyProperty LeftDFSCurveProperty = DependencyProperty.Register("LeftDFSCurve", typeof(SeriesPoints), typeof(ConnectionDFSViewModel));
        public SeriesPoints LeftDFSCurve
        {
            get { return (SeriesPoints)GetValue(LeftDFSCurveProperty); }
            set { SetValue(LeftDFSCurveProperty, value); }
        }

        /// <summary>
        /// Copied from the session market flag in ResetViewModel.
        /// </summary>
        public static readonly DependencyProperty IsChartNordicProperty = DependencyProperty.Register("IsChartNordic", typeof(bool), typeof(ConnectionDFSViewModel));
        public bool IsChartNordic
        {
            get { return (bool)GetValue(IsChartNordicProperty); }
            set { SetValue(IsChartNordicProperty, value); }
        }

        /// <summary>
        /// Set by UpdateChartIsEnabledState from the connected side.
        /// </summary>
        public static readonly DependencyProperty IsRightChartEnabledProperty = DependencyProperty.Register("IsRightChartEnabled", typeof(bool), typeof(ConnectionDFSViewModel));
        public bool IsRightChartEnabled
        {
            get { return (bool)GetValue(IsRightChartEnabledProperty); }
            set { SetValue(IsRightChartEnabledProperty, value); }
        }

        public static readonly DependencyProperty IsLeftChartEnabledProperty = DependencyProperty.Register("IsLeftChartEnabled", typeof(bool), typeof(ConnectionDFSViewModel));
        public bool IsLeftChartEnabled
        {
            get { return (bool)GetValue(IsLeftChartEnabledProperty); }
            set { SetValue(IsLeftChartEnabledProperty, value); }
        }

        /// <summary>
        /// Side options bound to the radio buttons. UpdateRadioButtonIsEnabledState manages their
        /// enabled state and SetCalibrationIsChecked manages their checked state.
        /// </summary>
        public static readonly DependencyProperty CalibrationSidesProperty = DependencyProperty.Register("CalibrationSides", typeof(ObservableCollection<DFSSelection>), typeof(ConnectionDFSViewModel));
        public ObservableCollection<DFSSelection> CalibrationSides
        {
            get { return (ObservableCollection<DFSSelection>)GetValue(CalibrationSidesProperty); }
            set { SetValue(CalibrationSidesProperty, value); }
        }

        public static readonly DependencyProperty ProgressViewModelProperty = DependencyProperty.Register("ProgressViewModel", typeof(ProgressViewModel), typeof(ConnectionDFSViewModel));
        public ProgressViewModel ProgressViewModel
        {
            get { return (ProgressViewModel)GetValue(ProgressViewModelProperty); }
            set { SetValue(ProgressViewModelProperty, value); }
        }
        /// <summary>
        /// Right-side mute shown in the view. A change runs UpdateMute(RIGHT_EAR), which writes it
        /// to the right product when idle and may update IsOnFinishedMuted.
        /// </summary>
        public static readonly DependencyProperty IsRightMutedProperty =
            DependencyProperty.Register(
                "IsRightMuted",
                typeof(bool),
                typeof(ConnectionDFSViewModel),
                new PropertyMetadata(OnIsRightMutedChanged));

        public bool IsRightMuted
        {
            get
            {
                return (bool)GetValue(IsRightMutedProperty);
            }
            set
            {
                SetValue(IsRightMutedProperty, value);
            }
        }

        private static void OnIsRightMutedChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d != null && d is ConnectionDFSViewModel)
            {
                ((ConnectionDFSViewModel)d).UpdateMute(EarSide.RIGHT_EAR);
            }
        }

        /// <summary>
        /// Left-side counterpart of IsRightMuted; a change runs UpdateMute(LEFT_EAR).
        /// </summary>
        public static readonly DependencyProperty IsLeftMutedProperty =
            DependencyProperty.Register(
                "IsLeftMuted",
                typeof(bool),
                typeof(ConnectionDFSViewModel),
                new PropertyMetadata(OnIsLeftMutedChanged));

        public bool IsLeftMuted
        {
            get
            {
                return (bool)GetValue(IsLeftMutedProperty);
            }
            set { SetValue(IsLeftMutedProperty, value); }
        }

        private static void OnIsLeftMutedChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d != null && d is ConnectionDFSViewModel)
            {
                ((ConnectionDFSViewModel)d).UpdateMute(EarSide.LEFT_EAR);
            }
        }

        /// <summary>
        /// Combined mute choice applied when the dialog closes. Unless calibrating, or unless the
        /// change came from UpdateMute, a change copies the value to both side properties.
        /// </summary>
        public static readonly DependencyProperty IsOnFinishedMutedProperty =
            DependencyProperty.Register(
                "IsOnFinishedMuted",
                typeof(bool),
                typeof(ConnectionDFSViewModel),
                new PropertyMetadata(OnIsOnFinishedMutedChanged));

        /// <summary>
        /// Set by UpdateMute just before it writes IsOnFinishedMuted, so the resulting callback
        /// does not copy the value back onto both sides. It is cleared at the end of that callback.
        /// </summary>
        private bool _IgnoreIsOnFinishedMutedCallback;
        /// <summary>
        /// Suppresses one write-back from UpdateMute to IsOnFinishedMuted. It is set when a side
        /// property is about to change for a reason other than the user toggling that side, and
        /// cleared at the end of the next UpdateMute call.
        /// </summary>
        private bool _IgnoreIsOnFinishedMutedChange;
        /// <summary>
        /// Product mute states captured in InitilializeMuteProperties; HandleMuteOnFinish restores
        /// them when IsOnFinishedMuted is false.
        /// </summary>
        private bool _IsMutedLeftInitialState;
        private bool _IsMutedRightInitialState;
        public bool IsOnFinishedMuted
        {
            get
            {
                return (bool)GetValue(IsOnFinishedMutedProperty);
            }
            set
            {
                SetValue(IsOnFinishedMutedProperty, value);
            }
        }

        private static void OnIsOnFinishedMutedChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d != null && d is ConnectionDFSViewModel)
            {
                ((ConnectionDFSViewModel)d).UpdateMuteBasedOnHandleMuteOnFinish();
            }
        }
        /// <summary>
        /// When true, ExecuteDFSLogging shows only the logging text in the title.
        /// </summary>
        public static readonly DependencyProperty IsInExpressModeProperty =
            DependencyProperty.Register("IsInExpressMode", typeof(bool), typeof(ConnectionDFSViewModel));
        public bool IsInExpressMode
        {
            get { return (bool)GetValue(IsInExpressModeProperty); }
            set { SetValue(IsInExpressModeProperty, value); }
        }
        /// <summary>
        /// True when either active product reports IsSatisfyEnabled; set in ResetViewModel.
        /// </summary>
        public static readonly DependencyProperty ShowSatisfyWarningProperty =
    DependencyProperty.Register("ShowSatisfyWarning", typeof(bool), typeof(ConnectionDFSViewModel));
        public bool ShowSatisfyWarning
        {
            get { return (bool)GetValue(ShowSatisfyWarningProperty); }
            set { SetValue(ShowSatisfyWarningProperty, value); }
        }
        /// <summary>
        /// Registered under the name IsDFSStopped, which is the name bindings see.
        /// StopDfsCalibration sets it true and StartDfsCalibration sets it false.
        /// </summary>
        public static readonly DependencyProperty IsStoppedProperty = DependencyProperty.Register("IsDFSStopped", typeof(bool), typeof(ConnectionDFSViewModel));
        public bool IsDFSStopped
        {
            get { return (bool)GetValue(IsStoppedProperty); }
            set { SetValue(IsStoppedProperty, value); }
        }

        /// <summary>
        /// Outcome read after the dialog ends. ResetViewModel and ExecuteCancel set it true and
        /// only ExecuteClose sets it false, so it stays true unless Close runs.
        /// </summary>
        public bool IsCanceled { get; private set; }

        #endregion

        #region RunTime String IDs

        /// <summary>
        /// String IDs looked up with GetString; InitializeRunTimeFields hands this type to
        /// AddStrings before the first lookup.
        /// </summary>
        internal static class RunTimeStringIDs
        {
            public static readonly string RightInstrument = "7560";
            public static readonly string LeftInstrument = "7561";
            public static readonly string Calibrated = "7562";
            public static readonly string Calibrating = "7563";
            public static readonly string NotCalibrated = "7564";
            public static readonly string Calibrate = "7565";
            public static readonly string Stop = "7566";
            public static readonly string Close = "7567";
            public static readonly string BothEars = "7568";
            public static readonly string RightEar = "7569";
            public static readonly string LeftEar = "7570";
            public static readonly string MuteMessage = "2919";
            public static readonly string CalibrateDFS = "3881";
            public static readonly string LoggingEnabled = "6658";
            public static readonly string DFSCalibrationError = "4167";
            public static readonly string CancelAutoFit = "3883";
            public static readonly string SatisfyWarning = "8025";
            public static readonly string DFSStoppedMessage = "8890";
            public static readonly string DFSInfoText = "8893";
        }

        #endregion

        #region Design Time String IDs

        /// <summary>
        /// Design-time pairs of key and display text; design-mode code reads the text through
        /// Item2.
        /// </summary>
        internal static class DesignTimeStringIDs
        {
            public static readonly Tuple<string, ObjectName> TitleText = new Tuple<string, ObjectName>("TitleText", new ObjectName(-1, ""));
            public static readonly Tuple<string, ObjectName> RightInstrument = new Tuple<string, ObjectName>("RightInstrument", new ObjectName(-1, "Right Instrument"));
            public static readonly Tuple<string, ObjectName> LeftInstrument = new Tuple<string, ObjectName>("LeftInstrument", new ObjectName(-1, "Left Instrument"));
            public static readonly Tuple<string, ObjectName> Calibrated = new Tuple<string, ObjectName>("Calibrated", new ObjectName(-1, "Calibrated"));
            public static readonly Tuple<string, ObjectName> Calibrating = new Tuple<string, ObjectName>("Calibrating", new ObjectName(-1, "Calibrating"));
            public static readonly Tuple<string, ObjectName> NotCalibrated = new Tuple<string, ObjectName>("NotCalibrated", new ObjectName(-1, "Not Calibrated"));
            public static readonly Tuple<string, ObjectName> Calibrate = new Tuple<string, ObjectName>("Calibrate", new ObjectName(-1, "Calibrate"));
            public static readonly Tuple<string, ObjectName> Stop = new Tuple<string, ObjectName>("Stop", new ObjectName(-1, "Stop"));
            public static readonly Tuple<string, ObjectName> Close = new Tuple<string, ObjectName>("Close", new ObjectName(-1, "Close"));
            public static readonly Tuple<string, ObjectName> BothEars = new Tuple<string, ObjectName>("BothEars", new ObjectName(-1, "Both Ears"));
            public static readonly Tuple<string, ObjectName> RightEar = new Tuple<string, ObjectName>("RightEar", new ObjectName(-1, "Right Ear"));
            public static readonly Tuple<string, ObjectName> LeftEar = new Tuple<string, ObjectName>("LeftEar", new ObjectName(-1, "Left Ear"));
            public static readonly Tuple<string, ObjectName> MuteMessage = new Tuple<string, ObjectName>("MuteMessage", new ObjectName(-1, "Mute Instruments (Instruments will remain muted after calibration)"));
            public static readonly Tuple<string, ObjectName> CalibrateDFS = new Tuple<string, ObjectName>("CalibrateDFS", new ObjectName(-1, "Calibrate DFS"));
            public static readonly Tuple<string, ObjectName> LoggingEnabled = new Tuple<string, ObjectName>("LoggingEnabled", new ObjectName(-1, "(Logging Enabled)"));
            public static readonly Tuple<string, ObjectName> DFSCalibrationError = new Tuple<string, ObjectName>("DFSCalibrationError", new ObjectName(-1, "Calibration Failed. Intensity and duration may be increased during re-calibration"));
            public static readonly Tuple<string, ObjectName> CancelAutoFit = new Tuple<string, ObjectName>("Cancel", new ObjectName(-1, "Cancel"));
            public static readonly Tuple<string, ObjectName> SatisfyWarning = new Tuple<string, ObjectName>("SatisfyWarning", new ObjectName(-1, "SATISFY is in progress. Calibration may affect the current and end gain values."));
        }

        #endregion
        #region Commands
        // public
        public DelegateCommand StartStopCalibrateCommand { get; private set; }
        public DelegateCommand CloseCommand { get; private set; }
        public DelegateCommand CancelCommand { get; private set; }
        public DelegateCommand DFSLoggingCommand { get; private set; }

        /// <summary>
        /// Close and Cancel are blocked while a calibration runs; IsDfsCalibratingChanged makes the
        /// view query them again.
        /// </summary>
        private bool CanClose()
        {
            return !IsDfsCalibrating;
        }
        private bool CanCancel()
        {
            return !IsDfsCalibrating;
        }
        /// <summary>
        /// Ends the step normally: clears IsCanceled, applies the chosen mute state to the
        /// products, then advances the state machine with Continue. CalibrateDfs also calls it when
        /// it finds the connection lost.
        /// </summary>
        private void ExecuteClose()
        {
            IsCanceled = false;
            HandleMuteOnFinish();
            StateMachine.SetNextState(ConnectionStateEvents.Continue);
        }
        /// <summary>
        /// In express fit mode the dialog is closed through CloseDialog; otherwise the state
        /// machine receives Cancel.
        /// </summary>
        private void ExecuteCancel()
        {
            IsCanceled = true;
            if (StateMachine.IsInExpressFitMode)
            {
                StateMachine.SetNextState(ConnectionStateEvents.CloseDialog);
            }
            else
            {
                StateMachine.SetNextState(ConnectionStateEvents.Cancel);
            }
        }

        /// <summary>
        /// Blocked only while stopping, because the same command both starts and stops.
        /// </summary>
        private bool CanStartStopCalibrate()
        {
            return !_IsStoppping;
        }
        /// <summary>
        /// The button and the Enter binding both land here, and the busy flag decides whether this
        /// starts or stops.
        /// </summary>
        private void ExecuteStartStopCalibrate()
        {
            if (IsDfsCalibrating)
            {
                StopDfsCalibration();
            }
            else
            {
                StartDfsCalibration();
            }
        }

        /// <summary>
        /// Logging can be toggled only while the session is not calibrating.
        /// </summary>
        private bool CanDFSLogging(bool isDFSLogging)
        {
            return !_Session.IsCalibrating;
        }
        /// <summary>
        /// Sets the session flag, then rebuilds the title. For example, outside express mode with
        /// logging on, the title is the calibrate text, a space, then the logging text. In express
        /// mode it is the logging text alone, or an empty name when logging is off.
        /// </summary>
        private void ExecuteDFSLogging(bool isDFSLogging)
        {
            _Session.IsDFSLogEnabled = isDFSLogging;
            if (IsInExpressMode)
            {
                WindowTitle = _Session.IsDFSLogEnabled ?  GetString(RunTimeStringIDs.LoggingEnabled): new ObjectName(-1, string.Empty);
            }
            else
            {
                WindowTitle = GetString(RunTimeStringIDs.CalibrateDFS);
                if (_Session.IsDFSLogEnabled)
                {
                    WindowTitle = new ObjectName(-1, string.Format("{0} {1}", WindowTitle, GetString(RunTimeStringIDs.LoggingEnabled)));
                }
            }
        } 
        #endregion
        #region Mute methods
        /// <summary>
        /// Callback of IsOnFinishedMuted: while idle, both side properties follow the new value. If
        /// the value differs from both sides, for example both false and the new value true, the
        /// flag makes the first side's UpdateMute skip its write-back while the sides briefly
        /// disagree.
        /// </summary>
        private void UpdateMuteBasedOnHandleMuteOnFinish()
        {
            if (!IsDfsCalibrating && !_IgnoreIsOnFinishedMutedCallback)
            {
                if (IsOnFinishedMuted != IsRightMuted && IsOnFinishedMuted != IsLeftMuted)
                {
                    _IgnoreIsOnFinishedMutedChange = true;
                }
                IsRightMuted = IsOnFinishedMuted;
                IsLeftMuted = IsOnFinishedMuted;
            }
            // Cleared on every callback, so a write from UpdateMute suppresses only this one
            // callback.
            _IgnoreIsOnFinishedMutedCallback = false;
        }
        /// <summary>
        /// Pushes one side property to its product and works out a single value for
        /// IsOnFinishedMuted. With both products present, a value is set only when the sides agree:
        /// right true and left true gives true, while right true and left false gives null and
        /// leaves IsOnFinishedMuted alone. With only one product, that side's value is used.
        /// </summary>
        void UpdateMute(EarSide side)
        {
            if (!IsDfsCalibrating)
            {
                bool? unifiedMuteValue = null;
                if (_Session.ActiveProductRight != null && side.ContainsSide(EarSide.RIGHT_EAR))
                {
                    // Writes only on a difference, so a property set from the product's own Mute
                    // event does not write the same value back.
                    if (_Session.ActiveProductRight.Mute != IsRightMuted)
                    {
                        _Session.ActiveProductRight.Mute = IsRightMuted;
                    }
                    unifiedMuteValue = IsRightMuted;
                }
                if (_Session.ActiveProductLeft != null && side.ContainsSide(EarSide.LEFT_EAR))
                {
                    if (_Session.ActiveProductLeft.Mute != IsLeftMuted)
                    {
                        _Session.ActiveProductLeft.Mute = IsLeftMuted;
                    }
                    unifiedMuteValue = IsLeftMuted;
                }
                if (_Session.ActiveProductRight != null && _Session.ActiveProductLeft != null)
                {
                    if ((IsRightMuted && IsLeftMuted) || (!IsRightMuted && !IsLeftMuted))
                    {
                        unifiedMuteValue = IsRightMuted;
                    }
                    else
                    {
                        unifiedMuteValue = null;
                    }
                }

                // The callback guard is set first so UpdateMuteBasedOnHandleMuteOnFinish does not
                // copy this value back onto both sides.
                if (!_IgnoreIsOnFinishedMutedChange && unifiedMuteValue != null)
                {
                    _IgnoreIsOnFinishedMutedCallback = true;
                    IsOnFinishedMuted = (bool)unifiedMuteValue;
                }
            }
            // Cleared even while calibrating, so a suppression never outlives the next side
            // change.
            _IgnoreIsOnFinishedMutedChange = false;
        }
        #endregion

        /// <summary>
        /// Runs when the busy flag flips: re-queries Close and Cancel and enables or disables the
        /// side options.
        /// </summary>
        private void IsDfsCalibratingChanged()
        {
            CloseCommand.RaiseCanExecuteChanged();
            CancelCommand.RaiseCanExecuteChanged();
            UpdateRadioButtonIsEnabledState();
        }

        /// <summary>
        /// Prepares the dialog for a fresh run. IsCanceled starts true so that only a later Close
        /// marks success. The logging call passes the current flag, so it rebuilds the title
        /// without toggling.
        /// </summary>
        internal void ResetViewModel()
        {
            IsCanceled = true;           
            //Resets logging enabling property when calibration is re-run.
            ExecuteDFSLogging(_Session.IsDFSLogEnabled);
            // BOTH_EARS sets both side statuses.
            SetStatus(EarSide.BOTH_EARS, ConnectionProgressStates.Waiting);
            RightDFSCurve = new SeriesPoints();
            LeftDFSCurve = new SeriesPoints();
            if (ProgressViewModel != null)
            {
                ProgressViewModel.Progress = 0;
            }
            // Loads the products' current mute states into the view and into the restore fields
            // used by HandleMuteOnFinish.
            InitilializeMuteProperties();
            this.IsChartNordic = _Session.IsNordicMarket;
            ShowSatisfyWarning = (_Session.ActiveProductRight != null && _Session.ActiveProductRight.IsSatisfyEnabled) || (_Session.ActiveProductLeft != null && _Session.ActiveProductLeft.IsSatisfyEnabled);
        }
        /// <summary>
        /// Copies each present product's Mute into its side property and its restore field. The
        /// suppress flag is set before each change so the UpdateMute it triggers does not overwrite
        /// IsOnFinishedMuted. A missing product leaves its side property and restore field as they
        /// were.
        /// </summary>
        private void InitilializeMuteProperties()
        {
            if (_Session.ActiveProductRight != null)
            {
                var val = _Session.ActiveProductRight.Mute;
                _IsMutedRightInitialState = val;
                if (val != IsRightMuted)
                {
                    _IgnoreIsOnFinishedMutedChange = true;
                    IsRightMuted = val;
                }
                
            }
            if (_Session.ActiveProductLeft != null)
            {
                var val = _Session.ActiveProductLeft.Mute;
                _IsMutedLeftInitialState = val;
                if (val != IsLeftMuted)
                {
                    _IgnoreIsOnFinishedMutedChange = true;
                    IsLeftMuted = val;
                }
            }
            // True when either side is muted. When this changes the value, its callback can copy
            // it to both sides; for example, right muted and left unmuted gives true, and the left
            // side may then be muted too.
            IsOnFinishedMuted = IsRightMuted || IsLeftMuted;
        }
        /// <summary>
        /// Sets up the side choices for a new calibration: enables options and charts for the
        /// connected side, shows any stored curves, resets failure counts and checks a default
        /// side.
        /// </summary>
        internal void PrepareDfsCalibration()
        {
            UpdateRadioButtonIsEnabledState();
            UpdateChartIsEnabledState();

            EarSide connectedSide = _Session.GetConnectedSide();
            _CalibrationFailureCount.Clear();
            if (connectedSide.ContainsSide(EarSide.RIGHT_EAR))
            {
                UpdateMsgCurve(EarSide.RIGHT_EAR);
                _CalibrationFailureCount.Add(EarSide.RIGHT_EAR, 0);
            }
            if (connectedSide.ContainsSide(EarSide.LEFT_EAR))
            {
                UpdateMsgCurve(EarSide.LEFT_EAR);
                _CalibrationFailureCount.Add(EarSide.LEFT_EAR, 0);
            }
            // The default side comes from the framework controller. If it names no side, or a side
            // that is not connected, the connected side is used instead. For example, a request
            // for LEFT_EAR with only RIGHT_EAR connected checks RIGHT_EAR.
            EarSide side = StateMachine.FrameworkController.NeedDfsCalibrationSide;

            if (side == EarSide.NO_EARS ||
                    !connectedSide.ContainsSide(side))
                side = connectedSide;

            SetCalibrationIsChecked(side, true);
            // Clearing the busy flag and the queue here means no earlier run leaves work pending.
            IsDfsCalibrating = false;
            _CalibrationQueue.Clear();
        }

        /// <summary>
        /// Enter starts or stops, Escape closes rather than cancels, and the logging gesture
        /// toggles logging; each binding goes through its command's CanExecute.
        /// </summary>
        public List<KeyBinding> GetKeyBindings()
        {
            return new List<KeyBinding>()
            {
              new KeyBinding(StartStopCalibrateCommand,Key.Enter,ModifierKeys.None),
              new KeyBinding(CloseCommand, Key.Escape,ModifierKeys.None),
              new KeyBinding(DFSLoggingCommand,DFSLoggingCommand.KeyGesture)
            };
        }


        /// <summary>
        /// Starts a run. It marks the dialog busy and subscribes to progress, completion and
        /// product mute events. It queues right then left from the checked option, sets the dongle
        /// LED for the chosen side and calibrates the first queued side.
        /// </summary>
        private void StartDfsCalibration()
        {
            IsDFSStopped = false;
            ProgressViewModel.Progress = 0;
            // Setting the busy flag first disables Close, Cancel and the side options through its
            // callback before any work starts.
            IsDfsCalibrating = true;
            // AttachListeners detaches first, so repeated starts do not subscribe twice.
            AttachListeners();

            DFSSelection selection = GetCalibrationSide();
            if (selection != null)
            {
                if (selection.EarSide.ContainsSide(EarSide.RIGHT_EAR))
                    _CalibrationQueue.Enqueue(EarSide.RIGHT_EAR);
                if (selection.EarSide.ContainsSide(EarSide.LEFT_EAR))
                    _CalibrationQueue.Enqueue(EarSide.LEFT_EAR);
            }

            _CalibrationSide = selection.EarSide;
            // The LED keeps this state for the chosen side until CalibrateDfs ends the run and
            // switches it back.
            StateMachine.FrameworkController.DeviceManager.FittingDongleSetLedStatus(_CalibrationSide, FittingDongleStatus.FirmwareReadWriteAction);

            CalibrateDfs();
        }
        /// <summary>
        /// Advances the run by one side. Each call dequeues a side, marks it in progress and starts
        /// the asynchronous calibration with that side's failure count. DfsCalibrationCompleted
        /// calls back here, so BOTH_EARS takes two passes. With an empty queue or a lost
        /// connection, it clears busy, resets the LED and unsubscribes, and on a lost connection it
        /// closes as if Close were pressed.
        /// </summary>
        private void CalibrateDfs()
        {
            UpdateRadioButtonIsEnabledState();
            if (_CalibrationQueue.Count > 0 && !StateMachine.HasLostConnection())
            {
                ProgressViewModel.Progress = 0;
                _CurrentSide = _CalibrationQueue.Dequeue();
                SetStatus(_CurrentSide, ConnectionProgressStates.Progress);
                // A side without an entry is sent with 0; a side that has failed twice is sent
                // with 2.
                int failure = 0;
                if (_CalibrationFailureCount.ContainsKey(_CurrentSide))
                    failure = _CalibrationFailureCount[_CurrentSide];
                StateMachine.FrameworkController.DfsCalibrateAsync(_CurrentSide, failure);
            }
            else
            {
                ProgressViewModel.Progress = 0;

                IsDfsCalibrating = false;
                EarSide side = _Session.GetConnectedSide();
                StateMachine.FrameworkController.DeviceManager.FittingDongleSetLedStatus(side, FittingDongleStatus.ConnectedHicHip);
                DetachListeners();

                if (StateMachine.HasLostConnection())
                {
                    ExecuteClose();
                }
            }
        }
        /// <summary>
        /// Requests cancellation of the running calibration. The start/stop command is disabled
        /// first so it cannot be pressed again until the completion event clears the flag.
        /// IsDFSStopped is set even if the cancel call throws.
        /// </summary>
        private void StopDfsCalibration()
        {
            if (IsDfsCalibrating)
            {
                try
                {
                    UpdateIsStopping(true);
                    StateMachine.FrameworkController.CancelDfsCalibration();
                }
                finally
                {
                    IsDFSStopped = true;
                }
            }          
        }
        /// <summary>
        /// Each side flag is tested separately, so BOTH_EARS updates both statuses and NO_EARS
        /// updates neither.
        /// </summary>
        private void SetStatus(EarSide side, ConnectionProgressStates state)
        {
            if (side.ContainsSide(EarSide.RIGHT_EAR))
            {
                RightCalibrateState = state;
            }
            if (side.ContainsSide(EarSide.LEFT_EAR))
            {
                LeftCalibrateState = state;
            }
        }
        /// <summary>
        /// Stores the stopping flag and re-queries the start/stop command, which stays disabled
        /// while the flag is true.
        /// </summary>
        private void UpdateIsStopping(bool value)
        {
            _IsStoppping = value;
            StartStopCalibrateCommand.RaiseCanExecuteChanged();
        }

        /// <summary>
        /// First checked option in list order, or null when none is checked or the list is missing.
        /// </summary>
        private DFSSelection GetCalibrationSide()
        {
            if (CalibrationSides != null)
            {
                foreach (DFSSelection item in CalibrationSides)
                {
                    if (item != null && item.IsChecked)
                        return item;
                }
            }
            return null;
        }

        /// <summary>
        /// Checks the option for one side and unchecks the rest. BOTH_EARS is narrowed when a
        /// product is missing; with only a left product it becomes LEFT_EAR. NO_EARS or a missing
        /// list changes nothing.
        /// </summary>
        private void SetCalibrationIsChecked(EarSide earSide, bool isChecked)
        {
            if (CalibrationSides != null && earSide != EarSide.NO_EARS)
            {
                if (earSide == EarSide.BOTH_EARS)
                {
                    if (_Session.ActiveProductRight == null || _Session.ActiveProductLeft == null)
                        earSide = (_Session.ActiveProductRight != null) ? EarSide.RIGHT_EAR : EarSide.LEFT_EAR;
                }

                foreach (DFSSelection item in CalibrationSides)
                {
                    if (item != null)
                    {
                        item.IsChecked = !isChecked;
                        if (item.EarSide == earSide)
                            item.IsChecked = isChecked;
                    }
                }
            }
        }

        /// <summary>
        /// Shows a side's stored curve from its active product and marks the side Good, or marks it
        /// Waiting when the product has no curve. RIGHT_EAR updates the right chart and other sides
        /// the left one. Nothing happens without an active product for the side.
        /// </summary>
        private void UpdateMsgCurve(EarSide side)
        {
            if (side != EarSide.NO_EARS && side != EarSide.NO_EARS)
            {
                IActiveProduct activeProduct = _Session.GetActiveProduct(side);
                if (activeProduct != null)
                {
                    SysCurve msgCurve = activeProduct.GetMsgCurve();
                    if (msgCurve != null)
                    {
                        if (side == EarSide.RIGHT_EAR)
                        {
                            RightDFSCurve = ChartingHelper.CreateSeriesPointsBasedOnSysCurve(msgCurve, true, DrawingAlignment.Center);
                            RightCalibrateState = ConnectionProgressStates.Good;
                        }
                        else
                        {
                            LeftDFSCurve = ChartingHelper.CreateSeriesPointsBasedOnSysCurve(msgCurve, true, DrawingAlignment.Center);
                            LeftCalibrateState = ConnectionProgressStates.Good;
                        }
                    }
                    else
                    {
                        if (side == EarSide.RIGHT_EAR)
                        {
                            RightCalibrateState = ConnectionProgressStates.Waiting;
                        }
                        else
                        {
                            LeftCalibrateState = ConnectionProgressStates.Waiting;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// An option is enabled only while idle and only when the connected side contains its side,
        /// so every option is disabled during a run.
        /// </summary>
        private void UpdateRadioButtonIsEnabledState()
        {
            EarSide connectedSide = _Session.GetConnectedSide();
            foreach (DFSSelection item in CalibrationSides)
            {
                if (item != null)
                {
                    item.IsEnabled = false;
                    if (connectedSide.ContainsSide(item.EarSide) && !IsDfsCalibrating)
                        item.IsEnabled = true;
                }
            }
        }

        /// <summary>
        /// Each chart is enabled exactly when its side is connected.
        /// </summary>
        private void UpdateChartIsEnabledState()
        {
            EarSide connectedSide = _Session.GetConnectedSide();
            if (connectedSide.ContainsSide(EarSide.RIGHT_EAR))
                this.IsRightChartEnabled = true;
            else
                this.IsRightChartEnabled = false;
            if (connectedSide.ContainsSide(EarSide.LEFT_EAR))
                this.IsLeftChartEnabled = true;
            else
                this.IsLeftChartEnabled = false;
        }

        /// <summary>
        /// Subscribes to framework progress and completion and to each present product's property
        /// changes. Detaching first keeps at most one subscription per handler.
        /// </summary>
        private void AttachListeners()
        {
            DetachListeners();
            StateMachine.FrameworkController.ProgressChanged += DfsCalibrationProgressChanged;
            StateMachine.FrameworkController.DfsCalibrationCompleted += DfsCalibrationCompleted;
            if (_Session.ActiveProductRight != null)
                _Session.ActiveProductRight.PropertyChanged += ActiveProductRight_PropertyChanged;
            if (_Session.ActiveProductLeft != null)
                _Session.ActiveProductLeft.PropertyChanged += ActiveProductLeft_PropertyChanged;
        }


        /// <summary>
        /// Removing a handler that was never added has no effect, so this can run before any
        /// AttachListeners, as it does at the start of each attach.
        /// </summary>
        private void DetachListeners()
        {
            StateMachine.FrameworkController.ProgressChanged -= DfsCalibrationProgressChanged;
            StateMachine.FrameworkController.DfsCalibrationCompleted -= DfsCalibrationCompleted;
            if (_Session.ActiveProductRight != null)
                _Session.ActiveProductRight.PropertyChanged -= ActiveProductRight_PropertyChanged;
            if (_Session.ActiveProductLeft != null)
                _Session.ActiveProductLeft.PropertyChanged -= ActiveProductLeft_PropertyChanged;
        }
        /// <summary>
        /// Applies the mute outcome on Close. When IsOnFinishedMuted is true, both present products
        /// are muted; otherwise each returns to the Mute value captured at reset. For example, a
        /// product unmuted at reset and muted during the dialog is unmuted again.
        /// </summary>
        private void HandleMuteOnFinish()
        {
            if (IsOnFinishedMuted)
            {
                if (_Session.ActiveProductRight != null && _Session.ActiveProductRight.Mute != IsOnFinishedMuted)
                {
                    _Session.ActiveProductRight.Mute = IsOnFinishedMuted;
                }
                if (_Session.ActiveProductLeft != null && _Session.ActiveProductLeft.Mute != IsOnFinishedMuted)
                {
                    _Session.ActiveProductLeft.Mute = IsOnFinishedMuted;
                }
            }
            else
            {
                if (_Session.ActiveProductRight != null && _Session.ActiveProductRight.Mute != _IsMutedRightInitialState)
                {
                        _Session.ActiveProductRight.Mute = _IsMutedRightInitialState;
                }
                if (_Session.ActiveProductLeft != null && _Session.ActiveProductLeft.Mute != _IsMutedLeftInitialState)
                {
                    _Session.ActiveProductLeft.Mute = _IsMutedLeftInitialState;
                }
            }
        }
        #region Event handlers

        /// <summary>
        /// Progress from the framework controller. A report of 99 is shown as 100 and disables
        /// Stop, so the final step cannot be stopped from the dialog; DfsCalibrationCompleted
        /// enables it again.
        /// </summary>
        private void DfsCalibrationProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            int percent = e.ProgressPercentage;
            if (percent == 99)
            {
                UpdateIsStopping(true);
                percent = 100;
            }
            ProgressViewModel.Progress = percent;
        }
        /// <summary>
        /// Handles the end of one side. On success the side is marked Good, its new curve is shown
        /// and _CalibrationSide is narrowed. On failure the side's count rises, it is marked Error,
        /// any queued side is dropped and _CalibrationSide is checked again for a retry.
        /// CalibrateDfs then runs the next queued side or ends the run.
        /// </summary>
        private void DfsCalibrationCompleted(object sender, FuseWorkerCompletedEventArgs e)
        {
            // Each result ends any stop request, so the start/stop command is usable again.
            UpdateIsStopping(false);
            // The completion args carry a DfsCalibrationResult holding the calibrated side and its
            // status.
            DfsCalibrationResult result = (DfsCalibrationResult)e.Result;
            if (result.Status == DFSStatusCodes.DFSInitSuccess)
            {
                SetStatus(result.Side, ConnectionProgressStates.Good);
                UpdateMsgCurve(result.Side);
                // update end side
                _CalibrationSide = _CalibrationSide.GetFilteredSide(result.Side);
            }
            else
            {
                if (_CalibrationFailureCount.ContainsKey(result.Side))
                    _CalibrationFailureCount[result.Side]++;
                SetStatus(result.Side, ConnectionProgressStates.Error);
                // Emptying the queue makes the following CalibrateDfs call end the run instead of
                // moving to the other side.
                _CalibrationQueue.Clear();
                // default back to the end side
                SetCalibrationIsChecked(_CalibrationSide, true);
            }
            CalibrateDfs();
        } 
        #endregion
        #region Active product call backs
        /// <summary>
        /// Product-to-view mute sync, attached only during a run. UpdateMute(side) does nothing
        /// while calibrating, so these updates change the view without writing back to the product.
        /// </summary>
        private void ActiveProductRight_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "Mute")
            {
                UpdateMute(sender as IActiveProduct,EarSide.RIGHT_EAR);
            }
        }
        private void ActiveProductLeft_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "Mute")
            {
                UpdateMute(sender as IActiveProduct, EarSide.LEFT_EAR);
            }
        }
        /// <summary>
        /// Copies a product's Mute into the matching side property; a sender that is not an
        /// IActiveProduct is ignored.
        /// </summary>
        void UpdateMute(IActiveProduct activeProduct, EarSide side)
        {
            if (activeProduct != null)
            {
                if (side.ContainsSide(EarSide.RIGHT_EAR))
                {
                    IsRightMuted = activeProduct.Mute;
                }
                if (side.ContainsSide(EarSide.LEFT_EAR))
                {
                    IsLeftMuted = activeProduct.Mute;
                }
            }
        }
        #endregion

        /// <summary>
        /// Hides the base Dispose with new, so it runs only when called through this type; it
        /// unsubscribes before disposing the base.
        /// </summary>
        public new void Dispose()
        {
            DetachListeners();
            base.Dispose();
        }
    }
}
