/*
 * Runs a two-ear in-situ measurement dialog. It keeps one InSituChartData per ear and, for each
 * connected and capable device, a measurement program and a controller. It exposes the current
 * side, curve and measurement mode to a view through bindable properties and DelegateCommands.
 * Tone changes reported by a controller go through ControllerFrequencyChanged and
 * ControllerIntensityChanged into the current side's chart cursor, and the Mark and Remove
 * commands edit that chart's current series. Most state changes end in
 * UpdateEnabledDisabledStates, which recomputes every enabled flag. Programs and controllers are
 * created by the public CreateInSituControllers rather than the constructor, and SaveChanges
 * writes the curves back into the session audiograms and InSituManager.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using CyveZo.Fuse.Common;
using CyveZo.Fuse.Domain;
using CyveZo.Fuse.Domain.Interfaces;
using CyveZo.Fuse.DomainSupport;
using CyveZo.Fuse.Charting;
using CyveZo.Fuse.Library.StringService;
using CyveZo.Fuse.UI.CustomWindows.DomainBase;
using CyveZo.Fuse.UI.Support;

namespace CyveZo.Fuse.InSitu
{
    public class InSituDialogViewModel : INotifyPropertyChanged
    {
        /// <summary>
        /// Source of the active products, the client fitting mode and the IsHostDirty flag.
        /// Audiograms are read through Session.Instance instead of this field.
        /// </summary>
        private readonly ISession _Session;
        private readonly IStringServiceManager _StringSvcMgr;
        /// <summary>
        /// Rebuilt in place by LoadCurveSelections. The UCL entry is present only while no mode is
        /// selected or the mode is Manual.
        /// </summary>
        private ObservableCollection<InsituCurveSelection> _CurveSelections = new ObservableCollection<InsituCurveSelection>();
        private ObservableCollection<MeasurementMode> _MeasurementModes = new ObservableCollection<MeasurementMode>();
        /// <summary>
        /// Re-entrancy guard. It is true while SelectedCurveChanged or
        /// SelectedMeasurementModeChanged rebuilds a list and reselects an item, so the setter that
        /// fires from that reselection does not run the other handler back into this one.
        /// </summary>
        private bool _ChangingGuidedUCLSettings;
        /// <summary>
        /// Per-ear controllers created in CreateInSituControllers. They stay null until then, and
        /// stay null for a side that had no program.
        /// </summary>
        private IInSituController _RightController;
        private IInSituController _LeftController;
        private Visibility _ManualModeVisibility = Visibility.Collapsed;
        private Visibility _GuidedModeVisibility = Visibility.Collapsed;
        /// <summary>
        /// True only for the duration of SaveChanges. It keeps IsSaveButtonEnabled false in the
        /// recompute that runs inside the save.
        /// </summary>
        private bool _IsSaving;
        /// <summary>
        /// Until this is true, side selection cannot execute and both selection-changed handlers
        /// return early. While it is false and a mode exists, only the default control panel is
        /// shown.
        /// </summary>
        private bool _InitialModeSelected;
        private InsituCurveSelection _SelectedCurve;
        private MeasurementMode _SelectedMeasurementMode;
        /// <summary>
        /// Left at the enum default, Visibility.Visible, until UpdateControlPanelVisibility first
        /// assigns it.
        /// </summary>
        private Visibility _DefaultControlPanelVisibility;
        private bool _ShowConventionalCurves;
        private bool _ShowSpeechBanana;
        private bool _ShowPhonemes;
        private bool _ShowFamiliarSounds;
        /// <summary>
        /// Set to true by SaveChanges and SetSaveRequested, and never cleared in this class. Once
        /// set, it keeps auto-fit available in HIMatch mode and lets ShowSavedMessage appear
        /// whenever nothing is pending to save.
        /// </summary>
        private bool _SaveRequested;

        /// <summary>
        /// Starts enabled. CheckIfDialogEnabled only ever sets it to true, so turning the dialog
        /// off is left to the owner.
        /// </summary>
        private bool _IsDialogEnabled = true;
        private bool _IsControlPanelActive;
        private bool _IsTalkoverMicEnabled;
        /// <summary>
        /// Changed only through ChangeSide. Until the first side change it holds the enum's default
        /// value.
        /// </summary>
        private EarSide _CurrentSide;
        private bool _IsOverlayExpanderEnabled;
        private bool _IsTalkoverControlEnabled;
        private bool _IsManualControlEnabled;
        /// <summary>
        /// Raw frequency text used by ImportThreshold. It is parsed only when the import command is
        /// evaluated or run.
        /// </summary>
        private string _CurrentTextFrequency = string.Empty;
        private bool _IsSaveButtonEnabled;
        private bool _IsAutoFitButtonEnabled;
        private bool _IsCurveSelectionEnabled;
        private bool _IsModeSelectionEnabled;
        private bool _ShowSavedMessage;
        /// <summary>
        /// Default chart size of 520 by 550. The view may overwrite it through ChartWidth and
        /// ChartHeight.
        /// </summary>
        private double _ChartWidth = 520;
        private double _ChartHeight = 550;

        /// <summary>
        /// DefaultIntensity and DefaultFrequency are the start cursor for initialization and for
        /// entering Guided mode. DefaultFrequency is also the lower bound that InitializFrequencies
        /// applies. Intensities at or above ExtendedRangeLimit require the extended-range warning
        /// to be acknowledged.
        /// </summary>
        private static class LocalConstants
        {
            public const double DefaultIntensity = 40.0;
            public const double DefaultFrequency = 1000.0;
            public const double ExtendedRangeLimit = 100.0;
        }

        /// <summary>
        /// IDs passed to the string service through GetString to obtain the labels of the curve and
        /// mode entries.
        /// </summary>
        private static class LocalStrings
        {
            public const string Thresholds = "5932";
            public const string UncomfortableLevel = "6998";
            public const string Manual = "5752";
            public const string Guided = "5753";
        }

        #region Constructor

        /// <summary>
        /// Only commands, chart data, selection lists and the guided-mode server are built here.
        /// Programs and controllers do not exist until CreateInSituControllers is called, so
        /// CurrentFrequency and the chart data work before that but no tone can play.
        /// </summary>
        public InSituDialogViewModel(ISession session, IStringServiceManager strSrvMgr)
        {
            if (session == null) throw new ArgumentNullException("You must provide a valid ISession instance.");

            if (strSrvMgr == null) throw new ArgumentNullException("You must provide a valid IStringServiceManager instance.");

            _Session = session;
            _StringSvcMgr = strSrvMgr;

            CreateCommands();

            Init();
        }

        #endregion

        #region Events

        /// <summary>
        /// Raised at the end of ChangeSide, after the new side's controller has been positioned and
        /// the flags have been recomputed.
        /// </summary>
        public event EventHandler ActiveSideChanged;

        /// <summary>
        /// Raised by the SelectedMeasurementMode setter on every change, including changes forced
        /// by SelectedCurveChanged when UCL is chosen.
        /// </summary>
        public event EventHandler MeasurementModeChanged;

        #endregion

        #region Commands

        public DelegateCommand SelectRightSide { get; private set; }

        /// <summary>
        /// Selecting the side that is already current does nothing, so the tone is not stopped and
        /// restarted.
        /// </summary>
        private void ExecuteSelectRightSide()
        {
            if (CurrentSide == EarSide.RIGHT_EAR)
                return;

            ChangeSide(EarSide.RIGHT_EAR);
        }

        /// <summary>
        /// A side is selectable only when the dialog is enabled, talkover and the control panel are
        /// off, an initial mode has been chosen, and that ear's product exists, is connected and is
        /// in-situ capable.
        /// </summary>
        private bool CanExecuteSelectRightSide()
        {
            return IsDialogEnabled
                && !IsTalkoverMicEnabled
                && !IsControlPanelActive
                && InitialModeSelected
                && _Session.ActiveProductRight != null
                && _Session.ActiveProductRight.IsConnected
                && IsInsituCapable(_Session.ActiveProductRight);
        }

        public DelegateCommand SelectLeftSide { get; private set; }

        private void ExecuteSelectLeftSide()
        {
            if (CurrentSide == EarSide.LEFT_EAR)
                return;

            ChangeSide(EarSide.LEFT_EAR);
        }

        private bool CanExecuteSelectLeftSide()
        {
            return IsDialogEnabled
                && !IsTalkoverMicEnabled
                && !IsControlPanelActive
                && InitialModeSelected
                && _Session.ActiveProductLeft != null
                && _Session.ActiveProductLeft.IsConnected
                && IsInsituCapable(_Session.ActiveProductLeft);
        }

        public DelegateCommand MarkResponse { get; private set; }

        /// <summary>
        /// Records a response at the current frequency and intensity into the current series. It
        /// then resets the guided-mode server so guided state starts over after the manual mark.
        /// </summary>
        private void ExecuteMarkResponse()
        {
            MarkResponsePoint();
            ResetGuidedMode();
        }

        private bool CanExecuteMarkResponse()
        {
            return !IsControlPanelActive;
        }

        public DelegateCommand MarkNoResponse { get; private set; }

        /// <summary>
        /// Same as MarkResponse, but records a no-response point.
        /// </summary>
        private void ExecuteMarkNoResponse()
        {
            MarkeNoResponsePoint();
            ResetGuidedMode();
        }

        private bool CanExecuteMarkNoResponse()
        {
            return !IsControlPanelActive;
        }

        public DelegateCommand RemovePoint { get; private set; }

        /// <summary>
        /// Removes from the current series the point at the current frequency, then recomputes the
        /// flags so the Save button reflects the change.
        /// </summary>
        private void ExecuteRemovePoint()
        {
            InSituChartData chartData = GetChartData(CurrentSide);

            if (chartData != null && chartData.CurrentSeries != null)
            {
                chartData.RemovePoint(chartData.CurrentSeries, CurrentFrequency);

                UpdateEnabledDisabledStates();

                ResetGuidedMode();
            }
        }

        private bool CanExecuteRemovePoint()
        {
            InSituChartData chartData = GetChartData(CurrentSide);
            // Exact equality on X, so the point must sit at exactly the cursor frequency; a point
            // at 999.9 with the cursor at 1000 does not count.
            return (!IsControlPanelActive) && chartData != null && chartData.CurrentSeries != null && chartData.CurrentSeries.Any(p => p.X == CurrentFrequency);
        }

        public DelegateCommand RemoveAllPoints { get; private set; }

        private void ExecuteRemoveAllPoints()
        {
            InSituChartData chartData = GetChartData(CurrentSide);

            if (chartData != null && chartData.CurrentSeries != null)
            {
                // Clears only the current series of the current side, for example the left UCL
                // points. Other series and the other ear keep their points.
                chartData.CurrentSeries.Clear();

                UpdateEnabledDisabledStates();

                ResetGuidedMode();
            }

        }

        private bool CanExecuteRemoveAllPoints()
        {
            InSituChartData chartData = GetChartData(CurrentSide);
            return (!IsControlPanelActive) && chartData != null && chartData.CurrentSeries != null;
        }

        public DelegateCommand ImportThreshold { get; private set; }

        private void ExecuteImportThreshold()
        {
            InSituChartData chartData = GetChartData(CurrentSide);

            if (chartData != null)
            {
                SeriesPoints series = chartData.ConventionalAC;

                if (series != null)
                {
                    // First throws if no conventional point has this X, so this relies on
                    // CanExecuteImportThreshold having found one. The point is copied with new
                    // SeriesPoint before it is added, so the chart's series never shares the
                    // object held by ConventionalAC.
                    SeriesPoint thresholdPoint = series.First(p => p.X == double.Parse(CurrentTextFrequency));

                    chartData.CurrentSeries.Add(new SeriesPoint(thresholdPoint));

                    UpdateEnabledDisabledStates();
                }
            }
        }

        /// <summary>
        /// CurrentTextFrequency is parsed with double.TryParse in the current culture, and text
        /// that is not a number in that format disables import. Frequencies are matched by exact
        /// equality with point X values.
        /// </summary>
        private bool CanExecuteImportThreshold()
        {
            //Cannot import in guided mode or if no text frequency
            if ((SelectedMeasurementMode == null) ||
                (SelectedMeasurementMode.MeasurementType == MeasurementType.Guided) ||
                (string.IsNullOrEmpty(CurrentTextFrequency)))
                return false;

            double textFrequency;
            if (!double.TryParse(CurrentTextFrequency, out textFrequency))
                return false;

            //Check that the current chartdata doesn't already have points at the frequency
            InSituChartData chartData = GetChartData(CurrentSide);

            if (chartData != null && chartData.CurrentSeries != null && chartData.CurrentSeries.Any(p => p.X == textFrequency))
                return false;

            //Check that the chartdata has conventional thresholds at the frequency
            SeriesPoints series = chartData.ConventionalAC;

            // Example: the text is "2000", the current series has no point at 2000 Hz, and
            // ConventionalAC has one at 2000 Hz, so import is allowed.
            if (series != null && series.Any(p => p.X == textFrequency))
                return true;

            return false;
        }

        /// <summary>
        /// Created without a can-execute delegate. Whether saving makes sense is computed
        /// separately into IsSaveButtonEnabled.
        /// </summary>
        public DelegateCommand Save { get; private set; }

        private void ExecuteSave()
        {
            SaveChanges();
        }

        #endregion

        #region Public Members

        /// <summary>
        /// Both charts are created once in Init and are non-null afterwards.
        /// </summary>
        public InSituChartData RightChartData { get; private set; }
        public InSituChartData LeftChartData { get; private set; }
        /// <summary>
        /// Null for a side whose product is missing, not capable or not connected, and for both
        /// sides after DestroyInSituPrograms.
        /// </summary>
        public IInSituCommunication RightProgram { get; private set; }
        public IInSituCommunication LeftProgram { get; private set; }
        /// <summary>
        /// Set only in ChangeSide. It is null until the first side change and also when the new
        /// side has no controller.
        /// </summary>
        public IInSituController CurrentInSituController { get; private set; }
        /// <summary>
        /// Created in Init around a GuidedModeClient that wraps this view model. Before that,
        /// ResetGuidedMode does nothing.
        /// </summary>
        public IGuidedModeServer GuidedModeServer { get; private set; }
      
        public bool InitialModeSelected
        {
            get
            {
                return _InitialModeSelected;
            }
            // Notifies on every assignment, even when the value is unchanged. It recomputes panel
            // visibility but not the enabled flags.
            set
            {
                _InitialModeSelected = value;

                UpdateControlPanelVisibility();

                OnPropertyChanged(_InitialModeSelectedEventArgs);
            }
        }

        public ObservableCollection<InsituCurveSelection> CurveSelections
        {
            get
            {
                return _CurveSelections;
            }
            private set
            {
                _CurveSelections = value;

                OnPropertyChanged(_CurveSelectionsEventArgs);
            }
        }

        public InsituCurveSelection SelectedCurve
        {
            get
            {
                return _SelectedCurve;
            }
            // The order matters. The chart series are switched before SelectedCurveChanged
            // rebuilds the mode list, so a forced mode change already sees the new series.
            // Assigning null only stores it and leaves both charts' CurrentSeries as they were.
            set
            {
                if (value != _SelectedCurve)
                {
                    _SelectedCurve = value;

                    if (value != null)
                    {
                        SetCurrentSeries(value.CurveType);

                        SelectedCurveChanged();

                        //clear any Guided Mode thresholds
                        ResetGuidedMode();
                    }

                    OnPropertyChanged(_SelectedCurveEventArgs);
                }
            }
        }

        public ObservableCollection<MeasurementMode> MeasurementModes
        {
            get
            {
                return _MeasurementModes;
            }
            private set
            {
                _MeasurementModes = value;

                OnPropertyChanged(_MeasurementModesEventArgs);
            }
        }

        public MeasurementMode SelectedMeasurementMode
        {
            get
            {
                return _SelectedMeasurementMode;
            }
            // Panel visibility is updated first. SelectedMeasurementModeChanged then rebuilds the
            // curve list, and the MeasurementModeChanged event and property notification follow.
            set
            {
                if (value != _SelectedMeasurementMode)
                {
                    _SelectedMeasurementMode = value;

                    UpdateControlPanelVisibility();

                    SelectedMeasurementModeChanged();

                    OnMeasurementModeChanged();

                    OnPropertyChanged(_SelectedMeasurementModeEventArgs);
                }
            }
        }

        public Visibility DefaultControlPanelVisibility
        {
            get
            {
                return _DefaultControlPanelVisibility;
            }
            private set
            {
                _DefaultControlPanelVisibility = value;

                OnPropertyChanged(_DefaultControlPanelVisibilityEventArgs);
            }
        }

        public Visibility ManualModeVisibility
        {
            get
            {
                return _ManualModeVisibility;
            }
            private set
            {
                _ManualModeVisibility = value;

                OnPropertyChanged(_ManualModeVisibilityEventArgs);
            }
        }

        public Visibility GuidedModeVisibility
        {
            get
            {
                return _GuidedModeVisibility;
            }
            private set
            {
                _GuidedModeVisibility = value;

                OnPropertyChanged(_GuidedModeVisibilityEventArgs);
            }
        }

        /// <summary>
        /// The overlay flags below are stored and notified only. Nothing in this class reads them.
        /// </summary>
        public bool ShowConventionalCurves
        {
            get
            {
                return _ShowConventionalCurves;
            }
            set
            {
                if (value != _ShowConventionalCurves)
                {
                    _ShowConventionalCurves = value;

                    OnPropertyChanged(_ShowConventionalCurvesEventArgs);
                }
            }
        }

        public bool ShowSpeechBanana
        {
            get
            {
                return _ShowSpeechBanana;
            }
            set
            {
                if (value != _ShowSpeechBanana)
                {
                    _ShowSpeechBanana = value;

                    OnPropertyChanged(_ShowSpeechBananaEventArgs);
                }
            }
        }

        public bool ShowPhonemes
        {
            get
            {
                return _ShowPhonemes;
            }
            set
            {
                if (value != ShowPhonemes)
                {
                    _ShowPhonemes = value;

                    OnPropertyChanged(_ShowPhonemesEventArgs);
                }
            }
        }

        public bool ShowFamiliarSounds
        {
            get
            {
                return _ShowFamiliarSounds;
            }
            set
            {
                if (value != _ShowFamiliarSounds)
                {
                    _ShowFamiliarSounds = value;

                    OnPropertyChanged(_ShowFamiliarSoundsEventArgs);
                }
            }
        }

        /// <summary>
        /// SetSaveRequested writes the backing field directly, so no SaveRequested notification
        /// comes from that path, only from SaveChanges.
        /// </summary>
        public bool SaveRequested
        {
            get
            {
                return _SaveRequested;
            }
            private set
            {
                _SaveRequested = value;

                OnPropertyChanged(_SaveRequestedEventArgs);
            }
        }

        public bool IsDialogEnabled
        {
            get
            {
                return _IsDialogEnabled;
            }
            // Every assignment recomputes all enabled flags, even when the value is unchanged.
            set
            {
                _IsDialogEnabled = value;

                UpdateEnabledDisabledStates();

                OnPropertyChanged(_IsDialogEnabledEventArgs);
            }
        }

        public bool IsControlPanelActive
        {
            get
            {
                return _IsControlPanelActive;
            }
            // While true, mark and remove cannot execute, the manual control stays enabled, and
            // side, curve and mode selection are off.
            set
            {
                _IsControlPanelActive = value;

                UpdateEnabledDisabledStates();

                OnPropertyChanged(_IsControlPanelActiveEventArgs);
            }
        }

        public bool IsTalkoverMicEnabled
        {
            get
            {
                return _IsTalkoverMicEnabled;
            }
            // While talkover is on, the current side's chart and the selection controls are
            // disabled but the talkover control stays enabled.
            set
            {
                _IsTalkoverMicEnabled = value;

                UpdateEnabledDisabledStates();

                OnPropertyChanged(_IsTalkoverMicEnabledEventArgs);
            }
        }

        public EarSide CurrentSide
        {
            get
            {
                return _CurrentSide;
            }
            private set
            {
                _CurrentSide = value;

                OnPropertyChanged(_CurrentSideEventArgs);
            }
        }

        public bool IsOverlayExpanderEnabled
        {
            get
            {
                return _IsOverlayExpanderEnabled;
            }
            private set
            {
                _IsOverlayExpanderEnabled = value;

                OnPropertyChanged(_IsOverlayExpanderEnabledEventArgs);
            }
        }

        public bool IsTalkoverControlEnabled
        {
            get
            {
                return _IsTalkoverControlEnabled;
            }
            private set
            {
                _IsTalkoverControlEnabled = value;

                OnPropertyChanged(_IsTalkoverControlEnabledEventArgs);
            }
        }

        public bool IsManualControlEnabled
        {
            get
            {
                return _IsManualControlEnabled;
            }
            private set
            {
                _IsManualControlEnabled = value;

                OnPropertyChanged(_IsManualControlEnabledEventArgs);
            }
        }

        public string CurrentTextFrequency
        {
            get
            {
                return _CurrentTextFrequency;
            }
            // No validation here. Text that does not parse simply disables ImportThreshold.
            set
            {
                _CurrentTextFrequency = value;

                OnPropertyChanged(_CurrentTextFrequencyEventArgs);
            }
        }

        public bool IsSaveButtonEnabled
        {
            get
            {
                return _IsSaveButtonEnabled;
            }
            private set
            {
                _IsSaveButtonEnabled = value;

                OnPropertyChanged(_IsSaveButtonEnabledEventArgs);
            }
        }

        public bool IsAutoFitButtonEnabled
        {
            get
            {
                return _IsAutoFitButtonEnabled;
            }
            private set
            {
                _IsAutoFitButtonEnabled = value;

                OnPropertyChanged(_IsAutoFitButtonEnabledEventArgs);
            }
        }

        public bool IsCurveSelectionEnabled
        {
            get
            {
                return _IsCurveSelectionEnabled;
            }
            private set
            {
                _IsCurveSelectionEnabled = value;

                OnPropertyChanged(_IsCurveSelectionEnabledEventArgs);
            }
        }

        public bool IsModeSelectionEnabled
        {
            get
            {
                return _IsModeSelectionEnabled;
            }
            private set
            {
                _IsModeSelectionEnabled = value;

                OnPropertyChanged(_IsModeSelectionEnabledEventArgs);
            }
        }

        public bool ShowSavedMessage
        {
            get
            {
                return _ShowSavedMessage;
            }
            private set
            {
                _ShowSavedMessage = value;

                OnPropertyChanged(_ShowSavedMessageEventArgs);
            }
        }

        public double CurrentFrequency
        {
            // Proxies the current side's chart cursor, so each ear keeps its own frequency. It
            // returns 0 when CurrentSide is BOTH_EARS, because GetChartData returns null.
            get
            {
                double frequency = 0;

                InSituChartData chartData = GetChartData(CurrentSide);

                if (chartData != null)
                    frequency = chartData.CurrentX;

                return frequency;
            }
            // The notification is raised even when no chart accepted the value.
            set
            {
                InSituChartData chartData = GetChartData(CurrentSide);

                if (chartData != null)
                    chartData.CurrentX = value;

                OnPropertyChanged(_CurrentFrequencyEventArgs);
            }
        }

        /// <summary>
        /// Same per-ear proxy as CurrentFrequency, over CurrentY.
        /// </summary>
        public double CurrentIntensity
        {
            get
            {
                double intensity = 0;

                InSituChartData chartData = GetChartData(CurrentSide);

                if (chartData != null)
                    intensity = chartData.CurrentY;

                return intensity;
            }
            set
            {
                InSituChartData chartData = GetChartData(CurrentSide);

                if (chartData != null)
                    chartData.CurrentY = value;

                OnPropertyChanged(_CurrentIntensityEventArgs);
            }
        }

        public double ChartWidth
        {
            get
            {
                return _ChartWidth;
            }
            set
            {
                _ChartWidth = value;

                OnPropertyChanged(_ChartWidthEventArgs);
            }
        }

        public double ChartHeight
        {
            get
            {
                return _ChartHeight;
            }
            set
            {
                _ChartHeight = value;

                OnPropertyChanged(_ChartHeightEventArgs);
            }
        }

        #endregion

        #region Private Members

        /// <summary>
        /// Chart data must exist before SelectedCurve is assigned, because its setter calls
        /// SetCurrentSeries, which writes to both charts. Both lists are loaded while nothing is
        /// selected, so both filters pass. CurveSelections becomes [AirConduction, UCL] and
        /// MeasurementModes becomes [Manual, Guided], and air conduction becomes the current
        /// series. The guided server is created after that assignment, so the setter's
        /// ResetGuidedMode is a no-op here.
        /// </summary>
        private void Init()
        {
            RightChartData = new InSituChartData(_Session, _StringSvcMgr);
            LeftChartData = new InSituChartData(_Session, _StringSvcMgr);

            LoadCurveSelections();
            LoadMeasurementModes();

            SelectedCurve = CurveSelections.FirstOrDefault();

            IGuidedModeClient client = new GuidedModeClient(this);

            GuidedModeServer = new GuidedModeServer(client);

            InSituManager.IsMainAppRestarted = false;
        }

        /// <summary>
        /// The command parameter p is ignored by every command.
        /// </summary>
        private void CreateCommands()
        {
            SelectRightSide = new DelegateCommand((p) => ExecuteSelectRightSide(), (p) => CanExecuteSelectRightSide());
            SelectLeftSide = new DelegateCommand((p) => ExecuteSelectLeftSide(), (p) => CanExecuteSelectLeftSide());
            MarkResponse = new DelegateCommand((p) => ExecuteMarkResponse(), (p) => CanExecuteMarkResponse());
            MarkNoResponse = new DelegateCommand((p) => ExecuteMarkNoResponse(), (p) => CanExecuteMarkNoResponse());
            RemovePoint = new DelegateCommand((p) => ExecuteRemovePoint(), (p) => CanExecuteRemovePoint());
            RemoveAllPoints = new DelegateCommand((p) => ExecuteRemoveAllPoints(), (p) => CanExecuteRemoveAllPoints());
            Save = new DelegateCommand((p) => ExecuteSave());
            ImportThreshold = new DelegateCommand((p) => ExecuteImportThreshold(), (p) => CanExecuteImportThreshold());
        }

        private void LoadCurveSelections()
        {
            // Cleared and refilled in place, so views see collection-change notifications rather
            // than a new CurveSelections instance.
            CurveSelections.Clear();

            ObjectName thresholds = GetString(LocalStrings.Thresholds);
            if (thresholds != null)
                CurveSelections.Add(new InsituCurveSelection(CurveType.AirConduction, thresholds));

            if (SelectedMeasurementMode == null || SelectedMeasurementMode.MeasurementType == MeasurementType.Manual)
            {
                ObjectName ucl = GetString(LocalStrings.UncomfortableLevel);
                if (ucl != null)
                    CurveSelections.Add(new InsituCurveSelection(CurveType.UCL, ucl));
            }
        }

        /// <summary>
        /// The Guided entry is offered only while no curve is selected or air conduction is
        /// selected. With UCL selected the list holds Manual alone.
        /// </summary>
        private void LoadMeasurementModes()
        {
            MeasurementModes.Clear();

            ObjectName manual = GetString(LocalStrings.Manual);
            if (manual != null)
                MeasurementModes.Add(new MeasurementMode(MeasurementType.Manual, manual));

            if (SelectedCurve == null || SelectedCurve.CurveType == CurveType.AirConduction)
            {
                ObjectName guided = GetString(LocalStrings.Guided);
                if (guided != null)
                    MeasurementModes.Add(new MeasurementMode(MeasurementType.Guided, guided));
            }
        }

        /// <summary>
        /// Returns null only for a null or empty ID. A string missing from the service becomes
        /// ObjectName(-1, String.Empty), so callers' null checks pass for the fixed IDs and the
        /// entries are added with an empty label.
        /// </summary>
        private ObjectName GetString(string stringID)
        {
            if (String.IsNullOrEmpty(stringID))
                return null;

            ObjectName objName = _StringSvcMgr.GetString(stringID);
            if (objName == null)
                objName = new ObjectName(-1, String.Empty);

            return objName;
        }

        /// <summary>
        /// Loads each ear whose product is in-situ capable; unlike side selection, connection is
        /// not checked here. GetMinMaxCurves then needs the programs, so the MPO and noise-floor
        /// curves load only if CreateInSituControllers ran first.
        /// </summary>
        public void LoadCurvesFromAudiogram()
        {
            ActiveProduct left = Session.Instance.ActiveProductLeft;
            ActiveProduct right = Session.Instance.ActiveProductRight;

            bool leftIsCapable = InSituManager.IsInsituCapable(left);
            bool rightIsCapable = InSituManager.IsInsituCapable(right);

            if (leftIsCapable)
            {
                Audiogram theAudiogram = Session.Instance.Audiograms[EarSide.LEFT_EAR];
                if (theAudiogram != null)
                    LeftChartData.LoadCurvesFromAudiogram(theAudiogram);
            }

            if (rightIsCapable)
            {
                Audiogram theAudiogram = Session.Instance.Audiograms[EarSide.RIGHT_EAR];
                if (theAudiogram != null)
                    RightChartData.LoadCurvesFromAudiogram(theAudiogram);
            }

            GetMinMaxCurves();
        }

        /// <summary>
        /// Three tiers. A disabled dialog turns everything off. An active control panel leaves only
        /// manual control on. Otherwise the current side's chart and the selection controls follow
        /// the talkover flag, and the other side's chart is disabled with hidden crosshairs. The
        /// first two tiers leave crosshairs, and respectively text entry or chart IsEnabled, at
        /// their previous values. If CurrentSide is neither ear, no flag changes.
        /// </summary>
        private void UpdateEnabledDisabledStates()
        {
            if (!IsDialogEnabled)
            {
                IsSaveButtonEnabled = false;
                IsAutoFitButtonEnabled = false;
                IsTalkoverControlEnabled = false;
                LeftChartData.IsEnabled = false;
                RightChartData.IsEnabled = false;
                IsOverlayExpanderEnabled = false;
                IsManualControlEnabled = false;
                IsCurveSelectionEnabled = false;
                IsModeSelectionEnabled = false;
                ShowSavedMessage = false;
            }
            else if (IsControlPanelActive)
            {
                IsSaveButtonEnabled = false;
                IsAutoFitButtonEnabled = false;
                IsTalkoverControlEnabled = false;
                LeftChartData.IsTextEntryEnabled = false;
                RightChartData.IsTextEntryEnabled = false;
                IsOverlayExpanderEnabled = false;
                IsManualControlEnabled = true;
                IsCurveSelectionEnabled = false;
                IsModeSelectionEnabled = false;
                ShowSavedMessage = false;
            }
            else
            {
                if (CurrentSide == EarSide.RIGHT_EAR)
                {
                    IsSaveButtonEnabled = HaveCurvesChanged() && !_IsSaving;
                    // Example: in HIMatch mode with one air-conduction point on either ear,
                    // auto-fit is enabled. With no points and no save requested it is disabled.
                    // Outside HIMatch it is always disabled.
                    IsAutoFitButtonEnabled = (CanEnableAutoFit() || _SaveRequested) && (_Session.ClientFittingMode == ClientFittingMode.HIMatch);
                    IsTalkoverControlEnabled = true;
                    LeftChartData.IsEnabled = false;
                    LeftChartData.IsTextEntryEnabled = false;
                    RightChartData.IsEnabled = !IsTalkoverMicEnabled;
                    RightChartData.IsTextEntryEnabled = !IsTalkoverMicEnabled;
                    IsOverlayExpanderEnabled = !IsTalkoverMicEnabled;
                    IsManualControlEnabled = !IsTalkoverMicEnabled;
                    IsCurveSelectionEnabled = !IsTalkoverMicEnabled;
                    IsModeSelectionEnabled = !IsTalkoverMicEnabled;
                    // The saved message shows only after a save has been requested and there is
                    // currently nothing to save.
                    ShowSavedMessage = !IsSaveButtonEnabled && SaveRequested;

                    RightChartData.CrosshairsVisibility = Visibility.Visible;
                    LeftChartData.CrosshairsVisibility = Visibility.Hidden;
                }
                else if (CurrentSide == EarSide.LEFT_EAR)
                {
                    IsSaveButtonEnabled = HaveCurvesChanged() && !_IsSaving;
                    IsAutoFitButtonEnabled = (CanEnableAutoFit() || _SaveRequested) && (_Session.ClientFittingMode == ClientFittingMode.HIMatch);
                    IsTalkoverControlEnabled = true;
                    RightChartData.IsEnabled = false;
                    RightChartData.IsTextEntryEnabled = false;
                    LeftChartData.IsEnabled = !IsTalkoverMicEnabled;
                    LeftChartData.IsTextEntryEnabled = !IsTalkoverMicEnabled;
                    IsOverlayExpanderEnabled = !IsTalkoverMicEnabled;
                    IsManualControlEnabled = !IsTalkoverMicEnabled;
                    IsCurveSelectionEnabled = !IsTalkoverMicEnabled;
                    IsModeSelectionEnabled = !IsTalkoverMicEnabled;
                    ShowSavedMessage = !IsSaveButtonEnabled && _SaveRequested;

                    RightChartData.CrosshairsVisibility = Visibility.Hidden;
                    LeftChartData.CrosshairsVisibility = Visibility.Visible;
                }
            }
        }

        private void UpdateControlPanelVisibility()
        {
            // With no mode selected nothing changes, so setting InitialModeSelected before any
            // mode exists keeps the previous visibilities.
            if (SelectedMeasurementMode == null)
                return;

            if (!InitialModeSelected)
            {
                DefaultControlPanelVisibility = Visibility.Visible;
                ManualModeVisibility = Visibility.Collapsed;
                GuidedModeVisibility = Visibility.Collapsed;
            }
            else if (SelectedMeasurementMode.MeasurementType == MeasurementType.Manual)
            {
                DefaultControlPanelVisibility = Visibility.Collapsed;
                ManualModeVisibility = Visibility.Visible;
                GuidedModeVisibility = Visibility.Collapsed;
            }
            else if (SelectedMeasurementMode.MeasurementType == MeasurementType.Guided)
            {
                DefaultControlPanelVisibility = Visibility.Collapsed;
                ManualModeVisibility = Visibility.Collapsed;
                GuidedModeVisibility = Visibility.Visible;
            }
        }

        /// <summary>
        /// Both ears are switched together, so after a side change the same curve type is still
        /// being edited. A curve type other than AirConduction or UCL leaves both series unchanged.
        /// </summary>
        private void SetCurrentSeries(CurveType type)
        {
            if (type == CurveType.AirConduction)
            {
                RightChartData.CurrentSeries = RightChartData.AirConduction;
                LeftChartData.CurrentSeries = LeftChartData.AirConduction;
            }

            if (type == CurveType.UCL)
            {
                RightChartData.CurrentSeries = RightChartData.UCL;
                LeftChartData.CurrentSeries = LeftChartData.UCL;
            }
        }

        /// <summary>
        /// No-op when the type is not in the current list, for example Guided while the list was
        /// rebuilt for UCL.
        /// </summary>
        public void SetMeasurementMode(MeasurementType type)
        {
            MeasurementMode foundMode = MeasurementModes.FirstOrDefault(p => p.MeasurementType == type);

            if (foundMode != null)
                SelectedMeasurementMode = foundMode;
        }

        /// <summary>
        /// Example: the mode is Guided and UCL is selected. The mode becomes Manual and the list is
        /// rebuilt to [Manual]. SetMeasurementMode then selects it, and that setter's call to
        /// SelectedMeasurementModeChanged returns at the guard, so the curve list is not rebuilt in
        /// turn. The finally block clears the guard even if a step throws.
        /// </summary>
        private void SelectedCurveChanged()
        {
            //Fires a selectionchanged event, when we change the documents list,
            //Avoid this, and protect against any premature changes.
            if (_ChangingGuidedUCLSettings || _SelectedCurve == null || !InitialModeSelected)
                return;

            try
            {
                _ChangingGuidedUCLSettings = true;

                MeasurementType mode = SelectedMeasurementMode != null ? SelectedMeasurementMode.MeasurementType : MeasurementType.Manual;

                if (_SelectedCurve.CurveType == CurveType.UCL)
                    mode = MeasurementType.Manual;

                LoadMeasurementModes();

                SetMeasurementMode(mode);
            }
            finally
            {
                _ChangingGuidedUCLSettings = false;
            }
        }

        /// <summary>
        /// Example: UCL is selected and Guided is chosen. The curve list is rebuilt to
        /// [AirConduction] and reselected, with SelectedCurveChanged stopped by the guard. The
        /// current side's controller is then moved to 1000 Hz at 40.
        /// </summary>
        private void SelectedMeasurementModeChanged()
        {
            //Fires a selectionchanged event, when we change the documents list,
            //Avoid this, and protect against any premature changes.
            if (_ChangingGuidedUCLSettings || _SelectedMeasurementMode == null || !InitialModeSelected)
                return;

            try
            {
                _ChangingGuidedUCLSettings = true;

                LoadCurveSelections();

                InsituCurveSelection curve = CurveSelections.FirstOrDefault(p => p.CurveType == CurveType.AirConduction);
                if (curve != null)
                    SelectedCurve = curve;

                if (SelectedMeasurementMode.MeasurementType == MeasurementType.Guided)
                {
                    IInSituController controller = GetController(CurrentSide);
                    if (controller != null)
                        controller.SetPoint(LocalConstants.DefaultFrequency, LocalConstants.DefaultIntensity, true);
                }
            }
            finally
            {
                _ChangingGuidedUCLSettings = false;
            }
        }

        private bool IsInsituCapable(ActiveProduct ap)
        {
            return InSituManager.IsInsituCapable(ap);
        }

        /// <summary>
        /// True when either ear has at least one air-conduction point.
        /// </summary>
        private bool CanEnableAutoFit()
        {
            bool left = LeftChartData != null && LeftChartData.AirConduction.Any();
            bool right = RightChartData != null && RightChartData.AirConduction.Any();
            return left || right;
        }

        #region InSitu Controllers/Programs

        /// <summary>
        /// Programs are recreated first. Then, for each side with a program, the old controller's
        /// handlers are removed before it is replaced, so an old controller can no longer move this
        /// dialog's cursor. A side without a program keeps whatever controller it had. Testable
        /// frequencies are read last because they need controller, program and chart together.
        /// </summary>
        public void CreateInSituControllers()
        {
            CreateInSituPrograms();

            if (RightProgram != null && RightChartData != null)
            {
                // On main app restart,  unsubscribe FrequencyChanged and IntensityChanged
                // to avoid mem leaks.
                if (_RightController != null)
                {
                    _RightController.FrequencyChanged -= ControllerFrequencyChanged;
                    _RightController.IntensityChanged -= ControllerIntensityChanged;
                }
                _RightController = new InSituController(RightProgram, _Session, EarSide.RIGHT_EAR, _StringSvcMgr);
                _RightController.FrequencyChanged += ControllerFrequencyChanged;
                _RightController.IntensityChanged += ControllerIntensityChanged;
            }

            if (LeftProgram != null && LeftChartData != null)
            {
                if (_LeftController != null)
                {
                    _LeftController.FrequencyChanged -= ControllerFrequencyChanged;
                    _LeftController.IntensityChanged -= ControllerIntensityChanged;
                }
                _LeftController = new InSituController(LeftProgram, _Session, EarSide.LEFT_EAR, _StringSvcMgr);
                _LeftController.FrequencyChanged += ControllerFrequencyChanged;
                _LeftController.IntensityChanged += ControllerIntensityChanged;
            }

            GetTestableFrequencies();
        }

        private void CreateInSituPrograms()
        {
            // Previous programs are disposed before new ones are created, so at most one program
            // per ear exists.
            DestroyInSituPrograms();
            CreateInSituProgram(EarSide.LEFT_EAR);
            CreateInSituProgram(EarSide.RIGHT_EAR);
        }

        /// <summary>
        /// The program is started as soon as it is created, and only for a connected, capable
        /// product.
        /// </summary>
        private void CreateInSituProgram(EarSide side)
        {
            if (side == EarSide.BOTH_EARS || side == EarSide.BOTH_EARS)
                return;

            ActiveProduct ap = side == EarSide.LEFT_EAR ? _Session.ActiveProductLeft : _Session.ActiveProductRight;

            if (ap == null || !IsInsituCapable(ap) || !ap.IsConnected)
                return;

            if (side == EarSide.LEFT_EAR)
            {
                LeftProgram = new InSituMeasurement(ap.FrameWorkController, side);
                LeftProgram.StartProgram();
            }
            else
            {
                RightProgram = new InSituMeasurement(ap.FrameWorkController, side);
                RightProgram.StartProgram();
            }
        }

        /// <summary>
        /// Only enables. With no program on either side the flag is left as it is.
        /// </summary>
        public void CheckIfDialogEnabled()
        {
            if (LeftProgram != null || RightProgram != null)
                IsDialogEnabled = true;
        }

        /// <summary>
        /// The program's maximum tone amplitude becomes the chart's MPO curve and its minimum
        /// becomes the noise floor, and the extended range is shown for that ear.
        /// </summary>
        private void GetMinMaxCurves()
        {
            if (LeftProgram != null)
            {
                LeftChartData.LoadMPO(LeftProgram.MaxToneAmplitude);
                LeftChartData.LoadNoiseFloor(LeftProgram.MinToneAmplitude);
                LeftChartData.ShowExtendedRange = true;
            }

            if (RightProgram != null)
            {
                RightChartData.LoadMPO(RightProgram.MaxToneAmplitude);
                RightChartData.LoadNoiseFloor(RightProgram.MinToneAmplitude);
                RightChartData.ShowExtendedRange = true;
            }
        }

        /// <summary>
        /// Programs are disposed if they implement IDisposable and then dropped. Controllers and
        /// their subscriptions are left in place.
        /// </summary>
        public void DestroyInSituPrograms()
        {
            DestroyInSituProgram(EarSide.LEFT_EAR);
            DestroyInSituProgram(EarSide.RIGHT_EAR);

            RightProgram = null;
            LeftProgram = null;
        }

        public void DestroyInSituProgram(EarSide side)
        {
            if (side == EarSide.BOTH_EARS || side == EarSide.BOTH_EARS)
                return;

            IInSituCommunication program = GetProgram(side);

            if (program != null && program is IDisposable)
                ((IDisposable)program).Dispose();
        }

        private void GetTestableFrequencies()
        {
            GetTestableFrequencies(EarSide.LEFT_EAR);
            GetTestableFrequencies(EarSide.RIGHT_EAR);
        }

        /// <summary>
        /// Skipped unless the side has chart data, a controller and a program. A null frequency
        /// list leaves the chart's existing frequencies and text-entry restrictions unchanged.
        /// </summary>
        private void GetTestableFrequencies(EarSide side)
        {
            if (side == EarSide.BOTH_EARS || side == EarSide.BOTH_EARS)
                return;

            IInSituController controller = GetController(side);
            InSituChartData chartData = GetChartData(side);
            IInSituCommunication program = GetProgram(side);

            if (chartData != null && controller != null && program != null)
            {
                double[] testableFreqs = controller.TestableFrequencies;
                if (testableFreqs != null)
                {
                    chartData.TestableFrequencies = testableFreqs;
                    chartData.SetTextEntryRestrictions(program);
                }
            }
        }

        public void InitializFrequencies()
        {
            // For each ear, get the first available testable frequency.  
            // Set the dial to the higher of this value and 1000 Hz.
            // This is so we have a valid current frequency if no marked points,
            // and it keeps the dial in a reasonable range for lower frequency ranges.
            if (RightChartData != null && RightChartData.TestableFrequencies.Length > 0)
            {
                // Example: a first testable frequency of 250 Hz puts the dial at 1000 Hz, and one
                // of 2000 Hz puts it at 2000 Hz.
                var rightTestableFreq = RightChartData.TestableFrequencies[0];
                RightChartData.CurrentX = Math.Max(LocalConstants.DefaultFrequency, rightTestableFreq);

            }
            if (LeftChartData != null && LeftChartData.TestableFrequencies.Length > 0)
            {
                var leftTestableFreq = LeftChartData.TestableFrequencies[0];
                LeftChartData.CurrentX = Math.Max(LocalConstants.DefaultFrequency, leftTestableFreq);
            }
        }

        /// <summary>
        /// Both ears start at 40, independent of the current side.
        /// </summary>
        public void InitializeIntensities()
        {
            if (RightChartData != null)
                RightChartData.CurrentY = LocalConstants.DefaultIntensity;

            if (LeftChartData != null)
                LeftChartData.CurrentY = LocalConstants.DefaultIntensity;
        }

        /// <summary>
        /// True if either ear reports changed data. The Save button uses this.
        /// </summary>
        public bool HaveCurvesChanged()
        {
            if (RightChartData != null && RightChartData.HasDataChanged())
                return true;

            if (LeftChartData != null && LeftChartData.HasDataChanged())
                return true;

            return false;
        }
        #endregion

        #region helpers

        /// <summary>
        /// BOTH_EARS yields null, and any value other than LEFT_EAR yields the right chart.
        /// GetController and GetProgram below follow the same rule.
        /// </summary>
        private InSituChartData GetChartData(EarSide side)
        {
            if (side == EarSide.BOTH_EARS || side == EarSide.BOTH_EARS)
                return null;

            return side == EarSide.LEFT_EAR ? LeftChartData : RightChartData;
        }

        private IInSituController GetController(EarSide side)
        {
            if (side == EarSide.BOTH_EARS || side == EarSide.BOTH_EARS)
                return null;

            return side == EarSide.LEFT_EAR ? _LeftController : _RightController;

        }

        private IInSituCommunication GetProgram(EarSide side)
        {
            if (side == EarSide.BOTH_EARS || side == EarSide.BOTH_EARS)
                return null;

            return side == EarSide.LEFT_EAR ? LeftProgram : RightProgram;
        }

        #endregion

        #region events

        /// <summary>
        /// The previous side's tone is stopped before switching. CurrentSide is assigned before
        /// CurrentFrequency and CurrentIntensity are read, so the new controller is positioned at
        /// the new ear's own cursor rather than the old one.
        /// </summary>
        private void ChangeSide(EarSide side)
        {
            if (side == EarSide.BOTH_EARS || side == EarSide.BOTH_EARS)
                return;

            EarSide prevSide = side == EarSide.LEFT_EAR ? EarSide.RIGHT_EAR : EarSide.LEFT_EAR;
            IInSituController controller = GetController(side);
            IInSituController prevController = GetController(prevSide);

            // Stop tone on side changed
            if (prevController != null)
                prevController.StopTone();

            CurrentSide = side;
            CurrentInSituController = controller;

            if (controller != null)
                controller.SetPoint(CurrentFrequency, CurrentIntensity, true);
            
            UpdateEnabledDisabledStates();

            ResetGuidedMode();

            OnActiveSideChanged();
        }

        #endregion

        #region chart logic
        /// <summary>
        /// Public so callers other than the MarkResponse command can record a point. It does not
        /// reset guided mode itself.
        /// </summary>
        public void MarkResponsePoint()
        {
            InSituChartData chartData = GetChartData(CurrentSide);

            if (chartData != null)
            {
                chartData.MarkResponsePoint(chartData.CurrentSeries, CurrentFrequency, CurrentIntensity);
                UpdateEnabledDisabledStates();
            }
        }

        public void MarkeNoResponsePoint()
        {
            InSituChartData chartData = GetChartData(CurrentSide);

            if (chartData != null)
            {
                chartData.MarkNoResponsePoint(chartData.CurrentSeries, CurrentFrequency, CurrentIntensity);
                UpdateEnabledDisabledStates();
            }
        }

        /// <summary>
        /// Returns NaN when there is no chart for the current side, for example with BOTH_EARS.
        /// </summary>
        public double GetMarkedIntensity(double frequency)
        {
            InSituChartData chartData = GetChartData(CurrentSide);
            if (chartData != null)
                return chartData.GetMarkedIntensity(frequency);
            return Double.NaN;
        }

        /// <summary>
        /// Lets an outside caller mark a save as requested without saving, which enables auto-fit
        /// in HIMatch mode.
        /// </summary>
        public void SetSaveRequested()
        {
            _SaveRequested = true;

            UpdateEnabledDisabledStates();
        }

        #endregion

        #region w34 changes

        private void OnActiveSideChanged()
        {
            if (ActiveSideChanged != null)
                ActiveSideChanged(this, new EventArgs());
        }

        private void OnMeasurementModeChanged()
        {
            if (MeasurementModeChanged != null)
                MeasurementModeChanged(this, new EventArgs());
        }

        #region CurveExtensions
        /// <summary>
        /// Order: references are updated, UCL curves go into the audiograms, the host is marked
        /// dirty, and the flags are recomputed while _IsSaving is still true. That keeps the Save
        /// button off and shows the saved message. _IsSaving is cleared afterwards without another
        /// recompute, so the button stays off until the next state change.
        /// </summary>
        public void SaveChanges()
        {
            _IsSaving = true;

            if (RightChartData != null)
            {
                RightChartData.UpdateReferences();
                SetSessionAudiogramCurves(EarSide.RIGHT_EAR, RightChartData);
            }

            if (LeftChartData != null)
            {
                LeftChartData.UpdateReferences();
                SetSessionAudiogramCurves(EarSide.LEFT_EAR, LeftChartData);
            }

            _Session.IsHostDirty = true;
            SaveRequested = true;
            UpdateEnabledDisabledStates();
            SaveInSituCurvesInSession();
            _IsSaving = false;
        }

        /// <summary>
        /// Curves for an ear without chart data are passed as null. Timestamps are updated before
        /// the hand-off to InSituManager, as the existing comment requires.
        /// </summary>
        private void SaveInSituCurvesInSession()
        {
            SysCurve leftACCurve = null;
            SysCurve rightACCurve = null;
            SysCurve leftUCLCurve = null;
            SysCurve rightUCLCurve = null;

            if (RightChartData != null)
            {
                rightACCurve = RightChartData.GetAirconductionCurve();
                rightUCLCurve = RightChartData.GetUCLCurve();
            }

            if (LeftChartData != null)
            {
                leftACCurve = LeftChartData.GetAirconductionCurve();
                leftUCLCurve = LeftChartData.GetUCLCurve();
            }
            //This makes sure the "inSitu" curves are recongised as the latest
            //measured ones if audiogram is saved
            UpdateAudiogramTimeStamp();


            InSituManager.SaveInSituCurves(leftACCurve, rightACCurve, leftUCLCurve, rightUCLCurve);
        }

        /// <summary>
        /// Both ears' audiograms get the same kind of stamp: local wall-clock time without offset.
        /// </summary>
        private void UpdateAudiogramTimeStamp()
        {
            Audiogram rightAudiogram = Session.Instance.Audiograms[EarSide.RIGHT_EAR];
            if (rightAudiogram != null)
                rightAudiogram.CreationDate = DateTimeOffset.Now.DateTime;

            Audiogram leftAudiogram = Session.Instance.Audiograms[EarSide.LEFT_EAR];
            if (leftAudiogram != null)
                leftAudiogram.CreationDate = DateTimeOffset.Now.DateTime;
        }

        /// <summary>
        /// This getter and the three below return null when the side has no chart data, for example
        /// BOTH_EARS.
        /// </summary>
        public SysCurve GetACCurve(EarSide side)
        {
            SysCurve curve = null;
            InSituChartData chartData = GetChartData(side);
            if (chartData != null)
                curve = chartData.GetAirconductionCurve();
            return curve;
        }

        public SysCurve GetACReferenceCurve(EarSide side)
        {
            SysCurve curve = null;
            InSituChartData chartData = GetChartData(side);
            if (chartData != null)
                curve = chartData.GetAirconductionReferenceCurve();
            return curve;
        }

        public SysCurve GetUCLCurve(EarSide side)
        {
            SysCurve curve = null;
            InSituChartData chartData = GetChartData(side);
            if (chartData != null)
                curve = chartData.GetUCLCurve();
            return curve;
        }

        public SysCurve GetUCLReferenceCurve(EarSide side)
        {
            SysCurve curve = null;
            InSituChartData chartData = GetChartData(side);
            if (chartData != null)
                curve = chartData.GetUCLReferenceCurve();
            return curve;
        }

        /// <summary>
        /// A null curve or BOTH_EARS is ignored.
        /// </summary>
        public void MergeWithAirConduction(EarSide side, SysCurve curve)
        {
            if (curve == null)
                return;

            if (EarSide.BOTH_EARS == side || EarSide.BOTH_EARS == side)
                return;

            InSituChartData chartData = GetChartData(side);
            if (chartData != null)
                chartData.MergeWithAirConduction(curve);
        }

        #endregion // Curve Extensions

        #region Helpers

        /// <summary>
        /// The acknowledgement is cached in InSituManager, so the dialog appears only until it is
        /// acknowledged once. A refusal stores false, so the dialog is shown again at the next
        /// crossing. A null DialogResult returns false without storing anything. The owner is
        /// cleared in finally so the dialog does not keep a reference to the window.
        /// </summary>
        private bool HasAcknowledgedExtRangeWarning()
        {
            if (InSituManager.HasAcknowledgedExtRangeWarning)
                return true;

            ExtendedRangeWarningDlg dlg = new ExtendedRangeWarningDlg(_StringSvcMgr);
            var insituWindow = GetInSituWindow();
            try
            {
                if (insituWindow != null)
                    dlg.Owner = insituWindow;
                dlg.ShowDialog();

                if (dlg.DialogResult != null)
                {
                    // The stored acknowledgement and the return value are the same value: true
                    // only when the result is InsituWarningDialogResults.ExtendedWarningAcknowledged.
                    bool retVal = (InsituWarningDialogResults)dlg.DialogResult == InsituWarningDialogResults.ExtendedWarningAcknowledged;
                    InSituManager.HasAcknowledgedExtRangeWarning = retVal;
                    return retVal;
                }
            }
            finally
            {
                dlg.Owner = null;
            }
            return false;
        }

        /// <summary>
        /// Returns the first active window of the application, or null when none is active. The
        /// warning dialog is then shown without an owner.
        /// </summary>
        private Window GetInSituWindow()
        {
            // always an active window when insitu is invoked
            foreach (var wnd in Application.Current.Windows)
            {
                if ((wnd != null) && ((Window)wnd).IsActive)
                {
                    return (Window)wnd;
                }
            }
            return null;
        }

        /// <summary>
        /// Example: moving from 95 to 100 without acknowledgement keeps 95. After acknowledgement
        /// the value goes to 100.
        /// </summary>
        private double GetExtendedRangeIntensity(double newValue, double oldValue)
        {
            if (!HasAcknowledgedExtRangeWarning())
                return oldValue;

            return newValue;
        }

        /// <summary>
        /// Only the UCL curve is written into the audiogram here, through SetInSituLDLCurve.
        /// Air-conduction curves reach the session only through SaveInSituCurvesInSession.
        /// </summary>
        private void SetSessionAudiogramCurves(EarSide side, InSituChartData chartData)
        {
            Audiogram audiogram = Session.Instance.Audiograms[side];

            if (audiogram == null)
                return;

            // When selecting the Miscellaneous tab and changing a jump setting, 
            // we may be messing up the curve here because we may be overwriting the entire curve with previous data.
            // Therefore, if there's no data in the graph, do not update the actual curve.
            if (CurveExtension.HasData(chartData.GetUCLCurve()))
            {
                audiogram.SetInSituLDLCurve(chartData.GetUCLCurve());
            }
        }

        #endregion // Helpers

        #region Guided Mode

        /// <summary>
        /// Also called after every mark, removal, side change, curve change and controller
        /// frequency change, so guided state never outlives the point it was about.
        /// </summary>
        public void ResetGuidedMode()
        {
            if (GuidedModeServer != null)
                GuidedModeServer.Reset();
        }

        #endregion

        #endregion

        #endregion

        #region IDisposable Members

        /// <summary>
        /// Programs are disposed first, then both charts. Controllers and their event subscriptions
        /// are not released here.
        /// </summary>
        public void Dispose()
        {
            DestroyInSituPrograms();

            // Prevent memory leaks.
            if (RightChartData != null)
                RightChartData.Dispose();
            if (LeftChartData != null)
                LeftChartData.Dispose();
        }

        #endregion

        #region IInSituController events

        /// <summary>
        /// The sender is not consulted, so the value lands in whichever side is current.
        /// </summary>
        private void ControllerFrequencyChanged(object sender, ChangeEventArgs<double> e)
        {
            CurrentFrequency = e.NewValue;

            ResetGuidedMode();
        }

        /// <summary>
        /// Only values at or above 100 go through the warning. Below that the new value is applied
        /// directly.
        /// </summary>
        private void ControllerIntensityChanged(object sender, ChangeEventArgs<double> e)
        {
            double newValue = e.NewValue;

            if (newValue >= LocalConstants.ExtendedRangeLimit)
                newValue = GetExtendedRangeIntensity(e.NewValue, e.OldValue);

            CurrentIntensity = newValue;
        }

        #endregion

        #region INotifyPropertyChanged Members

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Each property passes one of the cached argument objects below instead of allocating new
        /// arguments per change.
        /// </summary>
        protected void OnPropertyChanged(PropertyChangedEventArgs eventArgs)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, eventArgs);
        }

        /// <summary>
        /// The names must match the property names exactly, or bindings will not refresh.
        /// </summary>
        private static readonly PropertyChangedEventArgs _InitialModeSelectedEventArgs = new PropertyChangedEventArgs("InitialModeSelected");
        private static readonly PropertyChangedEventArgs _CurveSelectionsEventArgs = new PropertyChangedEventArgs("CurveSelections");
        private static readonly PropertyChangedEventArgs _SelectedCurveEventArgs = new PropertyChangedEventArgs("SelectedCurve");
        private static readonly PropertyChangedEventArgs _MeasurementModesEventArgs = new PropertyChangedEventArgs("MeasurementModes");
        private static readonly PropertyChangedEventArgs _SelectedMeasurementModeEventArgs = new PropertyChangedEventArgs("SelectedMeasurementMode");
        private static readonly PropertyChangedEventArgs _DefaultControlPanelVisibilityEventArgs = new PropertyChangedEventArgs("DefaultControlPanelVisibility");
        private static readonly PropertyChangedEventArgs _ManualModeVisibilityEventArgs = new PropertyChangedEventArgs("ManualModeVisibility");
        private static readonly PropertyChangedEventArgs _GuidedModeVisibilityEventArgs = new PropertyChangedEventArgs("GuidedModeVisibility");
        private static readonly PropertyChangedEventArgs _ShowConventionalCurvesEventArgs = new PropertyChangedEventArgs("ShowConventionalCurves");
        private static readonly PropertyChangedEventArgs _ShowSpeechBananaEventArgs = new PropertyChangedEventArgs("ShowSpeechBanana");
        private static readonly PropertyChangedEventArgs _ShowPhonemesEventArgs = new PropertyChangedEventArgs("ShowPhonemes");
        private static readonly PropertyChangedEventArgs _ShowFamiliarSoundsEventArgs = new PropertyChangedEventArgs("ShowFamiliarSounds");
        private static readonly PropertyChangedEventArgs _SaveRequestedEventArgs = new PropertyChangedEventArgs("SaveRequested");
        private static readonly PropertyChangedEventArgs _IsDialogEnabledEventArgs = new PropertyChangedEventArgs("IsDialogEnabled");
        private static readonly PropertyChangedEventArgs _IsControlPanelActiveEventArgs = new PropertyChangedEventArgs("IsControlPanelActive");
        private static readonly PropertyChangedEventArgs _IsTalkoverMicEnabledEventArgs = new PropertyChangedEventArgs("IsTalkoverMicEnabled");
        private static readonly PropertyChangedEventArgs _CurrentSideEventArgs = new PropertyChangedEventArgs("CurrentSide");
        private static readonly PropertyChangedEventArgs _IsOverlayExpanderEnabledEventArgs = new PropertyChangedEventArgs("IsOverlayExpanderEnabled");
        private static readonly PropertyChangedEventArgs _IsTalkoverControlEnabledEventArgs = new PropertyChangedEventArgs("IsTalkoverControlEnabled");
        private static readonly PropertyChangedEventArgs _IsManualControlEnabledEventArgs = new PropertyChangedEventArgs("IsManualControlEnabled");
        private static readonly PropertyChangedEventArgs _CurrentTextFrequencyEventArgs = new PropertyChangedEventArgs("CurrentTextFrequency");
        private static readonly PropertyChangedEventArgs _IsSaveButtonEnabledEventArgs = new PropertyChangedEventArgs("IsSaveButtonEnabled");
        private static readonly PropertyChangedEventArgs _IsAutoFitButtonEnabledEventArgs = new PropertyChangedEventArgs("IsAutoFitButtonEnabled");
        private static readonly PropertyChangedEventArgs _IsCurveSelectionEnabledEventArgs = new PropertyChangedEventArgs("IsCurveSelectionEnabled");
        private static readonly PropertyChangedEventArgs _IsModeSelectionEnabledEventArgs = new PropertyChangedEventArgs("IsModeSelectionEnabled");
        private static readonly PropertyChangedEventArgs _ShowSavedMessageEventArgs = new PropertyChangedEventArgs("ShowSavedMessage");
        private static readonly PropertyChangedEventArgs _CurrentFrequencyEventArgs = new PropertyChangedEventArgs("CurrentFrequency");
        private static readonly PropertyChangedEventArgs _CurrentIntensityEventArgs = new PropertyChangedEventArgs("CurrentIntensity");
        private static readonly PropertyChangedEventArgs _ChartWidthEventArgs = new PropertyChangedEventArgs("ChartWidth");
        private static readonly PropertyChangedEventArgs _ChartHeightEventArgs = new PropertyChangedEventArgs("ChartHeight");

        #endregion

    }
}
