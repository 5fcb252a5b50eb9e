using System;
using System.Collections.Generic;
using System.Windows;
using CyveZo.Fuse.Common;
using CyveZo.Fuse.DomainSupport;
using CyveZo.Fuse.Library.StringService;
using CyveZo.Fuse.Support;
using CyveZo.Fuse.UI.Support;
using Audiogram = CyveZo.Fuse.DomainSupport.Audiogram;
using BaseViewModel = CyveZo.Fuse.DeviceManager.UI.ViewModels.BaseViewModel;
using ISession = CyveZo.Fuse.Domain.Interfaces.ISession;
using INoahHost = CyveZo.Fuse.Domain.Interfaces.INoahHost;
using IRemHost = CyveZo.Fuse.Domain.IRemHost;
namespace CyveZo.Fuse.UI.Pediatrics
{
    /// <summary>
    ///   This is the VM for the dialog, it centralizes all the viewmodel functionality that is common to all the tabs and measures within.
    /// </summary>
    public class RealEarMeasurementsDialogViewModel : BaseViewModel
    {
        #region helper class

        internal static class DesignTimeStringIDs
        {
            public static readonly Tuple<string, ObjectName> REMString = new Tuple<string, ObjectName>("REMString", new ObjectName(-1, "Real Ear Measurements"));
            public static readonly Tuple<string, ObjectName> Audiogram = new Tuple<string, ObjectName>("Audiogram", new ObjectName(-1, "Audiogram"));
            public static readonly Tuple<string, ObjectName> RECD = new Tuple<string, ObjectName>("RECD", new ObjectName(-1, "RECD"));
            public static readonly Tuple<string, ObjectName> REUG = new Tuple<string, ObjectName>("REUG", new ObjectName(-1, "REUG"));
            public static readonly Tuple<string, ObjectName> Save = new Tuple<string, ObjectName>("Save", new ObjectName(-1, "Save"));
            public static readonly Tuple<string, ObjectName> Close = new Tuple<string, ObjectName>("Close", new ObjectName(-1, "Close"));
            public static readonly Tuple<string, ObjectName> OpenRemModule = new Tuple<string, ObjectName>("OpenRemModule", new ObjectName(-1, "OpenRemModule"));
            public static readonly Tuple<string, ObjectName> ImportFromNoah = new Tuple<string, ObjectName>("ImportFromNoah", new ObjectName(-1, "ImportFromNoah"));
            public static readonly Tuple<string, ObjectName> RightEar = new Tuple<string, ObjectName>("RightEar", new ObjectName(-1, "Right Ear"));
            public static readonly Tuple<string, ObjectName> LeftEar = new Tuple<string, ObjectName>("LeftEar", new ObjectName(-1, "LeftEar"));
        }

        internal static class RunTimeStringIDs
        {
            public const string REMString = "6698";

            public const string Audiogram = "2148";

            public const string RECD = "6410";

            public const string REUG = "6411";

            public const string Save = "2825";

            public const string Close = "2874";

            public const string OpenRemModule = "6695";

            public const string ImportFromNoah = "6694";

            public const string RightEar = "2913";

            public const string LeftEar = "2914";
        }

        private static class MsgStrings
        {
            public const string UsingZeroDBInput = "5032";

            public const string NotEnoughMainPoints = "5198";
        }

        #endregion

        #region Fields

        public static readonly DependencyProperty ViewModelRecdProperty = DependencyProperty.Register("ViewModelRecd", typeof(RecdViewModel), typeof(RealEarMeasurementsDialogViewModel));
        public static readonly DependencyProperty ViewModelReugProperty = DependencyProperty.Register("ViewModelReug", typeof(ReugViewModel), typeof(RealEarMeasurementsDialogViewModel));
        public static readonly DependencyProperty ViewModelAudiogramsProperty = DependencyProperty.Register("ViewModelAudiograms", typeof(AudiogramViewModel), typeof(RealEarMeasurementsDialogViewModel));

        public static readonly DependencyProperty IsSaveButtonEnabledProperty = DependencyProperty.Register("IsSaveButtonEnabled", typeof(bool),
                                                                                                            typeof(RealEarMeasurementsDialogViewModel),
                                                                                                            new PropertyMetadata(false));

        public static readonly DependencyProperty IsOpenRemModuleButtonEnabledProperty = DependencyProperty.Register("IsOpenRemModuleButtonEnabled", typeof(bool),
                                                                                                                     typeof(RealEarMeasurementsDialogViewModel),
                                                                                                                     new PropertyMetadata(false));

        public static readonly DependencyProperty IsImportFromNoahButtonEnabledProperty = DependencyProperty.Register("IsImportFromNoahButtonEnabled", typeof(bool),
                                                                                                                      typeof(RealEarMeasurementsDialogViewModel),
                                                                                                                      new PropertyMetadata(false));

        public static readonly DependencyProperty IsDisplayingAudiogramProperty = DependencyProperty.Register("IsDisplayingAudiogram", typeof(bool),
                                                                                                               typeof(RealEarMeasurementsDialogViewModel),
                                                                                                               new PropertyMetadata(false));

        public static readonly DependencyProperty IsOpenRemModuleButtonVisibleProperty = DependencyProperty.Register("IsOpenRemModuleButtonVisible", typeof(bool),
                                                                                                                      typeof(RealEarMeasurementsDialogViewModel),
                                                                                                                      new PropertyMetadata(false));

        public static readonly DependencyProperty IsImportFromNoahButtonVisibleProperty = DependencyProperty.Register("IsImportFromNoahButtonVisible", typeof(bool),
                                                                                                                       typeof(RealEarMeasurementsDialogViewModel),
                                                                                                                       new PropertyMetadata(false));

        public static readonly DependencyProperty ShowSavedMessageProperty = DependencyProperty.Register("ShowSavedMessage", typeof(bool),
                                                                                                          typeof(RealEarMeasurementsDialogViewModel),
                                                                                                          new PropertyMetadata(false));

        public static readonly DependencyProperty TabControlSelectedIndexProperty = DependencyProperty.Register("TabControlSelectedIndex", typeof(int),
                                                                                                                typeof(RealEarMeasurementsDialogViewModel),
                                                                                                                new PropertyMetadata(0));

        readonly ISession _Session;
        readonly IStringServiceManager _StringServiceManager;
        readonly RemDataType _RemDataTypeSelected;
        bool _IsSaveNeeded;

        #endregion

        #region Property's

        /// <summary>
        ///   Flags that the user is to save the changes.
        /// </summary>
        /// <value> <c>true</c> if this instance is dirty; otherwise, <c>false</c> . </value>
        public bool IsDirty
        {
            get { return _IsSaveNeeded; }
        }

        #endregion

        #region Commands

        /// <summary>
        ///   Gets the import NOAH button command.
        /// </summary>
        /// <value> The import NOAH button command. </value>
        public DelegateCommand<PediatricDialogResults> ImportNoahButtonCommand { get; private set; }

        /// <summary>
        ///   Gets the save button command.
        /// </summary>
        /// <value> The save button command. </value>
        public DelegateCommand SaveButtonCommand { get; private set; }

        /// <summary>
        ///   Gets the close button command.
        /// </summary>
        /// <value> The close button command. </value>
        public DelegateCommand<PediatricDialogResults> CloseButtonCommand { get; private set; }

        /// <summary>
        ///   Gets the open REM button command.
        /// </summary>
        /// <value> The open REM button command. </value>
        public DelegateCommand<PediatricDialogResults> OpenRemButtonCommand { get; private set; }

        #endregion

        #region Property Declarations

        /// <summary>
        ///   Gets or sets the child view model for Recd.
        /// </summary>
        /// <value> The view model recd. </value>
        public RecdViewModel ViewModelRecd
        {
            get { return (RecdViewModel)GetValue(ViewModelRecdProperty); }
            set { SetValue(ViewModelRecdProperty, value); }
        }

        /// <summary>
        ///   Gets or sets the child view model for Reug.
        /// </summary>
        /// <value> The view model reug. </value>
        public ReugViewModel ViewModelReug
        {
            get { return (ReugViewModel)GetValue(ViewModelReugProperty); }
            set { SetValue(ViewModelReugProperty, value); }
        }

        /// <summary>
        ///   Gets or sets the child view model for Audiogram
        /// </summary>
        /// <value> The view model audiograms. </value>
        public AudiogramViewModel ViewModelAudiograms
        {
            get { return (AudiogramViewModel)GetValue(ViewModelAudiogramsProperty); }
            set { SetValue(ViewModelAudiogramsProperty, value); }
        }

        /// <summary>
        ///   Gets or sets if the save button is on
        /// </summary>
        /// <value> <c>true</c> if this instance is save button enabled; otherwise, <c>false</c> . </value>
        public bool IsSaveButtonEnabled
        {
            get { return (bool)GetValue(IsSaveButtonEnabledProperty); }
            set { SetValue(IsSaveButtonEnabledProperty, value); }
        }

        /// <summary>
        ///   Gets or sets whether Open REM Module button enabled.
        /// </summary>
        /// <value> Is <c>true</c> if it's enabled. </value>
        public bool IsOpenRemModuleButtonEnabled
        {
            get { return (bool)GetValue(IsOpenRemModuleButtonEnabledProperty); }
            set { SetValue(IsOpenRemModuleButtonEnabledProperty, value); }
        }

        /// <summary>
        ///   Gets or sets whether Import From NOAH button is enabled.
        /// </summary>
        /// <value> Is <c>true</c> if it's enabled. </value>
        public bool IsImportFromNoahButtonEnabled
        {
            get { return (bool)GetValue(IsImportFromNoahButtonEnabledProperty); }
            set { SetValue(IsImportFromNoahButtonEnabledProperty, value); }
        }

        /// <summary>
        ///   Gets or sets whether Audiogram chart is displayed
        /// </summary>
        /// <value> Is <c>true</c> if audiogram is displayed. </value>
        public bool IsDisplayingAudiogram
        {
            get { return (bool)GetValue(IsDisplayingAudiogramProperty); }
            set { SetValue(IsDisplayingAudiogramProperty, value); }
        }

        /// <summary>
        ///   Gets or sets whether Open REM Module is visible.
        /// </summary>
        /// <value> Is <c>true</c> if it is visible. </value>
        public bool IsOpenRemModuleButtonVisible
        {
            get { return (bool)GetValue(IsOpenRemModuleButtonVisibleProperty); }
            set { SetValue(IsOpenRemModuleButtonVisibleProperty, value); }
        }

        /// <summary>
        ///   Gets or sets whether Import From NOAH is visible.
        /// </summary>
        /// <value> Is <c>true</c> if it is visible. </value>
        public bool IsImportFromNoahButtonVisible
        {
            get { return (bool)GetValue(IsImportFromNoahButtonVisibleProperty); }
            set { SetValue(IsImportFromNoahButtonVisibleProperty, value); }
        }

        /// <summary>
        ///   Gets or sets whether the Saved Message is shown.
        /// </summary>
        /// <value> Is <c>true</c> if it is shown. </value>
        public bool ShowSavedMessage
        {
            get { return (bool)GetValue(ShowSavedMessageProperty); }
            set { SetValue(ShowSavedMessageProperty, value); }
        }

        /// <summary>
        ///   Gets or sets which Tab is selected based on input
        /// </summary>
        /// <value> Which tab is selected. </value>
        public int TabControlSelectedIndex
        {
            get { return (int)GetValue(TabControlSelectedIndexProperty); }
            set { SetValue(TabControlSelectedIndexProperty, value); }
        }

        #endregion

        #region Constructors

        /// <summary>
        ///   Initializes a new instance of the
        ///   <see cref="RealEarMeasurementsDialogViewModel" />
        ///   class.
        /// </summary>
        public RealEarMeasurementsDialogViewModel()
            : this(null, null, RemDataType.Undefined, null)
        {
        }

        /// <summary>
        ///   Initializes a new instance of the
        ///   <see cref="RealEarMeasurementsDialogViewModel" />
        ///   class.
        /// </summary>
        /// <param name="session"> The session. </param>
        /// <param name="strSvcMgr"> The string service manager to use </param>
        /// <param name="dataTypeRem"> The rem data type that was selected </param>
        /// <param name="closeCommand"> The delegate command that is fired when the dialog is being closed </param>
        public RealEarMeasurementsDialogViewModel(ISession session, IStringServiceManager strSvcMgr, RemDataType dataTypeRem, DelegateCommand closeCommand)
            : base(strSvcMgr, closeCommand)
        {
            _Session = session;
            _StringServiceManager = strSvcMgr;
            _RemDataTypeSelected = dataTypeRem;

            // Design mode skips the null checks, because the parameterless constructor passes null
            // for every dependency.
            if (IsInDesignMode)
            {
                InitializeDesignFields();
            }
            else
            {
                // still a check for pre-designer sessions
                if (session == null)
                {
                    throw new ArgumentNullException("session", "Session cannot be null");
                }

                if (strSvcMgr == null)
                {
                    throw new ArgumentNullException("strManager", "String Manager cannot be null");
                }

                InitializeRunTimeFields();
            }
            InitializeCommands();
        }

        #endregion

        #region Initialization

        private void InitializeDesignFields()
        {
            AddStrings(typeof(DesignTimeStringIDs));
        }

        private void InitializeRunTimeFields()
        {
            AddStrings(typeof(RunTimeStringIDs));

            ViewModelRecd = new RecdViewModel(_Session, _StringServiceManager, true);
            ViewModelReug = new ReugViewModel(_Session, _StringServiceManager, true);

            TabControlSelectedIndex = 0; //Set default to first tab - Audiogram
            // Only the Undefined data type creates the audiogram child; for RECD or REUG it stays
            // null, and every later use of ViewModelAudiograms must allow for that.
            if (_RemDataTypeSelected == RemDataType.Undefined)
            {
                ViewModelAudiograms = new AudiogramViewModel(_Session, _StringServiceManager, true);
                IsDisplayingAudiogram = true;
            }
            else if (_RemDataTypeSelected == RemDataType.RECD)
            {
                TabControlSelectedIndex = 1;
            }
            else
            {
                // Any type other than Undefined or Recd lands on the third tab, so a new RemDataType
                // value would open the REUG tab.
                TabControlSelectedIndex = 2;
            }
            // Load attaches the change listeners, so it has to run after all the child view models
            // are created; a child assigned later would not drive the save button.
            Load();
        }

        private void InitializeCommands()
        {
            // Import, close and open-module all only close the window; the caller works out the
            // action from the PediatricDialogResults value.
            ImportNoahButtonCommand = new DelegateCommand<PediatricDialogResults>(c => ExecuteDialogClose(c));
            SaveButtonCommand = new DelegateCommand(c => ExecuteSave());
            CloseButtonCommand = new DelegateCommand<PediatricDialogResults>(c => ExecuteDialogClose(c));
            OpenRemButtonCommand = new DelegateCommand<PediatricDialogResults>(c => ExecuteDialogClose(c));
        }

        #endregion

        #region Methods

        private void Load()
        {
            bool enableRemIntegration = false;
            IsImportFromNoahButtonVisible = false;
            IsOpenRemModuleButtonVisible = false;

            // Import and open-module buttons are enabled only for a Noah host, but the open-module
            // button is shown only when that host is also an IRemHost reporting REM as available.
            if (_Session.Host != null && _Session.Host is INoahHost)
            {
                IsImportFromNoahButtonVisible = true;
                IsImportFromNoahButtonEnabled = true;
                IsOpenRemModuleButtonEnabled = true;
                IRemHost remHost = _Session.Host as IRemHost;

                if (remHost != null)
                {
                    enableRemIntegration = remHost.IsRemAvailable();
                }
            }
            // Visibility is set once at the end, so a Noah host without REM support keeps the
            // open-module button enabled but hidden.
            IsOpenRemModuleButtonVisible = enableRemIntegration;
            ToggleCurveChangedListeners(true);
        }

        /// <summary>
        ///   Sets the working data for RECD and REUG measured curves, if one or more parameters exist with data then import was run
        /// </summary>
        /// <param name="remData"> The base REM data communicated from Device Manager. </param>
        public void SetWorkingMeasuredData(List<RealEarMeasurementData> remData)
        {
            // Imported data is dropped without notice when either tab view model is missing, which
            // is the case in design mode.
            if (ViewModelRecd != null && ViewModelReug != null)
            {
                // Any entry whose type is not Recd is treated as REUG, and any side other than
                // Left is treated as Right. When two entries share a type and side, the later one
                // wins.
                foreach (RealEarMeasurementData remDatum in remData)
                {
                    if (remDatum.DataType == RemDataType.RECD)
                    {
                        if (remDatum.EarSide == EarSide.LEFT_EAR)
                        {
                            ViewModelRecd.LeftWorkingCurve = remDatum.Measured;
                            ViewModelRecd.LeftCreationDate = remDatum.CreationDate;
                            ViewModelRecd.IsUseMeasuredLeftEnabled = true;
                            ViewModelRecd.IsUseMeasuredLeftChecked = true;
                        }
                        else
                        {
                            ViewModelRecd.RightWorkingCurve = remDatum.Measured;
                            ViewModelRecd.RightCreationDate = remDatum.CreationDate;
                            ViewModelRecd.IsUseMeasuredRightEnabled = true;
                            ViewModelRecd.IsUseMeasuredRightChecked = true;
                        }
                    }
                    else
                    {
                        if (remDatum.EarSide == EarSide.LEFT_EAR)
                        {
                            ViewModelReug.LeftWorkingCurve = remDatum.Measured;
                            ViewModelReug.LeftCreationDate = remDatum.CreationDate;
                            ViewModelReug.IsUseMeasuredLeftEnabled = true;
                            ViewModelReug.IsUseMeasuredLeftChecked = true;
                        }
                        else
                        {
                            ViewModelReug.RightWorkingCurve = remDatum.Measured;
                            ViewModelReug.RightCreationDate = remDatum.CreationDate;
                            ViewModelReug.IsUseMeasuredRightEnabled = true;
                            ViewModelReug.IsUseMeasuredRightChecked = true;
                        }
                    }
                }
                // Called once after the loop so each tab processes all imported curves together,
                // not once for each entry.
                ViewModelRecd.UpdateMeasuredDataChanges();
                ViewModelReug.UpdateMeasuredDataChanges();
            }
        }

        private void UpdateSaveButtonEnabledStatus()
        {
            //Save is on when any child control has changes waiting to be save
            if ((ViewModelReug != null && ViewModelReug.HaveChanges())
                || (ViewModelRecd != null && ViewModelRecd.HaveChanges())
                || (ViewModelAudiograms != null && ViewModelAudiograms.HaveChanges()))
            {
                _IsSaveNeeded = true;
            }
            else
            {
                _IsSaveNeeded = false;
            }
            IsSaveButtonEnabled = _IsSaveNeeded;
        }

        /// <summary>
        ///   Saves the changes to the session for all REM Modules
        /// </summary>
        public void SaveChanges()
        {
            // tell child controls to save changes they have
            if (ViewModelRecd != null && ViewModelRecd.HaveChanges())
            {
                ViewModelRecd.SaveChanges();
            }

            if (ViewModelReug != null && ViewModelReug.HaveChanges())
            {
                ViewModelReug.SaveChanges();
            }

            if (ViewModelAudiograms != null && ViewModelAudiograms.HaveChanges())
            {
                ViewModelAudiograms.SaveChanges();
            }

            //Once save executed, clear out needed flag
            _IsSaveNeeded = false;
            UpdateSaveButtonEnabledStatus();
        }

        private void UpdateImportFromNoahButtonEnableDisable(bool enable)
        {
            if (IsImportFromNoahButtonVisible)
            {
                IsImportFromNoahButtonEnabled = enable;
            }
        }

        /// <summary>
        /// Attach and detach must be called in pairs on the same child instances; CleanUpResources
        /// detaches before the children are nulled, otherwise handlers would keep the disposed
        /// children tied to this dialog.
        /// </summary>
        private void ToggleCurveChangedListeners(bool attach)
        {
            if (attach)
            {
                if (ViewModelReug != null)
                {
                    ViewModelReug.CurveChanged += OnReugCurveChanged;
                    // Only RECD and REUG are watched for property changes; the audiogram tab
                    // reports edits only through CurveChanged.
                    ViewModelReug.PropertyChanged += OnViewModelPropertyChanged;
                }
                if (ViewModelAudiograms != null)
                {
                    ViewModelAudiograms.CurveChanged += OnAudiogramsCurveChanged;
                }
                if (ViewModelRecd != null)
                {
                    ViewModelRecd.CurveChanged += OnRecdCurveChanged;
                    ViewModelRecd.PropertyChanged += OnViewModelPropertyChanged;
                }
            }
            else
            {
                if (ViewModelReug != null)
                {
                    ViewModelReug.CurveChanged -= OnReugCurveChanged;
                    ViewModelReug.PropertyChanged -= OnViewModelPropertyChanged;
                }
                if (ViewModelAudiograms != null)
                {
                    ViewModelAudiograms.CurveChanged -= OnAudiogramsCurveChanged;
                }
                if (ViewModelRecd != null)
                {
                    ViewModelRecd.CurveChanged -= OnRecdCurveChanged;
                    ViewModelRecd.PropertyChanged -= OnViewModelPropertyChanged;
                }
            }
        }

        private void CleanUpResources()
        {
            // Detaching has to come first, because the references are lost once the properties are
            // set to null.
            ToggleCurveChangedListeners(false);

            if (ViewModelRecd != null) //dispose of the childs that implement IDisposable
            {
                ViewModelRecd.Dispose();
            }

            if (ViewModelReug != null)
            {
                ViewModelReug.Dispose();
            }

            if (ViewModelAudiograms != null)
            {
                ViewModelAudiograms.Dispose();
            }

            ViewModelRecd = null;
            ViewModelReug = null;
            ViewModelAudiograms = null;
        }

        /// <summary>
        ///   Call this to update the exclamation point on the audiogram pertaining to insufficient client data.
        /// </summary>
        public void UpdateExclamationPoints()
        {
            HandleExclamationPoint(EarSide.RIGHT_EAR);
            HandleExclamationPoint(EarSide.LEFT_EAR);
        }

        private void HandleExclamationPoint(EarSide earSide)
        {
            // Picks the audiogram for the requested side; a side with no audiogram gets no change
            // at all, so any earlier exclamation state on that chart stays as it was.
            Audiogram audiogram = earSide == EarSide.RIGHT_EAR ? _Session.Audiograms[EarSide.RIGHT_EAR] : _Session.Audiograms[EarSide.LEFT_EAR];

            if (audiogram != null)
            {
                bool isZeroDBAudiogram = audiogram.IsZeroDBAudiogram();

                // The zero-dB warning is shown only when the side has no active product or the
                // product is not fitted; a fitted side clears both the flag and the tooltip.
                if (_Session.GetActiveProduct(earSide) == null || !_Session.GetActiveProduct(earSide).IsFitted)
                {
                    SetExclamationPointVisibility(earSide, isZeroDBAudiogram);
                    SetExclamationToolTip(earSide, isZeroDBAudiogram ? _StringServiceManager.GetStringValueByID(MsgStrings.UsingZeroDBInput) : string.Empty);
                }
                else
                {
                    SetExclamationPointVisibility(earSide, false);
                    SetExclamationToolTip(earSide, string.Empty);
                }

                // This check runs after the fitted/unfitted branch and overrides it: when the
                // audiogram is not zero-dB and air conduction has data, the warning depends only
                // on the three required AC frequencies, even for a fitted product.
                if (!isZeroDBAudiogram && audiogram.AirConduction.HasData())
                {
                    // Shows the warning and its tooltip when fewer than the three required AC
                    // frequencies are present, and clears both otherwise.
                    bool hasThreeRequiredAcFrequencies = audiogram.HasThreeRequiredACFrequencies();
                    SetExclamationPointVisibility(earSide, !hasThreeRequiredAcFrequencies);
                    SetExclamationToolTip(earSide, !hasThreeRequiredAcFrequencies ? _StringServiceManager.GetStringValueByID(MsgStrings.NotEnoughMainPoints) : string.Empty);
                }
            }
        }

        private void SetExclamationPointVisibility(EarSide earSide, bool isVisible)
        {
            if (ViewModelAudiograms != null)
            {
                if (earSide == EarSide.LEFT_EAR && ViewModelAudiograms.LeftChartViewModel != null)
                {
                    ViewModelAudiograms.LeftChartViewModel.IsExclamationPointVisible = isVisible;
                }

                if (earSide == EarSide.RIGHT_EAR && ViewModelAudiograms.RightChartViewModel != null)
                {
                    ViewModelAudiograms.RightChartViewModel.IsExclamationPointVisible = isVisible;
                }
            }
        }

        private void SetExclamationToolTip(EarSide earSide, string toolTip)
        {
            if (ViewModelAudiograms != null)
            {
                if (earSide == EarSide.LEFT_EAR && ViewModelAudiograms.LeftChartViewModel != null)
                {
                    ViewModelAudiograms.LeftChartViewModel.ExclamationToolTip = toolTip;
                }

                if (earSide == EarSide.RIGHT_EAR && ViewModelAudiograms.RightChartViewModel != null)
                {
                    ViewModelAudiograms.RightChartViewModel.ExclamationToolTip = toolTip;
                }
            }
        }

        #endregion

        #region Command execution definitions

        private void ExecuteDialogClose(PediatricDialogResults dlgResult)
        {
            CloseWindow(dlgResult);
        }

        private void ExecuteSave()
        {
            SaveChanges();
        }

        private void OnViewModelPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Reference comparison against shared static event args; a child that raises a new
            // args instance with the same property name will not update the save button.
            if (e == REMBaseViewModel.IsUseMeasuredLeftCheckedEventArgs || e == REMBaseViewModel.IsUseMeasuredRightCheckedEventArgs || e == RecdViewModel.TransducerRightChangedArgs || e == RecdViewModel.TransducerLeftChangedArgs || e == ReugViewModel.TransducerRightChangedArgs || e == ReugViewModel.TransducerLeftChangedArgs)
            {
                UpdateSaveButtonEnabledStatus();
            }
        }

        private void OnReugCurveChanged(object sender, EventArgs e)
        {
            UpdateSaveButtonEnabledStatus();
        }

        private void OnRecdCurveChanged(object sender, EventArgs e)
        {
            UpdateSaveButtonEnabledStatus();
        }

        private void OnAudiogramsCurveChanged(object sender, EventArgs e)
        {
            UpdateSaveButtonEnabledStatus();
        }

        #endregion
    }
}
