/*
 * Hosts the in-situ audiometry window. The constructor builds a view model from the session and a
 * string manager, then hands the view model and its chart data to XAML ObjectDataProviders by
 * resource key. Keyboard, talkover and button input goes to whichever of the manual or guided test
 * controls currently holds the view model's in-situ controller. Loading force-closes the window
 * when devices are not connected or do not support in situ; otherwise a test-mode button runs a
 * preparation wizard, creates controllers, loads curves and wires the child control events. The
 * AutoFit and Apply to Fitting buttons must pass a satisfy check and a threshold check, which may
 * offer to import thresholds, before they save and close. Closing either records which ears need
 * an initial fit or asks about unsaved curve changes, and ForceClose, WindowClosing and
 * WindowClosed share two flags so a forced close and a normal close do not collide.
 */
namespace CyveZo.Talrelio
{
    using System;
    using System.ComponentModel;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using CyveZo.Fuse.Charting;
    using CyveZo.Fuse.Common;
    using CyveZo.Fuse.Config;
    using CyveZo.Fuse.Domain;
    using CyveZo.Fuse.Domain.Interfaces;
    using CyveZo.Fuse.DomainSupport;
    using CyveZo.Fuse.InSitu;
    using CyveZo.Fuse.Library.StringService;
    using CyveZo.Fuse.UI.CustomControls;
    using CyveZo.Fuse.UI.CustomWindows.DomainBase;
    using CyveZo.Fuse.UI.Support;
    
    /// <summary>
    /// Interaction logic for InSituDialog.xaml
    /// </summary>
    public partial class InSituDialog : TalrelioDialogBase
    {
        #region Fields

        /// <summary>
        /// Created in the constructor and set to null by OnDispose. The public properties check it
        /// for null, so they return false or null after disposal, but several handlers use it
        /// without a check.
        /// </summary>
        private InSituDialogViewModel _ViewModel;
        /// <summary>
        /// True only inside the try block of ForceClose. A second ForceClose call made while the
        /// first is still showing its message or closing owned windows does nothing, and CanFit
        /// only acts on the warning dialog's result while this is false.
        /// </summary>
        private bool _Closing;
        /// <summary>
        /// Set by WindowClosing once it decides the closing logic must run, and cleared in
        /// WindowClosed. While it is set, ForceClose does its cleanup but leaves the Close call to
        /// the close already under way.
        /// </summary>
        private bool _WindowClosing;
        /// <summary>
        /// Used for message and caption lookups by string ID in this dialog's prompts, and passed
        /// on to the view model and to the threshold and import dialogs.
        /// </summary>
        private readonly IStringServiceManager _StringServiceManager;

        #endregion Fields

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="InSituDialog"/> class.
        /// </summary>
        public InSituDialog()
            : this(ConfigMan.Instance.StrServiceManager)
        {
            // Does nothing
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="InSituDialog" /> class.
        /// </summary>
        /// <param name="strManager">The string manager.</param>
        public InSituDialog(IStringServiceManager strManager)
        {
            // The parameterless constructor forwards the configured string manager here, so a null
            // can only arrive from a direct caller. It is rejected before anything else is built.
            if (strManager == null)
            {
                throw new ArgumentNullException("strManager", "String Manager cannot be null");
            }

            this._StringServiceManager = strManager;

            // The view model is built before InitializeComponent and before
            // InitializeObjectProviders. The providers step requires it and its chart data to be
            // non-null.
            this._ViewModel = new InSituDialogViewModel(Session.Instance, strManager);
            // Registers the LocalStrings type with the window session under the key "InsituDialog"
            // before the XAML is loaded.
            WinSession.Instance.AddStrings("InsituDialog", typeof(LocalStrings));

            // Load the xaml
            this.InitializeComponent();

            // Setup all the event handlers
            this._ViewModel.ActiveSideChanged += new EventHandler(this.ViewModelActiveSideChanged);
            // Both view model events lead to SetControllers, so the manual and guided controls are
            // re-pointed whenever the active ear or the measurement mode changes.
            this._ViewModel.MeasurementModeChanged += new EventHandler(this.ViewModelMeasurementModeChanged);

            // Window-level handlers. All of them except Loaded are removed again in WindowClosed.
            this.Loaded += this.WindowLoaded;
            this.Closing += this.WindowClosing;
            this.Closed += this.WindowClosed;
            this.PreviewKeyDown += this.WindowPreviewKeyDown;
            this.PreviewKeyUp += this.WindowPreviewKeyUp;
            this.KeyUp += this.WindowKeyUp;
            this.KeyDown += this.WindowKeyDown;
            this.SizeChanged += this.WindowSizeChanged;

            // The size is set here in the constructor from the primary screen size, before the
            // window is shown.
            this.SetInitialWindowDimensions();

            // AutoFitRequested and InitialFitRequested become true only through AutoFitButtonClick
            // and WindowClosing respectively.
            this.AutoFitRequested = false;
            this.ReConnectRequested = false;
            this.InitialFitRequested = false;
            // NO_EARS is the empty starting value. WindowClosing adds each side that needs a refit to
            // it through GetCombinedSide.
            this.SideToShowWarning = EarSide.NO_EARS;

            // Not using traditional binding since can't seem to bind to a property on the
            // main view model
            this.InitializeObjectProviders();
        }
        #endregion Constructors

        #region Properties

        /// <summary>
        /// Gets a value indicating whether the user made in-situ changes
        /// </summary>
        public bool SaveRequested
        {
            // Falls back to false once OnDispose has cleared the view model, instead of throwing.
            get
            {
                return this._ViewModel != null && this._ViewModel.SaveRequested;
            }
        }

        /// <summary>
        /// Gets a value indicating whether the user clicked autofit ear.
        /// </summary>
        public bool AutoFitRequested
        {
            // Set true only after the satisfy and threshold checks pass in AutoFitButtonClick. The
            // Close button resets it to false.
            get;
            private set;
        }

        /// <summary>
        /// Gets or sets a value indicating whether [was forced closed].
        /// </summary>
        /// <value>
        ///   <c>true</c> if [was forced closed]; otherwise, <c>false</c>.
        /// </value>
        public bool WasForcedClosed
        {
            // ForceClose sets this before calling Close. WindowClosing then drops the Cancel
            // button from the unsaved-changes prompt and ignores a Cancel answer, so that prompt
            // cannot keep a forced close from completing.
            get;
            set;
        }

        /// <summary>
        /// Gets a value indicating whether the user clicked apply to fitting.
        /// </summary>
        public bool ApplyToFittingRequested
        {
            // When true, WindowClosing skips the initial-fit check and goes straight to the
            // unsaved-changes check.
            get;
            private set;
        }

        /// <summary>
        /// Gets a value indicating whether user has clicked InitialFitting.
        /// </summary>
        public bool InitialFitRequested
        {
            // Set by WindowClosing when at least one ear needs an initial fit and Apply to Fitting
            // was not chosen.
            get;
            private set;
        }

        /// <summary>
        /// Gets the sides that shoudl display initial fit warning messages.
        /// </summary>
        /// <value>The side to show warning.</value>
        public EarSide SideToShowWarning
        {
            // Only changed while the window is closing; each side needing a refit is merged in
            // through GetCombinedSide.
            get;
            private set;
        }

        /// <summary>
        /// Gets the right ear saved AC curve.
        /// </summary>
        public SysCurve RightSavedACCurve
        {
            // Each of the four saved-curve properties asks the view model for one ear's reference
            // curve. They all return null once OnDispose has cleared the view model, so they only
            // carry data before disposal.
            get
            {
                if (this._ViewModel != null)
                {
                    return this._ViewModel.GetACReferenceCurve(EarSide.RIGHT_EAR);
                }

                return null;
            }
        }

        /// <summary>
        /// Gets the left ear saved AC curve.
        /// </summary>
        public SysCurve LeftSavedACCurve
        {
            get
            {
                if (this._ViewModel != null)
                {
                    return this._ViewModel.GetACReferenceCurve(EarSide.LEFT_EAR);
                }

                return null;
            }
        }

        /// <summary>
        /// Gets the right ear saved UCL curve.
        /// </summary>
        public SysCurve RightSavedUCLCurve
        {
            // The UCL properties read GetUCLReferenceCurve, while the AC properties above read
            // GetACReferenceCurve; both follow the same null rule.
            get
            {
                if (this._ViewModel != null)
                {
                    return this._ViewModel.GetUCLReferenceCurve(EarSide.RIGHT_EAR);
                }

                return null;
            }
        }

        /// <summary>
        /// Gets the left ear saved UCL curve.
        /// </summary>
        public SysCurve LeftSavedUCLCurve
        {
            get
            {
                if (this._ViewModel != null)
                {
                    return this._ViewModel.GetUCLReferenceCurve(EarSide.LEFT_EAR);
                }

                return null;
            }
        }
        #endregion Properties

        #region Methods

        /// <summary>
        /// Sets the initial window dimensions based on the available screen height and width
        /// </summary>
        private void SetInitialWindowDimensions()
        {
            // A screen shorter than the default gets three quarters of its height. For example, a
            // 768-high screen gives 576, while a 1080-high screen gets the full 800.
            if (SystemParameters.PrimaryScreenHeight < LocalConstants.DefaultMinHeight)
            {
                this.Height = 0.75 * SystemParameters.PrimaryScreenHeight;
            }
            else
            {
                this.Height = LocalConstants.DefaultMinHeight;
            }

            // The same rule applies to width. A 1280-wide screen is below 1320 and gives 960;
            // anything at or above 1320 gets exactly 1320.
            if (SystemParameters.PrimaryScreenWidth < LocalConstants.DefaultMinWidth)
            {
                this.Width = 0.75 * SystemParameters.PrimaryScreenWidth;
            }
            else
            {
                this.Width = LocalConstants.DefaultMinWidth;
            }
        }

        /// <summary>
        /// Splits the grid's width between two side-by-side charts after subtracting a fixed dialog
        /// column and outer spacing. For example, an ActualWidth of 1320 gives (1320 - 225 - 42) /
        /// 2 = 526.5 per chart.
        /// </summary>
        private void SetChartWidthsAndHeight()
        {
            var dialogRowWidth = 225;   // Width of the dialog column defn
            var spacingAround = 42;     // Spacing around two charts
            var spacingBetween = 10;    // Spacing between two charts

            var maxWidth = (this.TopGrid.ActualWidth - dialogRowWidth - spacingAround) / 2;

            this._ViewModel.ChartWidth = maxWidth;

            // When the window is maximized, the deducted space is the gap between the window's and
            // the grid's actual heights; otherwise a fixed 10 is used. For example, an 800 grid, a
            // 100 expander and a normal window give 800 - 45 - 100 - 10 = 645.
            var windowSpace = this.WindowState == WindowState.Maximized ? (this.ActualHeight - this.TopGrid.ActualHeight) : spacingBetween;
            var maxHeight = this.TopGrid.ActualHeight - 45 - this.OverlayExpander.ActualHeight - windowSpace;

            this._ViewModel.ChartHeight = maxHeight;
        }

        /// <summary>
        /// Binds by key instead of through normal data binding. Each ObjectDataProvider found in
        /// the window's resources gets its object here, so the keys must match those in the XAML.
        /// Each chart data object and its two text point collections must be non-null, or
        /// SetObjectProviderInstance throws.
        /// </summary>
        private void InitializeObjectProviders()
        {
            this.SetObjectProviderInstance("DialogViewModel", this._ViewModel);
            this.SetObjectProviderInstance("RightChartData", this._ViewModel.RightChartData);
            this.SetObjectProviderInstance("LeftChartData", this._ViewModel.LeftChartData);
            this.SetObjectProviderInstance("RightTextData", this._ViewModel.RightChartData.TextPoints);
            this.SetObjectProviderInstance("LeftTextData", this._ViewModel.LeftChartData.TextPoints);
            this.SetObjectProviderInstance("RightConventionalTextData", this._ViewModel.RightChartData.ConventionalTextPoints);
            this.SetObjectProviderInstance("LeftConventionalTextData", this._ViewModel.LeftChartData.ConventionalTextPoints);
        }

        private void SetObjectProviderInstance(string keyName, object objectInstance)
        {
            if (keyName == null)
            {
                throw new ArgumentNullException("keyName");
            }

            if (objectInstance == null)
            {
                throw new ArgumentNullException("objectInstance");
            }

            // TryFindResource returns null for a missing key, and the as-cast gives null for a
            // resource of another type. Either case is skipped silently, whereas a null argument
            // throws.
            var provider = this.TryFindResource(keyName) as System.Windows.Data.ObjectDataProvider;
            if (provider != null)
            {
                provider.ObjectInstance = objectInstance;
            }
        }

        /// <summary>
        /// Runs only from WindowLoaded after the device checks pass. A window force-closed on load
        /// therefore never sets the talkover defaults and never subscribes to
        /// Application.Activated.
        /// </summary>
        private void Initialize()
        {
            this.SetTalkoverDefaults();

            // Every application activation brings this window forward while the handler is
            // attached. WindowClosed removes it, so the application stops referencing the closed
            // window.
            Application.Current.Activated += this.WindowsTaskbar_Activated;
        }

        /// <summary>
        /// Sets the talkover control defaults
        /// </summary>
        private void SetTalkoverDefaults()
        {
            // The shortcut hint starts from the manual control's ShowKeyShortCut; later changes
            // arrive through the two IsKeyboardShortCutVisibleChanged handlers. The slider runs
            // from 0.1 to 1.0 in steps of 0.1, which gives ten positions.
            this.ctrlTalkOver.IsKeyboardShortcutVisible = ctrlManual.ShowKeyShortCut;
            this.ctrlTalkOver.Minimum = LocalConstants.TalkOverMin;
            this.ctrlTalkOver.Maximum = LocalConstants.TalkOverMax;
            this.ctrlTalkOver.TickFrequency = LocalConstants.TalkOverStepSize;
        }

        /// <summary>
        /// Sets the initial testing mode (manual/guided) based on the mode menu that was clicked.
        /// </summary>
        /// <param name="type">The type.</param>
        private void SetInitialTestingMode(MeasurementType type)
        {
            // Nothing is set up unless the preparation wizard returns true.
            if (!this.ShowPrepWizard())
            {
                return;
            }

            // Controllers are created first, then curves are loaded and the enable state,
            // frequencies and intensities are initialized. All of this runs inside a using block
            // that holds a Wait cursor.
            using (new OverrideCursor(Cursors.Wait))
            {
                this._ViewModel.CreateInSituControllers();
                this._ViewModel.LoadCurvesFromAudiogram();
                this._ViewModel.CheckIfDialogEnabled();
                this._ViewModel.InitializFrequencies();
                this._ViewModel.InitializeIntensities();
            }

            // A talkover program is only assigned when the view model has one for that side, so a
            // missing side keeps whatever the talkover control already had.
            if (this._ViewModel.LeftProgram != null)
            {
                this.ctrlTalkOver.LeftProgram = this._ViewModel.LeftProgram;
            }

            if (this._ViewModel.RightProgram != null)
            {
                this.ctrlTalkOver.RightProgram = this._ViewModel.RightProgram;
            }

            // InitialModeSelected is set before SetMeasurementMode. Chart side selection and
            // control handler wiring follow after the mode is set.
            this._ViewModel.InitialModeSelected = true;
            this._ViewModel.SetMeasurementMode(type);

            // Select appropriate chart
            this.SelectChartSide();

            // Add all the control event handlers
            this.AddControlEventHandlers();
        }

        /// <summary>
        /// Returns true only for a true dialog result; false and null both count as not accepted.
        /// </summary>
        private bool ShowPrepWizard()
        {
            var result = false;
            var wizard = new PreparationWizardWindow();
            try
            {
                wizard.Owner = this;
                var dialogResult = wizard.ShowDialog();
                if (dialogResult == true)
                {
                    result = true;
                }
            }
            finally
            {
                // The owner is cleared in finally, so the link is dropped even if ShowDialog
                // throws.
                wizard.Owner = null;
            }

            return result;
        }

        /// <summary>
        /// The right side is preferred. The left side is only selected when the right side's
        /// command cannot execute, and if neither can, no icon is checked and no side command runs.
        /// </summary>
        private void SelectChartSide()
        {
            // First try to select the Right Chart
            if (this._ViewModel.SelectRightSide.CanExecute(null))
            {
                RightIcon.IsChecked = true;
                this._ViewModel.SelectRightSide.Execute(null);
            }
            else if (this._ViewModel.SelectLeftSide.CanExecute(null))
            {
                LeftIcon.IsChecked = true;
                this._ViewModel.SelectLeftSide.Execute(null);
            }
        }

        /// <summary>
        /// Only one of the two test controls holds the current controller, chosen by the selected
        /// mode's type, and the other is given null. With no mode selected, both keep what they
        /// had.
        /// </summary>
        private void SetControllers()
        {
            var measure = this._ViewModel.SelectedMeasurementMode;
            if (measure != null)
            {
                if (measure.MeasurementType == MeasurementType.Guided)
                {
                    this.ctrlGuided.Controller = this._ViewModel.CurrentInSituController;
                    this.ctrlManual.Controller = null;
                }
                else
                {
                    this.ctrlManual.Controller = this._ViewModel.CurrentInSituController;
                    this.ctrlGuided.Controller = null;
                }
            }
        }

        /// <summary>
        /// Adds all the control event handlers.
        /// </summary>
        private void AddControlEventHandlers()
        {
            // Both test controls share the IsActiveChanged handler, which feeds the
            // IsControlPanelActive flag that the key handlers read.
            this.ctrlTalkOver.StartTalkOverEvent += this.TalkOverControlStartTalkOverEvent;
            this.ctrlTalkOver.StopTalkOverEvent += this.TalkOverControlStopTalkOverEvent;

            this.ctrlManual.IsActiveChanged += this.IsActiveChanged;
            this.ctrlManual.IsKeyboardShortCutVisibleChanged += this.ManualControlIsKeyboardShortCutVisibleChanged;
            this.ctrlManual.PatientResponse += this.ManualControlPatientResponse;

            this.ctrlGuided.IsActiveChanged += this.IsActiveChanged;
            this.ctrlGuided.IsKeyboardShortCutVisibleChanged += this.GuidedControlIsKeyboardShortCutVisibleChanged;
            this.ctrlGuided.UserResponse += this.GuidedControlUserResponse;
        }

        /// <summary>
        /// Shows a the fuse message box.
        /// </summary>
        /// <param name="msg">The MSG.</param>
        /// <param name="capt">The caption.</param>
        /// <param name="details">The details.</param>
        /// <param name="buttons">The buttons.</param>
        /// <param name="icon">The icon.</param>
        /// <returns>MessageBoxButtonOptions - indicating which button was clicked</returns>
        private MessageBoxButtonOptions ShowMessageBox(object msg, object capt, object details, MessageBoxButtonOptions buttons, DialogImages icon)
        {
            // OK is only a starting value; it is replaced by whatever either ShowGeneralMessage
            // call returns.
            var selection = MessageBoxButtonOptions.OK;
            // The two calls differ only in the owner argument. It is this window when the window
            // is active and null otherwise.
            if (this.IsActive)
            {
                selection = MessageBoxDialog.ShowGeneralMessage(
                    msg,
                    capt,
                    buttons,
                    icon,
                    details,
                    null,
                    null,
                    null,
                    this,
                    true,
                    null);
            }
            else
            {
                selection = MessageBoxDialog.ShowGeneralMessage(
                    msg,
                    capt,
                    buttons,
                    icon,
                    details,
                    null,
                    null,
                    null,
                    null,
                    true,
                    null);
            }

            return selection;
        }

        /// <summary>
        /// Forces the close.
        /// </summary>
        public void ForceClose(string reason, bool showMessage = true)
        {
            // Calls made while _Closing is set are ignored entirely, including the Close at the
            // end.
            if (!this._Closing)
            {
                try
                {
                    this._Closing = true;
                    if (showMessage == true)
                    {
                        // The reason ID is looked up as the message body and the
                        // communication-error string as the caption. Passing showMessage as false
                        // closes without any prompt.
                        ShowMessageBox(this._StringServiceManager.GetString(reason), this._StringServiceManager.GetString(MsgStrings.CommunicationError), null, MessageBoxButtonOptions.OK, DialogImages.Error);
                    }

                    // Owned windows, such as the wizard and threshold dialogs opened with this
                    // window as owner, are closed before WasForcedClosed is set.
                    this.CloseOwnedWindows();
                    this.WasForcedClosed = true;
                }
                finally
                {
                    this._Closing = false;
                }

                // Close is skipped while _WindowClosing is set, which holds from partway through
                // WindowClosing until WindowClosed.
                if (!this._WindowClosing)
                {
                    this.Close();
                }
            }
        }

        /// <summary>
        /// Each Close call here raises that owned window's own closing events.
        /// </summary>
        private void CloseOwnedWindows()
        {
            foreach (Window window in this.OwnedWindows)
            {
                window.Close();
            }
        }

        /// <summary>
        /// Import is allowed when a conventional curve exists for at least one ear that has an AC
        /// curve. A left AC curve with a left conventional curve gives true even if the right side
        /// has nothing. Two null AC curves give false without any lookup.
        /// </summary>
        private bool IsImportAllowed(SysCurve leftCurve, SysCurve rightCurve)
        {
            SysCurve cLeft = null, cRight = null;
            if (leftCurve != null)
            {
                cLeft = this.GetConventionalCurve(EarSide.LEFT_EAR);
            }

            if (rightCurve != null)
            {
                cRight = this.GetConventionalCurve(EarSide.RIGHT_EAR);
            }

            return cRight != null || cLeft != null;
        }

        private SysCurve GetConventionalCurve(EarSide side)
        {
            return InSituManager.GetConventionalCurve(side);
        }

        private SysCurve GetInSituACCurve(EarSide side)
        {
            return InSituManager.GetInSituACCurve(side);
        }

        /// <summary>
        /// Returns true when satisfy is not enabled. When satisfy is enabled, the user sees a
        /// warning built from the two string IDs and the result is false, which stops the fit in
        /// the button handlers.
        /// </summary>
        private bool IsSatisfyOff(string msgId, string captionId)
        {
            var canFit = true;
            if (WinSession.Instance.IsSatisfyEnabled())
            {
                MessageBoxDialog.ShowGeneralMessage((object)this._StringServiceManager.GetString(msgId), (object)this._StringServiceManager.GetString(captionId), MessageBoxButtonOptions.OK, DialogImages.Warning);
                canFit = false;
            }

            return canFit;
        }

        /// <summary>
        /// Complete AC curves pass at once. Failing that, a binaural session with exactly one open
        /// device passes. Only otherwise is the threshold warning dialog shown and its answer used.
        /// </summary>
        private bool CanFit()
        {
            var leftACCurve = this._ViewModel.GetACCurve(EarSide.LEFT_EAR);
            var rightACCurve = this._ViewModel.GetACCurve(EarSide.RIGHT_EAR);

            if (this.ACCurvesHaveRequiredFrequencies(rightACCurve, leftACCurve))
            {
                return true;
            }

            var isRightOpenDevice = this.IsOpenDevice(EarSide.RIGHT_EAR);
            var isLeftOpenDevice = this.IsOpenDevice(EarSide.LEFT_EAR);
            if (Session.Instance.IsBinaural)
            {
                // Only left or only right
                if (isRightOpenDevice && !isLeftOpenDevice || !isRightOpenDevice && isLeftOpenDevice)
                {
                    return true;
                }
            }

            // Stays false when the warning dialog returns null, returns a value not covered by the
            // switch, or reports Remeasure.
            var result = false;

            var isImportAllowed = this.IsImportAllowed(leftACCurve, rightACCurve);
            // The last argument tells the dialog whether either ear has an open device.
            var warningDialog = new ThresholdWarningDialog(this._StringServiceManager, isImportAllowed, isRightOpenDevice || isLeftOpenDevice);
            try
            {
                warningDialog.Owner = this;
                warningDialog.ShowDialog();

                // The answer is only used while no forced close is running.
                if (this._Closing == false && warningDialog.DialogResult != null)
                {
                    switch ((InsituWarningDialogResults)warningDialog.DialogResult)
                    {
                        case InsituWarningDialogResults.Remeasure:
                            {
                                result = false;
                            }

                            break;

                        case InsituWarningDialogResults.Continue:
                            {
                                result = true;
                            }

                            break;

                        case InsituWarningDialogResults.ImportThresolds:
                            {
                                // Choosing import hands the final answer to PromptToMergeCurves.
                                result = this.PromptToMergeCurves(leftACCurve, rightACCurve);
                            }

                            break;
                    }
                }
            }
            finally
            {
                warningDialog.Owner = null;
            }

            return result;
        }

        /// <summary>
        /// Sides other than right or left, and sides with no active product, count as not open.
        /// </summary>
        private bool IsOpenDevice(EarSide side)
        {
            if (side != EarSide.RIGHT_EAR && side != EarSide.LEFT_EAR)
            {
                return false;
            }

            var activeProduct = Session.Instance.GetActiveProduct(side);
            if (activeProduct == null)
            {
                return false;
            }

            return activeProduct.IsOpenDevice;
        }

        /// <summary>
        /// A missing curve counts as passing, so two null curves give true. A right curve lacking
        /// the required frequencies gives false whatever the left curve is.
        /// </summary>
        private bool ACCurvesHaveRequiredFrequencies(SysCurve rightCurve, SysCurve leftCurve)
        {
            // Every available ear curve must have the required frequencies
            if (((leftCurve == null || leftCurve.HasRequiredFrequencies()) && (rightCurve == null || rightCurve.HasRequiredFrequencies())))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Prompts to merge curves.
        /// </summary>
        /// <param name="leftCurve">The left curve.</param>
        /// <param name="rightCurve">The right curve.</param>
        private bool PromptToMergeCurves(SysCurve leftCurve, SysCurve rightCurve)
        {
            // The import dialog's constructor takes the right curve before the left one, the
            // reverse of this method's parameters.
            var importDialog = new ImportThresholdsDialog(Session.Instance, this._StringServiceManager, rightCurve, leftCurve);
            try
            {
                importDialog.Owner = this;
                importDialog.ShowDialog();

                // To see if result + IsDialog is false when x is pressed
                if (importDialog.DialogResult != null)
                {
                    // The result is read as a set of flags. Both ears can be merged in one pass,
                    // and if both sources are set for one ear, conventional is merged first and
                    // previous in-situ second. For example, left-conventional plus
                    // right-previous-in-situ merges the left ear from the conventional curve and
                    // the right ear from the earlier in-situ curve.
                    var merges = (InsituWarningDialogResults)importDialog.DialogResult;

                    // If cancelling just exit the screen.
                    if (merges == InsituWarningDialogResults.None)
                    {
                        return true;
                    }

                    // Check Left in situ dialog result
                    if (merges.HasFlag(InsituWarningDialogResults.ImportThresoldsLeftUsingConventional))
                    {
                        this.MergeThresholdValues(EarSide.LEFT_EAR, ImportThresholdsOptions.Conventional);
                    }

                    if (merges.HasFlag(InsituWarningDialogResults.ImportThresoldsLeftUsingPreviousInsitu))
                    {
                        this.MergeThresholdValues(EarSide.LEFT_EAR, ImportThresholdsOptions.PreviousInSitu);
                    }

                    // Check right In situ dialog result
                    if (merges.HasFlag(InsituWarningDialogResults.ImportThresoldsRightUsingConventional))
                    {
                        this.MergeThresholdValues(EarSide.RIGHT_EAR, ImportThresholdsOptions.Conventional);
                    }

                    if (merges.HasFlag(InsituWarningDialogResults.ImportThresoldsRightUsingPreviousInsitu))
                    {
                        this.MergeThresholdValues(EarSide.RIGHT_EAR, ImportThresholdsOptions.PreviousInSitu);
                    }
                }
                else
                {
                    // This is when the import dialog is X'd out
                    return false;
                }
            }
            finally
            {
                importDialog.Owner = null;
            }

            // Reached after any merges, so CanFit reports that fitting may go ahead.
            return true;
        }

        /// <summary>
        /// Options are compared by equality, so only an exact Conventional or
        /// PreviousInSitu value triggers a merge. Any other value does nothing.
        /// </summary>
        private void MergeThresholdValues(EarSide side, ImportThresholdsOptions options)
        {
            if (ImportThresholdsOptions.Conventional == options)
            {
                // Each merge takes that side's curve from InSituManager and hands it to the view
                // model's MergeWithAirConduction.
                var acCurve = this.GetConventionalCurve(side);
                this._ViewModel.MergeWithAirConduction(side, acCurve);
            }

            if (ImportThresholdsOptions.PreviousInSitu == options)
            {
                var acCurve = this.GetInSituACCurve(side);
                this._ViewModel.MergeWithAirConduction(side, acCurve);
            }
        }

        /// <summary>
        /// Determines whether the specified active product is connected.
        /// </summary>
        /// <param name="ap">The ap.</param>
        /// <returns>true if the specified active product is connected otherwise false</returns>
        private bool IsConnected(ActiveProduct ap)
        {
            // A null product counts as not connected.
            return (ap != null && ap.IsConnected);
        }

        /// <summary>
        /// To see if right side initial fit is necessary
        /// </summary>
        /// <returns>Is right refit needed</returns>
        private bool IsRightInitialFitNeeded()
        {
            // Only the right AC curve from the view model is passed in; the decision itself rests
            // with InSituManager.
            var curve = this._ViewModel.GetACCurve(EarSide.RIGHT_EAR);
            return InSituManager.ShouldShowRightRefitMessage(curve);
        }

        /// <summary>
        /// To see if left side initial fit is necessary
        /// </summary>
        /// <returns>Is left refit needed</returns>
        private bool IsLeftInitialFitNeeded()
        {
            var curve = this._ViewModel.GetACCurve(EarSide.LEFT_EAR);
            return InSituManager.ShouldShowLeftRefitMessage(curve);
        }

        /// <summary>
        /// Shows the refit message.
        /// </summary>
        /// <param name="rightShouldRefit">right setting</param>
        /// <param name="leftShouldRefit">left setting</param>
        public void ShowRefitMessage(bool rightShouldRefit, bool leftShouldRefit)
        {
            // Picks one side text. Both flags select the ID matching MsgStrings.RightAndLeft,
            // right alone matches MsgStrings.Right, and left alone matches MsgStrings.Left. With
            // neither flag set, nothing is shown.
            if (leftShouldRefit && rightShouldRefit)
            {
                var message = this._StringServiceManager.GetString("5552");
                this.ShowRefitMessage(message);
            }
            else
            {
                if (rightShouldRefit)
                {
                    var message = this._StringServiceManager.GetString("2244");
                    this.ShowRefitMessage(message);
                }
                else
                {
                    if (leftShouldRefit)
                    {
                        var message = this._StringServiceManager.GetString("2245");
                        this.ShowRefitMessage(message);
                    }
                }
            }
        }

        /// <summary>
        /// Shows the refit message.
        /// </summary>
        /// <param name="message">The message.</param>
        private void ShowRefitMessage(ObjectName message)
        {
            if (message == null)
            {
                return;
            }

            // These IDs match MsgStrings.RefitMessage and FittingWarning. The refit text is used
            // as a format template with the side text as its first argument, and nothing is shown
            // if either lookup returns null.
            var msg = this._StringServiceManager.GetString("6025");
            var title = this._StringServiceManager.GetString("5855");

            if (msg != null && title != null)
            {
                var txt = string.Format(msg.StringValue, message.StringValue);
                this.ShowMessageBox(txt, title, null, MessageBoxButtonOptions.OK, DialogImages.Warning);
            }
        }

        /// <summary>
        /// Clears the audiogram in situ flags.
        /// </summary>
        /// <param name="clearRight">if set to <c>true</c> [clear right].</param>
        /// <param name="clearLeft">if set to <c>true</c> [clear left].</param>
        private void ClearAudiogramInsituFlags(bool clearRight, bool clearLeft)
        {
            // The result is the same as clearing each flag independently: a side's audiogram
            // in-situ flag is set to false only when its argument is true.
            if (clearRight && clearLeft)
            {
                InSituManager.SetAudiogramInSituFlag(EarSide.RIGHT_EAR, false);
                InSituManager.SetAudiogramInSituFlag(EarSide.LEFT_EAR, false);
            }
            else if (clearRight)
            {
                InSituManager.SetAudiogramInSituFlag(EarSide.RIGHT_EAR, false);
            }
            else if (clearLeft)
            {
                InSituManager.SetAudiogramInSituFlag(EarSide.LEFT_EAR, false);
            }
        }

        #endregion Methods

        #region Event Handlers
        private void WindowLoaded(object sender, RoutedEventArgs e)
        {
            // If at least one device that supports in situ is using USB
            var isUsbConnected = InSituManager.DevicesAreConnected();

            // If at least one device that supports in situ is connected
            var insituSupported = InSituManager.DevicesSupportInSitu();
            // Both checks must pass. If either fails, the window is force-closed with the message
            // whose ID matches MsgStrings.NonInsituDevices, and Initialize is never run.
            if (!isUsbConnected || !insituSupported)
            {
                this.ForceClose("5898");
                return;
            }

            this.Initialize();
        }

        private void WindowClosing(object sender, CancelEventArgs e)
        {
            // A window that has not loaded closes without any of the logic below.
            if (!IsLoaded)
            {
                return;
            }

            // Owned windows are closed before any prompt below is shown.
            this.CloseOwnedWindows();

            var hadAudiogramPointsOnLoad = false;
            var audioL = Session.Instance.Audiograms[EarSide.LEFT_EAR];
            var audioR = Session.Instance.Audiograms[EarSide.RIGHT_EAR];

            // Either ear's audiogram having its minimum points is enough; a missing audiogram
            // counts as having none.
            hadAudiogramPointsOnLoad |= (audioL != null && audioL.HasMinimumPoints());
            hadAudiogramPointsOnLoad |= (audioR != null && audioR.HasMinimumPoints());

            // Only removes active products if there is no in situ data and with audiogram minimum points
            if (!(InSituManager.HasInsituData() || hadAudiogramPointsOnLoad))
            {
                // With neither in-situ data nor a usable audiogram, the session's active products
                // are cleared. The close then goes ahead with no prompts and no result flags.
                Session.Instance.ClearActiveProducts();
                return;
            }

            // From this point on, ForceClose will not call Close itself.
            this._WindowClosing = true;

            // Do we need to fit the user s ear?
            var rightNeedsInitialFit = this.IsRightInitialFitNeeded();
            var leftNeedsInitialFit = this.IsLeftInitialFitNeeded();
            // Apply to Fitting takes priority: when it was requested, the initial-fit path is
            // skipped even if an ear needs a fit. For example, if the right ear needs a fit and
            // the left does not, InitialFitRequested becomes true, SideToShowWarning gains
            // RIGHT_EAR only, and only the right audiogram's flag is cleared.
            if ((!this.ApplyToFittingRequested) && (rightNeedsInitialFit || leftNeedsInitialFit))
            {
                this.InitialFitRequested = true;
                if (rightNeedsInitialFit)
                {
                    this.SideToShowWarning = this.SideToShowWarning.GetCombinedSide(EarSide.RIGHT_EAR);
                }

                if (leftNeedsInitialFit)
                {
                    this.SideToShowWarning = this.SideToShowWarning.GetCombinedSide(EarSide.LEFT_EAR);
                }

                this.ClearAudiogramInsituFlags(rightNeedsInitialFit, leftNeedsInitialFit);
            }
            else
            {
                // Only changed curves lead to a prompt; with no changes the close simply proceeds.
                if (this._ViewModel.HaveCurvesChanged())
                {
                    // A forced close offers Yes and No only, while a normal close also offers
                    // Cancel.
                    var buttons = this.WasForcedClosed ? (MessageBoxButtonOptions.Yes | MessageBoxButtonOptions.No) : (MessageBoxButtonOptions.Yes | MessageBoxButtonOptions.No | MessageBoxButtonOptions.Cancel);

                    var result = this.ShowMessageBox(this._StringServiceManager.GetString(MsgStrings.UnsavedChangesMessage), this._StringServiceManager.GetString(MsgStrings.UnsavedChanges), null, buttons, DialogImages.Question);
                    switch (result)
                    {
                        case MessageBoxButtonOptions.Yes:
                            this._ViewModel.SaveChanges();
                            e.Cancel = false;
                            break;
                        case MessageBoxButtonOptions.No:
                            e.Cancel = false;
                            break;
                        case MessageBoxButtonOptions.Cancel:
                            // Cancel keeps the window open only for a normal close. Any result
                            // outside these three cases leaves e.Cancel as it was.
                            e.Cancel = !this.WasForcedClosed;
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// Clears _WindowClosing and detaches the application and window handlers, so later
        /// activation, key and size events no longer reach this instance.
        /// </summary>
        private void WindowClosed(object sender, EventArgs e)
        {
            this._WindowClosing = false;
            Application.Current.Activated -= this.WindowsTaskbar_Activated;

            this.Closing -= this.WindowClosing;
            this.Closed -= this.WindowClosed;
            this.PreviewKeyDown -= this.WindowPreviewKeyDown;
            this.PreviewKeyUp -= this.WindowPreviewKeyUp;
            this.KeyUp -= this.WindowKeyUp;
            this.KeyDown -= this.WindowKeyDown;
            this.SizeChanged -= this.WindowSizeChanged;
        }

        /// <summary>
        /// Disposes the view model once and nulls it. A second call finds null and goes straight to
        /// the base.
        /// </summary>
        protected override void OnDispose()
        {
            if (_ViewModel != null)
            {
                _ViewModel.Dispose();
                _ViewModel = null;
            }

            base.OnDispose();
        }

        /// <summary>
        /// Handles the Activated event of the WindowsTaskbar control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.EventArgs" /> instance containing the event data.</param>
        private void WindowsTaskbar_Activated(object sender, EventArgs e)
        {
            // Runs on every activation of the application, not just activation from the taskbar.
            this.Activate();
        }

        /// <summary>
        /// Windows the preview key down.
        /// </summary>
        /// <param name="sender">source</param>
        /// <param name="e">key event</param>
        private void WindowPreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Preview handlers run before child controls see the key, so setting Handled here
            // keeps the key from reaching them.
            if (this._ViewModel == null)
            {
                return;
            }

            // With the dialog disabled, the talkover mic on, or no mode chosen, every key is
            // swallowed.
            if (!this._ViewModel.IsDialogEnabled || this._ViewModel.IsTalkoverMicEnabled || this._ViewModel.SelectedMeasurementMode == null)
            {
                e.Handled = true;
                return;
            }

            var measureType = this._ViewModel.SelectedMeasurementMode.MeasurementType;
            // In manual mode, an active control panel also swallows every key, so the shortcuts
            // below only act while the manual panel is not active.
            if (measureType == MeasurementType.Manual && this._ViewModel.IsControlPanelActive)
            {
                e.Handled = true;
                return;
            }

            // Space starts a tone in whichever test control matches the mode. Its key-up in
            // WindowPreviewKeyUp stops the manual tone.
            if (e.Key == Key.Space)
            {
                if (measureType == MeasurementType.Manual)
                {
                    this.ctrlManual.StartTone();
                    e.Handled = true;
                }

                if (measureType == MeasurementType.Guided)
                {
                    this.ctrlGuided.StartTone();
                    e.Handled = true;
                }
            }
            else if (e.Key == Key.Return)
            {
                // In manual mode, Return marks a response only when the command can run; in guided
                // mode it counts as Heard.
                if (measureType == MeasurementType.Manual && this._ViewModel.MarkResponse.CanExecute(null))
                {
                    this._ViewModel.MarkResponse.Execute(null);
                    e.Handled = true;
                }

                if (measureType == MeasurementType.Guided)
                {
                    this.ctrlGuided.Heard();
                    e.Handled = true;
                }
            }
            else if (e.Key == Key.Up)
            {
                // In manual mode, Up calls DecrementIntensity and Down calls IncrementIntensity on
                // the current controller. With no controller, nothing happens and the key stays
                // unhandled.
                if (measureType == MeasurementType.Manual)
                {
                    var controller = this._ViewModel.CurrentInSituController;
                    if (controller != null)
                    {
                        controller.DecrementIntensity();
                        e.Handled = true;
                    }
                }
            }
            else if (e.Key == Key.Down)
            {
                if (measureType == MeasurementType.Manual)
                {
                    var controller = this._ViewModel.CurrentInSituController;
                    if (controller != null)
                    {
                        controller.IncrementIntensity();
                        e.Handled = true;
                    }
                }
            }
            else if (e.Key == Key.Left)
            {
                // In manual mode, Left steps the frequency down and Right steps it up, with the
                // same no-controller rule as the intensity keys.
                if (measureType == MeasurementType.Manual)
                {
                    var controller = this._ViewModel.CurrentInSituController;
                    if (controller != null)
                    {
                        controller.DecrementFrequency();
                        e.Handled = true;
                    }
                }
            }
            else if (e.Key == Key.Right)
            {
                if (measureType == MeasurementType.Manual)
                {
                    var controller = this._ViewModel.CurrentInSituController;
                    if (controller != null)
                    {
                        controller.IncrementFrequency();
                        e.Handled = true;
                    }
                }

                // In guided mode, Right skips the current item.
                if (measureType == MeasurementType.Guided)
                {
                    this.ctrlGuided.Skip();
                    e.Handled = true;
                }
            }
            else if (e.Key == Key.LeftShift || e.Key == Key.RightShift)
            {
                // In guided mode, either Shift key counts as Missed. Keys not matched anywhere
                // above pass through unhandled.
                if (measureType == MeasurementType.Guided)
                {
                    this.ctrlGuided.Missed();
                    e.Handled = true;
                }
            }
        }

        /// <summary>
        /// Windows the preview key up.
        /// </summary>
        /// <param name="sender">source</param>
        /// <param name="e">key event</param>
        private void WindowPreviewKeyUp(object sender, KeyEventArgs e)
        {
            if (this._ViewModel == null)
            {
                return;
            }

            // A Space key-up only stops the manual tone while the control panel is active and a
            // mode is selected.
            if (e.Key == Key.Space)
            {
                if (this._ViewModel.IsControlPanelActive && this._ViewModel.SelectedMeasurementMode != null)
                {
                    if (this._ViewModel.SelectedMeasurementMode.MeasurementType == MeasurementType.Manual)
                    {
                        this.ctrlManual.StopTone();
                        e.Handled = true;
                    }
                }
            }
            else if (e.SystemKey == Key.LeftAlt || e.SystemKey == Key.RightAlt)
            {
                // WPF reports Alt as Key.System with the real key in SystemKey, which is why
                // SystemKey is compared. Releasing Alt toggles talkover and the key-up is marked
                // handled.
                this.ctrlTalkOver.ToggleTalkOver();
                e.Handled = true;
            }
        }

        /// <summary>
        /// Windows the key down.
        /// </summary>
        /// <param name="sender">source</param>
        /// <param name="e">key event</param>
        private void WindowKeyDown(object sender, KeyEventArgs e)
        {
            // An Alt press starts talkover before any mode check, so it works even before a test
            // mode is chosen.
            if (e.SystemKey == Key.LeftAlt || e.SystemKey == Key.RightAlt)
            {
                this.ctrlTalkOver.StartTalkOver();
            }

            if (this._ViewModel == null || this._ViewModel.SelectedMeasurementMode == null)
            {
                return;
            }

            // In guided mode, every bubbling key-down is marked handled so it travels no further.
            if (this._ViewModel.SelectedMeasurementMode.MeasurementType == MeasurementType.Guided)
            {
                e.Handled = true;
            }
        }

        /// <summary>
        /// Windows the key up.
        /// </summary>
        /// <param name="sender">source</param>
        /// <param name="e">key event</param>
        private void WindowKeyUp(object sender, KeyEventArgs e)
        {
            // Releasing Alt stops talkover, and the guided-mode rule matches WindowKeyDown.
            if (e.SystemKey == Key.LeftAlt || e.SystemKey == Key.RightAlt)
            {
                this.ctrlTalkOver.StopTalkOver();
            }

            if (this._ViewModel == null || this._ViewModel.SelectedMeasurementMode == null)
            {
                return;
            }

            if (this._ViewModel.SelectedMeasurementMode.MeasurementType == MeasurementType.Guided)
            {
                e.Handled = true;
            }
        }

        /// <summary>
        /// Windows size changed
        /// </summary>
        /// <param name="sender">Event source</param>
        /// <param name="e">event arguments</param>
        private void WindowSizeChanged(object sender, SizeChangedEventArgs e)
        {
            // Recomputes chart sizes from the new layout; the overlay expander's SizeChanged
            // handler does the same.
            this.SetChartWidthsAndHeight();
        }

        /// <summary>
        /// Initials the fit completed.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="CyveZo.Fuse.Common.EventArgs{CommunicationStatusMessage}" /> instance containing the event data.</param>
        private void InitialFitCompleted(object sender, CyveZo.Fuse.Common.EventArgs<CyveZo.Fuse.Common.CommunicationStatusMessage> e)
        {
            // Unsubscribes itself first, so each subscription handles a single completion. It then
            // saves the view model's changes before InSituManager.SaveToHost.
            WinSession.Instance.InitialFitCompleted -= this.InitialFitCompleted;
            this._ViewModel.SaveChanges();

            // if the initial fit is succesfull then we save values to host.
            InSituManager.SaveToHost();
        }

        /// <summary>
        /// Closing insitu without save
        /// </summary>
        /// <param name="sender">Event source</param>
        /// <param name="e">event arguments</param>
        private void CloseButtonClick(object sender, RoutedEventArgs e)
        {
            // Clearing AutoFitRequested does not bypass anything: the close still runs
            // WindowClosing and its prompts.
            this.AutoFitRequested = false;
            this.Close();
        }

        /// <summary>
        /// Autofit button click
        /// </summary>
        /// <param name="sender">Event source</param>
        /// <param name="e">event arguments</param>
        private void AutoFitButtonClick(object sender, RoutedEventArgs e)
        {
            // The satisfy check runs first, and CanFit, which may show dialogs, only runs if it
            // passes. On success, changes are saved before Close triggers WindowClosing.
            if (this.IsSatisfyOff("8216", "2165") && this.CanFit())
            {
                this.AutoFitRequested = true;
                this._ViewModel.SaveChanges();
                this.Close();
            }
        }

        /// <summary>
        /// Apply to fitting button click.
        /// </summary>
        /// <param name="sender">Event source</param>
        /// <param name="e">event arguments</param>
        private void ApplyToFittingButtonClick(object sender, RoutedEventArgs e)
        {
            // Same order as AutoFit. ApplyToFittingRequested is set before Close so that
            // WindowClosing skips the initial-fit path.
            if (this.IsSatisfyOff("8217", "7545") && this.CanFit())
            {
                this.ApplyToFittingRequested = true;
                this._ViewModel.SaveChanges();
                this.Close();
            }
        }

        /// <summary>
        /// Viewmodel active side changed
        /// </summary>
        /// <param name="sender">Event source</param>
        /// <param name="e">event arguments</param>
        private void ViewModelActiveSideChanged(object sender, EventArgs e)
        {
            // Re-points the test controls at the view model's current controller for the newly
            // active side.
            this.SetControllers();
        }

        /// <summary>
        /// Viewmodel measurement mode changed
        /// </summary>
        /// <param name="sender">Event source</param>
        /// <param name="e">event arguments</param>
        private void ViewModelMeasurementModeChanged(object sender, EventArgs e)
        {
            // A mode switch moves the controller to the matching test control and gives the other
            // one null.
            this.SetControllers();
        }

        /// <summary>
        /// Talkover has been started
        /// </summary>
        /// <param name="sender">Event source</param>
        /// <param name="e">event arguments</param>
        private void TalkOverControlStartTalkOverEvent(object sender, EventArgs e)
        {
            // While this flag is on, WindowPreviewKeyDown swallows every key.
            this._ViewModel.IsTalkoverMicEnabled = true;
        }

        /// <summary>
        /// Talkover has been stopped
        /// </summary>
        /// <param name="sender">Event source</param>
        /// <param name="e">event arguments</param>
        private void TalkOverControlStopTalkOverEvent(object sender, EventArgs e)
        {
            // Turning the flag off lets the test keys through again.
            this._ViewModel.IsTalkoverMicEnabled = false;
        }

        /// <summary>
        /// The current control has change to active
        /// </summary>
        /// <param name="sender">Event source</param>
        /// <param name="e">event arguments</param>
        private void IsActiveChanged(object sender, ChangeEventArgs<bool> e)
        {
            // Feeds the key handlers' IsControlPanelActive check. InvalidateRequerySuggested makes
            // WPF re-evaluate CanExecute on commands such as MarkResponse.
            this._ViewModel.IsControlPanelActive = e.NewValue;
            CommandManager.InvalidateRequerySuggested();
        }

        /// <summary>
        /// Manuels the control patient response.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="CyveZo.Fuse.InSitu.ToneResponseEventArgs"/> instance containing the event data.</param>
        private void ManualControlPatientResponse(object sender, ToneResponseEventArgs e)
        {
            // Goes through the same MarkResponse command as the Return key, so the same CanExecute
            // rule applies.
            if (this._ViewModel.MarkResponse.CanExecute(null))
            {
                this._ViewModel.MarkResponse.Execute(null);
            }
        }

        /// <summary>
        /// Manuels control ptt keyboard shortcut's visible changed.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="CyveZo.Fuse.InSitu.ChangeEventArgs{Boolean}" /> instance containing the event data.</param>
        private void ManualControlIsKeyboardShortCutVisibleChanged(object sender, ChangeEventArgs<bool> e)
        {
            // A shortcut-visibility change on the manual control is copied to the talkover control
            // and the guided control, so all three show or hide their shortcuts together.
            this.ctrlTalkOver.IsKeyboardShortcutVisible = e.NewValue;
            this.ctrlGuided.ShowKeyShortCut = e.NewValue;
        }

        /// <summary>
        /// Guideds the control guided keyboard shortcut's visible changed.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="CyveZo.Fuse.InSitu.ChangeEventArgs{Boolean}" /> instance containing the event data.</param>
        private void GuidedControlIsKeyboardShortCutVisibleChanged(object sender, ChangeEventArgs<bool> e)
        {
            // The mirror of the manual handler: the guided control's change is copied to talkover
            // and the manual control.
            this.ctrlTalkOver.IsKeyboardShortcutVisible = e.NewValue;
            this.ctrlManual.ShowKeyShortCut = e.NewValue;
        }

        private void GuidedControlUserResponse(object sender, GuidedModeResponseEventArgs e)
        {
            // Only the first true flag is acted on, in the order Skipped, Heard, Missed. With none
            // set, nothing is sent to the guided mode server.
            var server = this._ViewModel.GuidedModeServer;

            // Only one of these should be true so go in order
            if (e.Skipped)
            {
                server.Skip();
            }
            else
            {
                if (e.Heard)
                {
                    server.Heard();
                }
                else
                {
                    if (e.Missed)
                    {
                        server.Missed();
                    }
                }
            }
        }

        /// <summary>
        /// Guidedbutton click event
        /// </summary>
        /// <param name="sender">event source</param>
        /// <param name="e">event data</param>
        private void GuidedButtonClick(object sender, RoutedEventArgs e)
        {
            // The Guided and Manual buttons differ only in the measurement type they pass to
            // SetInitialTestingMode.
            this.SetInitialTestingMode(MeasurementType.Guided);
        }

        /// <summary>
        /// Manuteal button click
        /// </summary>
        /// <param name="sender">Event source</param>
        /// <param name="e">Event arguments</param>
        private void ManualButtonClick(object sender, RoutedEventArgs e)
        {
            this.SetInitialTestingMode(MeasurementType.Manual);
        }

        /// <summary>
        /// Handles the TextChanged event of the NumericInput control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.Windows.Controls.TextChangedEventArgs"/> instance containing the event data.</param>
        private void NumericInputChanged(object sender, TextChangedEventArgs e)
        {
            // Any text change in a numeric input resets guided mode in the view model.
            this._ViewModel.ResetGuidedMode();
        }

        /// <summary>
        /// Overlay expander size cahnged
        /// </summary>
        /// <param name="sender">Event source</param>
        /// <param name="e">event arguments</param>
        private void OverlayExpanderSizeChanged(object sender, SizeChangedEventArgs e)
        {
            // Expanding or collapsing the overlay changes the height left for the charts, so sizes
            // are recomputed.
            this.SetChartWidthsAndHeight();
        }

        /// <summary>
        /// Handles the Click event of the NumericTextBox control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.Windows.RoutedEventArgs"/> instance containing the event data.</param>
        private void NumericTextBox_Click(object sender, RoutedEventArgs e)
        {
            // The sender's Tag, as text, becomes the current text frequency. A sender that is not
            // a NumericEdit, or has no Tag, clears it to an empty string.
            var txtNum = sender as NumericEdit;
            if (txtNum != null && txtNum.Tag != null)
            {
                this._ViewModel.CurrentTextFrequency = txtNum.Tag.ToString();
            }
            else
            {
                this._ViewModel.CurrentTextFrequency = string.Empty;
            }
        }

        #endregion Event Handlers

        /// <summary>
        /// Window size defaults and talkover slider limits used by SetInitialWindowDimensions and
        /// SetTalkoverDefaults.
        /// </summary>
        private static class LocalConstants
        {
            public const double DefaultMinWidth = 1320;
            public const double DefaultMinHeight = 800;
            public const double TalkOverMin = 0.1;
            public const double TalkOverMax = 1.0;
            public const double TalkOverStepSize = 0.1;
            public const string NoiseFloorBrushKey = "InsituUntestableNoiseFloorSolidBrush";
            public const string ExtRangeBrushKey = "InsituExtendedRangeSolidBrush";
            public const string MPOBrushKey = "InsituUntestableMaxRegionSolidBrush";
            public const string ReticuleFillBrushKey = "InsituReticuleFillBrush";
            public const string ReticuleStrokeBrushKey = "InsituReticuleStrokeBrush";
        }

        /// <summary>
        /// String IDs whose type is registered with the window session in the constructor.
        /// </summary>
        private static class LocalStrings
        {
            public const string InSituAudiometry = "5831";
            public const string AudiogramOverlays = "5833";
            public const string SpeechBanana = "226";
            public const string Phonemes = "227";
            public const string FamiliarSounds = "229";
            public const string ConventionalAudiogram = "5834";
            public const string InSituAudiogram = "2928";
            public const string AutoFit = "2165";
            public const string Save = "2825";
            public const string Close = "2874";
            public const string NoiseFloor = "5874";
            public const string ExtendedRange = "5860";
            public const string UntestableRegion = "5946";
            public const string SavedMessage = "5955";
            public const string Thresholds = "5932";
            public const string RightToggleText = "5933";
            public const string LeftToggleText = "5934";
            public const string NonInsituDevice = "5940";
            public const string MarkPoint = "6273";
            public const string MarkNoPoint = "6274";
            public const string RemovePoint = "6275";
            public const string RemoveAll = "6276";
            public const string UncomfortableLevel = "6998";
            public const string ChooseTestMode = "7520";
            public const string Guided = "7521";
            public const string Manual = "7522";
            public const string RequiredFreqs = "7523";
            public const string ApplyToFitting = "7545";
            public const string ImportPointFromAC = "7943";
        }

        /// <summary>
        /// String IDs for prompts and captions. Several of the same values appear as literals in
        /// the refit, satisfy and load-failure lookups.
        /// </summary>
        private static class MsgStrings
        {
            public const string UnsavedChanges = "5867";
            public const string UnsavedChangesMessage = "5868";
            public const string CommunicationError = "5896";
            public const string ForceCloseMessage = "5897";
            public const string NonInsituDevices = "5898";
            public const string Right = "2244";
            public const string Left = "2245";
            public const string RightAndLeft = "5552";
            public const string RefitMessage = "6025";
            public const string FittingWarning = "5855";
            public const string SatisfyAutoFit = "8216";
            public const string SatisfyApplyToFitting = "8217";
        }

        private static class PropertyNames
        {
            public const string State = "State";
        }
    }
}
