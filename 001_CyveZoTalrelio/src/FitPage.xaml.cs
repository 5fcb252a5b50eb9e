/*
 * Runs the fitting page. The constructor wires the session, the connection and program-change
 * events, sets up the REM controls and the audiogram display flags, and puts a new shared
 * CombinedFeatureManager on WinSession. On each Loaded the page rebuilds the tool navigation,
 * initializes the program tabs when _InitializeOnLoad is set, offers a recalculation after
 * measurement data changes, and may connect according to the "NavigatingToFitting" preference,
 * waiting for an initial fit to finish if one is running. CreateSubPageContent builds the tool
 * pages and navigates the tools frame to them through SetNavigationContent, switching the TSG
 * graph view on or off. Session property changes are moved to the main thread, and a change of
 * active product sets _InitializeOnLoad so the next Loaded initializes the page again. Dispose
 * removes the event handlers and disposes the child frames.
 */
using System;
using System.ComponentModel;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using CyveZo.Fuse.Charting;
using CyveZo.Fuse.Common;
using CyveZo.Fuse.Config;
using CyveZo.Fuse.Domain;
using CyveZo.Fuse.Domain.Interfaces;
using CyveZo.Fuse.DomainSupport;
using CyveZo.Fuse.Hosts;
using CyveZo.Fuse.Library.StringService;
using CyveZo.Fuse.UI.ControlPanel;
using CyveZo.Fuse.UI.CustomControls;
using CyveZo.Fuse.UI.FittingControls;
using CyveZo.Fuse.UI.FittingControls.Controls;
using CyveZo.Fuse.UI.FittingControls.ViewModels;
using CyveZo.Fuse.UI.Popups;
using CyveZo.Fuse.UI.Support;
using CyveZo.Fuse.UI.Support.ViewModels;
using CyveZo.Fuse.UI.CustomWindows.DomainBase;
using CyveZo.Fuse.UI.Counseling;
using System.Linq;
using CyveZo.Fuse.Support;

namespace CyveZo.Talrelio
{
    // Interaction logic for FitPage.xaml

    public partial class FitPage : FittingSubPage
    {
        /// <summary>
        /// The constructor registers these constants as one group through WinSession.AddStrings,
        /// under the page key "FitPage".
        /// </summary>
        private static class LocalStrings
        {
            public const string CalibrateDFS = "2824";
            public const string Save = "2825";
            public const string REMeasurement = "2826";
            public const string OpenLeftEar = "2827";
            public const string OpenRightEar = "2828";
            public const string SavetoNoah = "2829";
            public const string ImportREM = "2831";
            public const string AutoREM = "6079";
        }

        private readonly ISession _Session;
        private readonly IConfigMan _ConfigMan;
        /// <summary>
        /// Holds the connect option read while an initial fit was running, so
        /// Instance_InitialFitCompleted can act on it later; it is set back to Unknown once it has
        /// been used.
        /// </summary>
        private NavigationOption _PreferredOption = NavigationOption.Unknown;
        /// <summary>
        /// Maps preference value IDs to connect options. ReadPreferredNavigationAction logs any ID
        /// missing from this table and returns Unknown, which PerformPreferredAction treats as
        /// simulation.
        /// </summary>
        private static readonly Dictionary<string, NavigationOption> _NavigationOptions = new Dictionary<string, NavigationOption>
		                                                                                  	{
		                                                                                  		{"ConnectHI", NavigationOption.AlwaysConnect},
		                                                                                  		{"SimulationMode", NavigationOption.AlwaysSimulate}
		                                                                                  	};

        /// <summary>
        /// True until the first Loaded runs InitializeProgramTabs and SetLevel65State. ResetPage
        /// sets it to true again after an active product changes, so the next Loaded repeats both
        /// steps.
        /// </summary>
        private bool _InitializeOnLoad = true;
        private readonly IStringServiceManager _StringServiceManager;

        /// <summary>
        /// The order of steps matters: strings are registered and the singletons are captured
        /// before InitializeComponent, and all named controls (cbREM, REMMain, FP_AGs, REMSave) are
        /// used only after InitializeComponent has created them.
        /// </summary>
        public FitPage(IStringServiceManager strManager)
        {
            if (strManager == null)
            {
                throw new ArgumentNullException("strManager", "You must provide a valid IStringServiceManager instance.");
            }

            _StringServiceManager = strManager;
            WinSession.Instance.AddStrings("FitPage", typeof(LocalStrings));
				
				_Session = Session.Instance;
            _ConfigMan = ConfigMan.Instance;

				InitializeComponent();
            ConfigREMControls();
            InitializeCombinedFeatureManager();
            WinSession.Instance.ConnectCompleted += OnConnectCompleted;

            // The begin and end program-change handlers suspend display refresh and resume it
            // around a program switch.
            if (ProgramTabControl != null)
            {
                ProgramTabControl.Initialize(_Session, WinSession.Instance.FrameWorkControllerInstance, _StringServiceManager);
				    ProgramTabControl.BeginProgramChange += this.ProgramTabControl_BeginProgramChange;
				    ProgramTabControl.EndProgramChange += this.ProgramTabControl_EndProgramChange;
            }

            if (FP_AGs != null)
            {
                // The 50 and 80 curves are always shown, and the 65 curves follow the session's
                // ShowInputLevel65. SetLevel65State applies the same rule again on load and after
                // a product change.
                FP_AGs.DisplayGain50 = true;
                FP_AGs.DisplayGain65 = _Session.ShowInputLevel65;
                FP_AGs.DisplayGain80 = true;
                FP_AGs.DisplayTarget50 = true;
                FP_AGs.DisplayTarget65 = _Session.ShowInputLevel65;
                FP_AGs.DisplayTarget80 = true;
            }

            // This event may be raised off the UI thread, so OnSessionPropertyChanged moves the
            // call to the main thread before it touches any control.
            _Session.PropertyChanged += OnSessionPropertyChanged;
            Loaded += Page_Loaded;           

            // REMSave's content from XAML is used as a composite format string. Its {0} slot
            // receives one of two localized strings, chosen by whether the host is a NoahHost.
            REMSave.Content = string.Format(REMSave.Content.ToString(), _Session.Host is NoahHost ? strManager.GetString("5357") : strManager.GetString("5467"));
        }

        /// <summary>
        /// Replaces WinSession's shared CombinedFeatureManager each time a FitPage is built, and
        /// gives the feature IDs in this list display priority in the order written.
        /// </summary>
        private void InitializeCombinedFeatureManager()
        {
            WinSession.Instance.CombinedFeatureManager = new CombinedFeatureManager(Session.Instance, _StringServiceManager);
            if (WinSession.Instance.CombinedFeatureManager != null)
            {
                WinSession.Instance.CombinedFeatureManager.FeatureDisplayOrderPrecedence = new List<string> { "BeamWidthLevel", "BandsplitLevel", "NaturalDirectionality", "AdaptiveDirectionality" };
            }
        }

        /// <summary>
        /// The REM combo and the Auto REM button are shown only when the host implements IRemHost
        /// and IsRemAvailable returns true; in every other case they are collapsed. REMMain is
        /// selected so the combo shows its header entry.
        /// </summary>
        private void ConfigREMControls()
        {
            bool remIsAvaliable = false;
            if (_Session.Host is IRemHost)
            {
                remIsAvaliable = ((IRemHost)_Session.Host).IsRemAvailable();
            }

            cbREM.Visibility = remIsAvaliable ? Visibility.Visible : Visibility.Collapsed;
            REMMain.IsSelected = true;
            AutoREMButton.Visibility = remIsAvaliable ? Visibility.Visible : Visibility.Collapsed;
        }

        /// <summary>
        /// Every call first runs CloseRemModule, and openModule starts as the opposite of its
        /// result. Only when the clicked item was unchecked and openModule is false does it uncheck
        /// the other ear's item and open the module for this side. The final openModule sets the
        /// item's check mark and enables or disables REM save and load.
        /// </summary>
        private void ToggleRemModule(EarSide side, FrameworkElement control, MenuItem item)
        {
            bool openModule = false;

            openModule = ! WinSession.Instance.CloseRemModule();
            if (!item.IsChecked && !openModule)
            {
                if (side == EarSide.RIGHT_EAR)
                {
                    REMLeft.IsChecked = false;
                }
                if (side == EarSide.LEFT_EAR)
                {
                    REMRight.IsChecked = false;
                }
                // The module is placed over the screen rectangle of the given control.
                openModule = WinSession.Instance.OpenRemModule(side, GetControlArea(control));
            }

            item.IsChecked = openModule;
            REMSave.IsEnabled = openModule;
            REMLoad.IsEnabled = openModule;
        }

        /// <summary>
        /// Converts the control's top-left corner to screen coordinates and truncates position and
        /// size to int; for example a point (120.6, 40.2) with ActualWidth 300.9 gives X=120, Y=40,
        /// Width=300.
        /// </summary>
        private System.Drawing.Rectangle GetControlArea(FrameworkElement control)
        {
            Point p = new Point(0, 0);
            p = control.PointToScreen(p);

            return new System.Drawing.Rectangle((int)p.X, (int)p.Y, (int)control.ActualWidth, (int)control.ActualHeight);
        }

        /// <summary>
        /// A missing product counts as not supporting the feature.
        /// </summary>
        private bool ProductSupportsFeature(ActiveProduct activeProduct, string featureId)
        {
            if (activeProduct == null)
            {
                return false;
            }

            return activeProduct.HasFeature(featureId);
        }

        /// <summary>
        /// Checks whether the tools frame's current content is of the page type for the given ID;
        /// an ID outside the five cases gives false. When the frame is empty, the result is whether
        /// a navigation is in progress, so a pending navigation counts as found for any ID. A
        /// missing tab control or frame gives false.
        /// </summary>
        public bool IsSubPageContent(NavigationIDs subPageId)
        {
            bool subPageContentFound = false;

            if (ProgramTabControl != null && ProgramTabControl.ToolsNavigationFrame != null)
            {
                if (ProgramTabControl.ToolsNavigationFrame.Content != null)
                {
                    switch (subPageId)
                    {
                        case NavigationIDs.GainAdjustMent:
                            subPageContentFound = ProgramTabControl.ToolsNavigationFrame.Content is GainAdjustmentPage;
                            break;
                        case NavigationIDs.Features:
                            subPageContentFound = ProgramTabControl.ToolsNavigationFrame.Content is AdvancedFeaturePage;
                            break;
                        case NavigationIDs.TSG:
                            subPageContentFound = ProgramTabControl.ToolsNavigationFrame.Content is TSGPage;
                            break;
                        case NavigationIDs.EVFT2:
                            subPageContentFound = ProgramTabControl.ToolsNavigationFrame.Content is EVFT2Page;
                            break;
                        case NavigationIDs.TextBasedSolutions:
                            subPageContentFound = ProgramTabControl.ToolsNavigationFrame.Content is TextBasedWizardControl;
                            break;

                    }
                }
                else
                {
                    // An empty frame with a navigation underway counts as found.
                    subPageContentFound = ProgramTabControl.ToolsNavigationFrame.IsNavigationinProgress;
                }
            }

            return subPageContentFound;
        }

        /// <summary>
        /// Finds the navigation object for the ID among the root's children and compares it by
        /// reference with the tool currently selected under Fit. False when the root, that object
        /// or the selected tool is missing.
        /// </summary>
        public bool IsSubPageOpen(NavigationIDs subPageId)
        {
            TalrelioNavObject root = WinSession.Instance.NavigationRoot;
            if (root == null)
            {
                return false;
            }

            NavigationObject navSubPage = root.Children.FindNavigationObject(subPageId);
            if (navSubPage == null)
            {
                return false;
            }

            return ReferenceEquals(ReturnCurrentlyVisibleTool(), navSubPage);
        }

        private bool DoesEitherActiveProductSupportFeature(string featureId)
        {
            return ProductSupportsFeature(_Session.ActiveProductLeft, featureId)
                || ProductSupportsFeature(_Session.ActiveProductRight, featureId);
        }

        /// <summary>
        /// Called through ResetPage after an active product changes. It falls back to gain
        /// adjustment when the EVFT2 tool is open but neither product has the "EVFT.Mode" feature,
        /// or when the TSG page is shown but neither product has TSG.
        /// </summary>
        private void ShowGainAdjustmentIfNeeded()
        {
            // If not currently on the Fitting Page, there's nothing else to do.
            if (!IsFitPageShown())
            {
                return;
            }

            if ((IsSubPageOpen(NavigationIDs.EVFT2) && !DoesEitherActiveProductSupportFeature("EVFT.Mode")) ||
                (IsTsgPageShown() && !DoesEitherActiveProductHaveTsg()))
            {
                SelectNavigationObject(NavigationIDs.GainAdjustMent);
            }
        }

        /// <summary>
        /// Applies the mode to each ear's TSG chart view model that exists; a null side is skipped.
        /// </summary>
        private void InitializeTSGViewMode(TSGChartViewModel.TSGViewMode mode)
        {
            if (FP_AGs.LeftAudiogramTSGVM != null)
            {
                FP_AGs.LeftAudiogramTSGVM.SetChartViewMode(mode);
            }
            if (FP_AGs.RightAudiogramTSGVM != null)
            {
                FP_AGs.RightAudiogramTSGVM.SetChartViewMode(mode);
            }
        }

        /// <summary>
        /// Turning it on only acts when TSG is not already showing, and then sets the session to
        /// the HL TSG mode and the charts to HL. Turning it off sets both back to the gain view.
        /// </summary>
        private void ShowTSGGraphView(bool show)
        {
            if (show == true)
            {
                if (FP_AGs.IsShowingTsg == false)
                {
                    _Session.CurrentFitPageViewMode = FitPageViewMode.TsgHLView;
                    InitializeTSGViewMode(TSGChartViewModel.TSGViewMode.HLMode);
                    FP_AGs.IsShowingTsg = true;
                }
            }
            else
            {
                // Leaving TSG covers either TSG view mode, resetting it to the gain view.
                if (FP_AGs.IsShowingTsg == true || _Session.CurrentFitPageViewMode == FitPageViewMode.TsgHLView || _Session.CurrentFitPageViewMode == FitPageViewMode.TsgDBSPLView)
                {
                    _Session.CurrentFitPageViewMode = FitPageViewMode.GainView;
                    FP_AGs.IsShowingTsg = false;
                }
            }
        }

        /// <summary>
        /// True only when the root exists and the Fit navigation object is found and selected.
        /// </summary>
        private bool IsFitPageShown()
        {
            TalrelioNavObject root = WinSession.Instance.NavigationRoot;
            if (root == null)
            {
                return false;
            }

            NavigationObject navFitPage = root.Children.FindNavigationObject(NavigationIDs.Fit);

            return navFitPage != null && navFitPage.IsSelected;
        }

        /// <summary>
        /// Any exception during the lookup is treated as the TSG page not being shown.
        /// </summary>
        private bool IsTsgPageShown()
        {
            TalrelioNavObject root = WinSession.Instance.NavigationRoot;
            if (root == null)
            {
                return false;
            }
            try
            {
                NavigationObject navTSGpage = root.Children.FindNavigationObject(NavigationIDs.TSG);

                return navTSGpage != null && navTSGpage.IsSelected;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Set only when CreateSubPageContent builds a TSG page, so it keeps referring to the last
        /// TSG page created, even after another tool has replaced it in the frame.
        /// </summary>
        private TSGPage TsgPage { get; set; }

        /// <summary>
        /// Called from ProgramTabControl_EndProgramChange before display refresh resumes.
        /// </summary>
        private void InForceCorrelationLogic()
        {
            // In force only if the TSG Page has been initialized.
            if (TsgPage == null)
            {
                return;
            }
            TsgPage.InForceCorrelationLogic();
        }

        /// <summary>
        /// Walks root → Fit → the NavDataTools object and returns that object's selected child;
        /// null if any level is missing.
        /// </summary>
        private NavigationObject ReturnCurrentlyVisibleTool()
        {
            NavigationObject currentlyVisibleTool = null;
            TalrelioNavObject root = WinSession.Instance.NavigationRoot;
            if (root != null)
            {
                NavigationObject fittingMain = root.Children.FindNavigationObject(NavigationIDs.Fit);
                if (fittingMain != null)
                {
                    NavigationObject navTools = fittingMain.Children.FindNavigationObject(NavigationType.NavDataTools);
                    if (navTools != null)
                    {
                        currentlyVisibleTool = navTools.SelectedChild;
                    }
                }
            }

            return currentlyVisibleTool;
        }

        /// <summary>
        /// Returns null when the preference is not found or its value is not a PreferenceValue.
        /// </summary>
        private PreferenceValue ReadPreference(string preferenceId)
        {
            Preference pref = _Session.FindPreference(preferenceId);
            return pref?.Value as PreferenceValue;
        }

        /// <summary>
        /// Reads the "NavigatingToFitting" preference and turns its value ID into a
        /// NavigationOption. A missing preference or an unmapped ID gives Unknown.
        /// </summary>
        private NavigationOption ReadPreferredNavigationAction()
        {
            PreferenceValue prefValue = ReadPreference("NavigatingToFitting");
            if (prefValue == null)
            {
                return NavigationOption.Unknown;
            }
            if (!_NavigationOptions.ContainsKey(prefValue.ID))
            {
                Logger.LogData(string.Format("Unknown navigation option read from file: {0}", prefValue.Name));
                return NavigationOption.Unknown;
            }
            return _NavigationOptions[prefValue.ID];
        }

        /// <summary>
        /// Does nothing unless the session reports that measurement data changes need a
        /// recalculation. Otherwise it regenerates the targets, then shows a modal dialog, and only
        /// when the dialog result is true recalculates both ears, passing the dialog's
        /// RecalculateAll choice.
        /// </summary>
        private void PromptRecalculationForRealEarMeasurementDataChanges()
        {
            if (!_Session.DoesRecalculationInNeedForRealEarMeasurementDataChanges())
            {
                return;
            }
            _Session.ReGenerateTargets(false, false, false);
            try
            {
                ReCalculateDialog rd = new ReCalculateDialog();
                rd.ShowDialog();
                // DialogResult is a nullable bool, so cancelling or closing the window gives null
                // or false and skips the recalculation.
                if (rd.DialogResult != null && rd.DialogResult is bool && (bool)rd.DialogResult)
                {
                    _Session.ReCalculate(EarSide.BOTH_EARS, rd.ViewModel.RecalculateAll);
                }
            }
            catch (Exception ex)
            {
                // Exceptions go to the shared handler instead of escaping from the Loaded handler
                // that calls this method.
                CyveZo.Fuse.Support.ExceptionHandler.HandleException(ex);
            }
            finally
            {
                // The dirty flag is cleared whatever the outcome (accepted, cancelled or thrown),
                // so the next Loaded does not prompt again for the same changes.
                _Session.MeasurementDataDirtyFlag = DirtyFlagMeasurementData.DF_NONE;
            }
        }

        /// <summary>
        /// Does nothing if either side is already connected. If either product is still in its
        /// initial fit, the option is stored and the action waits for InitialFitCompleted;
        /// otherwise the action runs at once.
        /// </summary>
        private void EvaluateConnectPreference()
        {
            if (AreInstrumentsAlreadyConnected())
            {
                return;
            }
            NavigationOption preferredOption = ReadPreferredNavigationAction();
            if ((_Session.ActiveProductLeft != null && _Session.ActiveProductLeft.IsInitialFitInProgress) ||
                (_Session.ActiveProductRight != null && _Session.ActiveProductRight.IsInitialFitInProgress))
            {
                // Removing the handler before adding it keeps repeated loads from subscribing it
                // more than once.
                WinSession.Instance.InitialFitCompleted -= Instance_InitialFitCompleted;
                WinSession.Instance.InitialFitCompleted += Instance_InitialFitCompleted;
                _PreferredOption = preferredOption;
                return;
            }
            PerformPreferredAction(preferredOption);
        }

        /// <summary>
        /// Runs the TSG error check for each side that has an active product, right side first.
        /// </summary>
        private void CheckForErrorInTSG()
        {
            if (_Session.ActiveProductRight != null)
            {
                WNRAndTSGManager.CheckForErrorInTSG(_Session, EarSide.RIGHT_EAR);
            }
            if (_Session.ActiveProductLeft != null)
            {
                WNRAndTSGManager.CheckForErrorInTSG(_Session, EarSide.LEFT_EAR);
            }
        }

        /// <summary>
        /// A one-shot handler: it always unsubscribes itself. The stored option runs only on
        /// Success and only if one was stored; on any other status the handler is removed and the
        /// option is not used.
        /// </summary>
        private void Instance_InitialFitCompleted(object sender, CyveZo.Fuse.Common.EventArgs<CommunicationStatusMessage> e)
        {
            WinSession.Instance.InitialFitCompleted -= Instance_InitialFitCompleted;
            if (e.Value == CommunicationStatusMessage.Success && _PreferredOption != NavigationOption.Unknown)
            {
                PerformPreferredAction(_PreferredOption);
                _PreferredOption = NavigationOption.Unknown;
            }
        }

        /// <summary>
        /// True when at least one side is connected; a missing product counts as not connected.
        /// </summary>
        public bool AreInstrumentsAlreadyConnected()
        {
            bool leftIsConnected = false;
            bool rightIsConnected = false;
            if (_Session.ActiveProductLeft != null)
            {
                leftIsConnected = _Session.ActiveProductLeft.IsConnected;
            }
            if (_Session.ActiveProductRight != null)
            {
                rightIsConnected = _Session.ActiveProductRight.IsConnected;
            }
            return (leftIsConnected || rightIsConnected);
        }

        /// <summary>
        /// Only AlwaysConnect can ask for a connection, and only while nothing is connected and
        /// WinSession.ShouldEvaluateConnect is true. A connection requested from the smart launcher
        /// connects whatever the option. After Connect, ShouldEvaluateConnect is cleared so later
        /// loads do not connect again through the preference.
        /// </summary>
        private void PerformPreferredAction(NavigationOption preferredOption)
        {
            bool performConnect = false;
            switch (preferredOption)
            {
                case NavigationOption.Unknown:
                    Logger.LogData("Unknown navigation option encountered.  Proceeding in simulation mode.");
                    break;

                case NavigationOption.AlwaysSimulate:
                    Logger.LogData("[Always Simulate] preference read.  Proceeding in simulation mode.");
                    break;

                case NavigationOption.AlwaysConnect:
                    if (!AreInstrumentsAlreadyConnected() && WinSession.Instance.ShouldEvaluateConnect)
                    {
                        performConnect = true;
                    }
                    break;
            }

            if (performConnect || WinSession.Instance.ConnectionRequestedFromSmartLauncher)
            {
                WinSession.Instance.Connect();
                WinSession.Instance.ShouldEvaluateConnect = false;
            }
        }

        /// <summary>
        /// False when there is no session or neither active product reports TSG.
        /// </summary>
        private bool DoesEitherActiveProductHaveTsg()
        {
            if (_Session == null)
            {
                return false;
            }
            var currentActiveProductLeft = _Session.ActiveProductLeft;
            var currentActiveProductRight = _Session.ActiveProductRight;
            return (currentActiveProductLeft != null && currentActiveProductLeft.HasTsg) || (currentActiveProductRight != null && currentActiveProductRight.HasTsg);
        }

        /// <summary>
        /// Every product that is present must be fitted; with no products at all the result is
        /// true.
        /// </summary>
        private bool CanInitializeProgramTabs()
        {
            if (_Session.ActiveProductLeft != null && !_Session.ActiveProductLeft.IsFitted)
            {
                return false;
            }
            if (_Session.ActiveProductRight != null && !_Session.ActiveProductRight.IsFitted)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Navigates only when the new content's type differs from the current content's type. For
        /// example, passing a new GainAdjustmentPage while a GainAdjustmentPage is shown does
        /// nothing, and null content is ignored.
        /// </summary>
        public void SetNavigationContent(object content)
        {
            // Navigation frame for tools - program list
            if (ProgramTabControl != null && ProgramTabControl.ToolsNavigationFrame != null)
            {
                if (content != null)
                {
                    if (ProgramTabControl.ToolsNavigationFrame.Content == null ||
                       (ProgramTabControl.ToolsNavigationFrame.Content != null && ProgramTabControl.ToolsNavigationFrame.Content.GetType() != content.GetType()))
                    {
                        // The outgoing content is disposed before the frame moves to the new page.
                        ClearSubNavigationContent();
                        ProgramTabControl.ToolsNavigationFrame.Navigate(content);
                    }
                }
            }
        }

        public void ClearSubNavigationContent()
        {
            // Navigation frame for tools - program list
            if (ProgramTabControl != null && ProgramTabControl.ToolsNavigationFrame != null)
            {
                // Only IDisposable content is disposed and removed from the frame; other content
                // stays in place.
                if (ProgramTabControl.ToolsNavigationFrame.Content is IDisposable)
                {
                    ((IDisposable)ProgramTabControl.ToolsNavigationFrame.Content).Dispose();
                    ProgramTabControl.ToolsNavigationFrame.Content = null;
                }
            }
        }

        #region IDisposable Members

        /// <summary>
        /// Program-change handlers are removed before the tab control is disposed, and the session
        /// and WinSession handlers are removed so those singletons stop calling into this page.
        /// Frame content is disposed before its frame, and the base class is disposed last.
        /// </summary>
        public override void Dispose()
        {
            if (ProgramTabControl != null)
            {
                ProgramTabControl.BeginProgramChange -= this.ProgramTabControl_BeginProgramChange;
                ProgramTabControl.EndProgramChange -= this.ProgramTabControl_EndProgramChange;
                ProgramTabControl.Dispose();
                ProgramTabControl = null;
            }

            WinSession.Instance.ConnectCompleted -= OnConnectCompleted;
            _Session.PropertyChanged -= OnSessionPropertyChanged;
            Loaded -= Page_Loaded;

            if (AudiogramsFrame != null)
            {
                if (AudiogramsFrame.Content != null && AudiogramsFrame.Content is IDisposable)
                {
                    ((IDisposable)AudiogramsFrame.Content).Dispose();
                    AudiogramsFrame.Content = null;
                }
                AudiogramsFrame.Dispose();
                AudiogramsFrame = null;
            }

            if (FP_AGs != null)
            {
                FP_AGs.Dispose();
                FP_AGs = null;
            }

            base.Dispose();
        }

        #endregion

        /// <summary>
        /// ProgramTabControl is used without a null check, so this must not run after Dispose. When
        /// the selected coupler is not an auto-phone coupler, accessories are disabled during the
        /// session's validation and then enabled and refreshed in finally, even if validation
        /// throws.
        /// </summary>
        public void ValidateAutoPhoneEnvironment()
        {
            ProgramCoupler coupler = ProgramTabControl.SelectedCoupler;
            bool isAutoPhoneSelected = (coupler != null) && coupler.IsAutoPhoneCoupler();

            try
            {
                if (ProgramTabControl.ControllerAccessories != null && !isAutoPhoneSelected)
                {
                    ProgramTabControl.ControllerAccessories.Disable();
                }

                _Session.ValidateAutoPhoneEnvironment();
            }
            finally
            {
                if (ProgramTabControl.ControllerAccessories != null && !isAutoPhoneSelected)
                {
                    ProgramTabControl.ControllerAccessories.Enable();
                    ProgramTabControl.ControllerAccessories.Refresh();
                }
            }
        }

        #region Event Handlers

        /// <summary>
        /// The two dirty flags are saved before the tools and program tabs are built and restored
        /// afterwards, so that setup does not leave the session marked dirty. The remaining steps
        /// run on every load in order: recalculation prompt, communication devices, connect
        /// preference, TSG error check.
        /// </summary>
        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
				InitializeChildNavigation();
				bool isHostDirty = _Session.IsHostDirty;
				bool isHIDirty = _Session.IsHIDirty;
            if (_InitializeOnLoad)
            {
                _InitializeOnLoad = false;
                InitializeProgramTabs();
                SetLevel65State();
            }
				_Session.IsHIDirty = isHIDirty;
				_Session.IsHostDirty = isHostDirty;
            PromptRecalculationForRealEarMeasurementDataChanges();
            ConnectionStat.InitializeCommunicationDevices();
            EvaluateConnectPreference();
            CheckForErrorInTSG();
            if (AutoREMButton.Visibility == Visibility.Visible)
            {
                // Queued through the dispatcher so the Auto REM enable state is computed after the
                // current Loaded processing has finished.
                Dispatcher.BeginInvoke(new Action(() => { RefreshAutoREMEnabled(); }));
            }
        }

        /// <summary>
        /// Requires WinSession.NavigationRoot to be set; only a missing Fit object is handled.
        /// </summary>
        private void SelectNavigationObject(NavigationIDs navId)
        {
            NavigationObject fittingMain = WinSession.Instance.NavigationRoot.Children.FindNavigationObject(NavigationIDs.Fit);
            if (fittingMain == null)
            {
                return;
            }
            fittingMain.Children.SelectNavigationObject(navId);
        }

        /// <summary>
        /// If Fit has no selected child, the tools entry is selected and gain adjustment is shown.
        /// Otherwise, when the selected tool is a real tool other than gain adjustment and its
        /// IsVisible is not Visible, that tool's page is built again; in any other case gain
        /// adjustment is shown.
        /// </summary>
        public void InitializeChildNavigation()
        {
            NavigationObject fittingMain = WinSession.Instance.NavigationRoot.Children.FindNavigationObject(NavigationIDs.Fit);
            if (fittingMain == null)
            {
                return;
            }
            NavigationObject navTools = fittingMain.Children.FindNavigationObject(NavigationType.NavDataTools);
            if (fittingMain.SelectedChild == null)
            {
                fittingMain.SelectedChild = navTools;
                InitializeGainAdjustMentPage(navTools);
            }
            else
            {
                if (navTools != null)
                {
                    if (navTools.SelectedChild != null && navTools.SelectedChild.NavigationType != NavigationType.None && navTools.SelectedChild.NavigationType != NavigationType.GainAdjustment && navTools.SelectedChild.IsVisible != Visibility.Visible)
                    {
                        NavigationIDs navId = navTools.SelectedChild.NavigationID;

                        CreateSubPageContent(navId);
                    }
                    else
                    {
                        InitializeGainAdjustMentPage(navTools);
                    }
                }

            }
        }

        /// <summary>
        /// Builds the gain page, selects its navigation entry under tools and leaves the TSG graph
        /// view.
        /// </summary>
        private void InitializeGainAdjustMentPage(NavigationObject navTools)
        {
            if (navTools != null)
            {
                CreateSubPageContent(NavigationIDs.GainAdjustMent);
                navTools.SelectedChild = navTools.Children.FindNavigationObject(NavigationIDs.GainAdjustMent);
                ShowTSGGraphView(false);
            }
        }

        /// <summary>
        /// Method using logic applicable whenever a subpage should be created and shown.
        /// </summary>
        /// <param name="navSubId">Used to indicate which sub page will be created and shown.</param>
        public object CreateSubPageContent(NavigationIDs navSubId)
        {
            // Stays null when the tab control or its frame is missing, or when the ID is none of
            // the five handled cases.
            object retVal = null;
            // Navigation frame for tools - program list
            if (ProgramTabControl != null && ProgramTabControl.ToolsNavigationFrame != null)
            {
                switch (navSubId)
                {
                    case NavigationIDs.GainAdjustMent:
                        retVal = new GainAdjustmentPage(Session.Instance, _StringServiceManager);
                        // The main page subscribes to the new gain page's events.
                        App.MainPage.SuscribeToGainAdjustmentEvents(retVal as GainAdjustmentPage);
                        break;
                    case NavigationIDs.EVFT2:

                        retVal = new EVFT2Page();
                        break;

                    case NavigationIDs.TextBasedSolutions:
                        retVal = new TextBasedWizardControl()
                        {
                            TBWViewModel = new TBWViewModel(_Session, _StringServiceManager, ConfigMan.Instance, true),
                            Margin = new Thickness(5)
                        };
                        break;

                    case NavigationIDs.Features:
                        retVal = new AdvancedFeaturePage();
                        break;

                    case NavigationIDs.TSG:
                        // Remembered so InForceCorrelationLogic can reach the TSG page; the page
                        // also receives this FitPage.
                        TsgPage = new TSGPage(this);
                        retVal = TsgPage;
                        break;
                }

                if (retVal != null)
                {
                    SetNavigationContent(retVal);
                }

                // Runs for every ID once the frame exists, so an unhandled ID still turns the TSG
                // graph view off.
                ShowTSGGraphView(navSubId == NavigationIDs.TSG);
            }
            return retVal;
        }

        /// <summary>
        /// Invoke blocks the calling thread until the main thread has handled the change.
        /// </summary>
        private void OnSessionPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (!ThreadManager.MainThread.CheckAccess())
            {
                ThreadManager.MainThread.Invoke(new PropertyChangedEventHandler(DoProductActivated), sender, e);
                return;
            }

            DoProductActivated(sender, e);
        }

        /// <summary>
        /// A change to either active product resets the page, and a "Mode" change updates the Auto
        /// REM button; all other property names are ignored.
        /// </summary>
        private void DoProductActivated(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "ActiveProductRight" || e.PropertyName == "ActiveProductLeft")
            {
                ResetPage();
            }
            if (e.PropertyName == "Mode")
            {
                RefreshAutoREMEnabled();
            }
        }

        /// <summary>
        /// The 65 checkboxes' visibility, check state and display flags all follow ShowInputLevel65
        /// together.
        /// </summary>
        private void SetLevel65State()
        {
            bool showLevel65 = _Session.ShowInputLevel65;

            if (FP_AGs != null)
            {
                FP_AGs.cbGain65.Visibility = showLevel65 ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed;
                FP_AGs.cbTarget65.Visibility = showLevel65 ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed;
                FP_AGs.DisplayGain65 = showLevel65;
                FP_AGs.DisplayTarget65 = showLevel65;
                FP_AGs.cbGain65.IsChecked = showLevel65;
                FP_AGs.cbTarget65.IsChecked = showLevel65;
            }
        }

        /// <summary>
        /// Re-arms initialization for the next Loaded, then right away drops an unsupported EVFT2
        /// or TSG tool and updates the 65 display.
        /// </summary>
        private void ResetPage()
        {
            _InitializeOnLoad = true;
            ShowGainAdjustmentIfNeeded();
            SetLevel65State();
        }

        private void RefreshAutoREMEnabled()
        {
            AutoREMButton.IsEnabled = WinSession.Instance.CanExecuteFittingAutoRemWizard;
        }

        /// <summary>
        /// On success, WPF command availability is queried again so command-bound controls update.
        /// The UI link state is recomputed after every attempt, whether it succeeded or not.
        /// </summary>
        private void OnConnectCompleted(object sender, CyveZo.Fuse.Common.EventArgs<CommunicationStatusMessage> e)
        {
            if (e.Value == CommunicationStatusMessage.Success)
            {
                System.Windows.Input.CommandManager.InvalidateRequerySuggested();
            }

            UpdateUILinked();
        }

        private void DFS_Calibrate_Click(object sender, RoutedEventArgs e)
        {
            WinSession.Instance.PerformCalibration();
        }

        private void Read_HI_Click(object sender, RoutedEventArgs e)
        {
            WinSession.Instance.ReadHI();
        }

        private void Save_Click(object sender, RoutedEventArgs e)
        {
            WinSession.Instance.Save();
        }

        /// <summary>
        /// Shows a wait cursor for the whole step. Program tabs initialize only when every present
        /// product is fitted; otherwise only both audiograms are refreshed. The UI link state is
        /// updated in both cases.
        /// </summary>
        private void InitializeProgramTabs()
        {
            using (new OverrideCursor(System.Windows.Input.Cursors.Wait))
            {
                if (CanInitializeProgramTabs())
				{
                    ProgramTabControl.Initialize();
				}
				else
				{
					FP_AGs.RefreshAudiogram(EarSide.BOTH_EARS);
				}

                UpdateUILinked();
            }
        }

        /// <summary>
        /// Linked only when the session was linked before, both sides are activated and
        /// IsOnlyOneSideLinear is false; for example, WasUILinked true with only the left side
        /// activated gives false.
        /// </summary>
        private void UpdateUILinked()
        {
            WinSession.Instance.IsUILinked = (_Session.WasUILinked) && (_Session.LeftProductActivated) && (_Session.RightProductActivated) && !_Session.IsOnlyOneSideLinear;
        }

        /// <summary>
        /// IsRefreshSuspended is a static flag shared by every FittingSubPage, so this pauses
        /// refresh on all of them while the program changes.
        /// </summary>
        private void ProgramTabControl_BeginProgramChange(object sender, System.EventArgs e)
        {
            // Suspend display refresh
            FittingSubPage.IsRefreshSuspended = true;

            if (WinSession.Instance.CombinedFeatureManager != null)
            {
                WinSession.Instance.CombinedFeatureManager.ClearFeaturesList();
            }
        }

        private void ProgramTabControl_EndProgramChange(object sender, System.EventArgs e)
        {
            // Acts only when refresh was suspended, so an end event without a matching begin does
            // nothing. Correlation runs before refresh resumes so the forced refresh shows the
            // corrected values.
            if (FittingSubPage.IsRefreshSuspended)
            {
                // In force correlation logic
                this.InForceCorrelationLogic();

                // Resume display refresh
                FittingSubPage.IsRefreshSuspended = false;

                // Force refresh of all displayed data.
                FittingSubPage.RefreshAll("CurrentProgram");

                FittingSubPage.RefreshGainGridCellsRequest();
            }
        }

        /// <summary>
        /// The action is chosen by the selected item's position in the combo; any index without a
        /// case does nothing. At the end REMMain is selected again, so choosing the same item next
        /// time still changes the selection and raises this event.
        /// </summary>
        private void OnRemSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ComboBox cb = sender as ComboBox;
            switch (cb.SelectedIndex)
            {
                case 1: //EarSide.LEFT_EAR:
                    ToggleRemModule(EarSide.LEFT_EAR, FP_AGs.rtAGCtrl, cb.SelectedItem as MenuItem);
                    break;

                case 2: //EarSide.RIGHT_EAR:
                    ToggleRemModule(EarSide.RIGHT_EAR, FP_AGs.ltAGCtrl, cb.SelectedItem as MenuItem);
                    break;

                // Saving REM data happens only when the host is a NoahHost; with any other host
                // nothing happens.
                case 4://save Noah
                    NoahHost noah = _Session.Host as NoahHost;
                    if (noah != null)
                    {
                        noah.SaveRemData();
                    }
                    break;

                case 5://import targets
                    MessageBox.Show("Do you want to recalculate the gain settings? Selecting no will just import the targets information.", "Import Targets", MessageBoxButton.YesNoCancel);
                    break;

                default:
                    //do nothing                
                    break;
            }
            //select back to rem Main
            REMMain.IsSelected = true;
        }

        /// <summary>
        /// Selecting the clicked item in its parent combo raises OnRemSelectionChanged, which
        /// performs the action; the drop-down is then closed.
        /// </summary>
        private void OnREMClick(object sender, RoutedEventArgs e)
        {
            MenuItem mItem = sender as MenuItem;
            ComboBox cb = mItem.Parent as ComboBox;
            cb.SelectedItem = mItem;
            cb.IsDropDownOpen = false;
        }

        #region Right Nav Buttons

        private void ProgramTabControl_AccessoryUpdaterClick(object sender, RoutedEventArgs e)
        {
            _Session.LaunchAccessoryUpdater();
        }

        private void ProgramTabControl_UniteAccessoriesClick(object sender, RoutedEventArgs e)
        {
            SelectNavigationObject(NavigationIDs.WirelessAccessory);
        }

        private void ProgramTabControl_BlueToothSmartDevicesClick(object sender, RoutedEventArgs e)
        {
            SelectNavigationObject(NavigationIDs.WirelessBLE);
        }

        #endregion

        /// <summary>
        /// Refreshes the current tool for both ears only when the sender is a ProgramCouplerTabView
        /// whose frame holds a FittingSubPage; anything else is ignored.
        /// </summary>
        private void OnToolsFrameRefreshHandler(object sender, EventArgs e)
        {
            ProgramCouplerTabView parentProgramTabView = sender as ProgramCouplerTabView;
            if (parentProgramTabView == null || parentProgramTabView.ToolsNavigationFrame == null || parentProgramTabView.ToolsNavigationFrame.Content == null)
            {
                return;
            }
            FittingSubPage currentTool = parentProgramTabView.ToolsNavigationFrame.Content as FittingSubPage;
            if (currentTool == null)
            {
                return;
            }
            currentTool.RefreshSide(EarSide.BOTH_EARS, "ActiveProduct");
        }

        private void AutoREM_Click(object sender, RoutedEventArgs e)
        {
            WinSession.Instance.ExecuteFittingAutoRemWizard();
        }

        #endregion
    }
}
