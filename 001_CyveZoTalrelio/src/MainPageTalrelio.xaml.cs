namespace CyveZo.Talrelio
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Diagnostics;
    using System.Linq;
    using System.Threading;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Controls.Primitives;
    using System.Windows.Data;
    using System.Windows.Input;
    using System.Windows.Navigation;
    using System.Xml.Linq;
    using CyveZo.Fuse.Common;
    using CyveZo.Fuse.Config;
    using CyveZo.Fuse.DeviceAccessLayer;
    using CyveZo.Fuse.Domain;
    using CyveZo.Fuse.Domain.DomainSupport;
    using CyveZo.Fuse.Domain.Interfaces;
    using CyveZo.Fuse.DomainFeature.Interfaces;
    using CyveZo.Fuse.DomainFeatures;
    using CyveZo.Fuse.DomainServices.Assembly;
    using CyveZo.Fuse.FrameWorkController;
    using CyveZo.Fuse.InSitu;
    using CyveZo.Fuse.Support;
    using CyveZo.Fuse.UI.CounselingAudiogram.Views;
    using CyveZo.Fuse.UI.CustomControls;
    using CyveZo.Fuse.UI.CustomWindows.DomainBase;
    using CyveZo.Fuse.UI.FittingControls;
    using CyveZo.Fuse.UI.FittingControls.Views;
    using CyveZo.Fuse.UI.FittingControls.ViewModels;
    using Cyvezo.Fuse.UI.Popups.Views;
    using CyveZo.Fuse.UI.Support;
    using CyveZo.Fuse.Library.StringService;

    /// <summary>
    /// Interaction logic for MainPage.xaml
    /// </summary>
    public partial class MainPage : Page, IDisposable, IMediaPlayerProvider
    {
        #region Localized string IDs
        /// <summary>
        /// These are IDs for the string service, not display text. They are registered below under
        /// the MainPage key.
        /// </summary>
        private static class LocalStrings
        {
            /// <summary>
            /// Pro Counsel
            /// </summary>
            public const string ProCounsel = "3305";

            /// <summary>
            /// "An Update is available...."
            /// </summary>
            public const string UpdatesAvailable = "3613";

            /// <summary>
            /// "Client Fitting Mode"
            /// </summary>
            public const string ClientFittingMode = "6869";

            /// <summary>
            /// The HI is currently connected, but will be re-initialized since its configuration has been modified.
            /// </summary>
            public const string SessionResetWarning = "5453";

            /// <summary>
            /// HI Configuration Changed
            /// </summary>
            public const string SessionResetCaption = "5454";

            /// <summary>
            /// "Experience Level"
            /// </summary>
            public const string PatientExperienceLevel = "3291";

            /// <summary>
            /// The Patient Experience Level is not available with SatisFi.
            /// </summary>
            public const string PatientExperienceLevelNotAvailableWithSatisfy = "8033";

            /// <summary>
            /// If you want to recalculate ear focus setting from your P1 environment, you must first close all the windows that are open in such environment.
            /// </summary>
            public const string RecalculateFocusEar = "2823";

            /// <summary>
            /// Do you want to recalculate the focus ear setting from your P1 BASS environment?
            /// </summary>
            public const string RecalculateFocusEarQuestion = "3743";

            /// <summary>
            /// "Fitlinx 3D"
            /// </summary>
            public const string FitLinx3D = "9790";

            /// <summary>
            /// The HIs are locked. To modify Fitlinx 3D settings, the HIs must be unlocked. To unlock the HIs, select Lock Status in the Advanced Features page and click the lock icon to unlock.
            /// </summary>
            public const string FitLinx3DNotes = "9791";
        }
        #endregion

        #region Constants
        private const string UPDATE_TYPE = "1";
        /// <summary>
        /// This value is both the feature key that selects the wireless checks and the key used to
        /// find the wireless navigation child.
        /// </summary>
        private const string IS_WIRELESS_PRODUCT = "Wireless";
        private const string WEB_CHECK_FOR_UPDATES = "3574";
        private const string WEB_NEXT_CHECK = "3582";
        private const string WEB_AUTO_DOWNLOAD = "3575";
        private const string WEB_UPDATE_FREQUENCY = "3576";
        private const string WEB_ONE_WEEKS = "3577";
        private const string WEB_TWO_WEEKS = "3578";
        private const string WEB_THREE_WEEKS = "3579";
        private const string WEB_FOUR_WEEKS = "3580";
        #endregion //COMPLETED Constants for MainPage class

        #region Instance Variables
        private ISession _SessionReference;
        private readonly IStringServiceManager _StringServiceManager = null;
        private NavigationIDs _PreviousSubPageNavigationID;
        /// <summary>
        /// This is set only while OnSelectionChanged writes the list's selection itself.
        /// </summary>
        private bool _IgnoreSelectionChanged;
        /// <summary>
        /// This holds a letter or function key waiting for a modifier. Key.None means no gesture is
        /// pending.
        /// </summary>
        private Key _firstKey;
        IntPtr HWND_BROADCAST = new IntPtr(0xFFFF);
        private bool _isInitialLoad = true;
        #endregion

        /// <summary>
        /// Initializes a new instance of the MainPage class.
        /// </summary>
        public MainPage(IStringServiceManager strManager)
        {
            if (strManager == null)
            {
                throw new ArgumentNullException("strManager", "String Manager cannot be null");
            }

            this._StringServiceManager = strManager;
            Logger.LogData("Talrelio - MainPage: Begin", false);

            // add the LocalStrings so the MainPage Name space can access them
            this._SessionReference = Session.Instance;
            WinSession.Instance.AddStrings("MainPage", typeof(LocalStrings));

            InitializeComponent();
            this.ProCounselBtn.DataContext = this;
            // The handlers are detached and then attached, so building or re-running this leaves
            // exactly one subscription each. Removing a delegate that is not attached does
            // nothing, and a new delegate instance matches an existing one by target and method.
            this.ToggleEventHandlers(false);
            this.ToggleEventHandlers(true);
            this.DataContextChanged += new DependencyPropertyChangedEventHandler(MainPageDataContextChanged);
            // register this as a media player provider
            this._SessionReference.MediaPlayerManager.RegisterProvider(MediaPlayerIds.Default, this);
            Logger.LogData("Talrelio - MainPage: Complete", false);
       } //COMPLETED MainPage Constructor

        #region Constructor Helpers and OnEvent methods
        /// <summary>
        /// Toggles window event handlers (hooks or removes them).
        /// </summary>
        /// <param name="bAdd">
        /// Bool value indicates wheather to hook or remove event handlers.
        /// </param>
        private void ToggleEventHandlers(bool bAdd)
        {
            if (bAdd)
            {
                this.Loaded += new RoutedEventHandler(MainPage_Loaded);
                this._SessionReference.PropertyChanged += new PropertyChangedEventHandler(this.OnSessionPropertyChanged);
                WinSession.Instance.PropertyChanged += new PropertyChangedEventHandler(this.OnWinSessionProprtyChanged);
                WinSession.Instance.ConnectCompleted += new EventHandler<CyveZo.Fuse.Common.EventArgs<CommunicationStatusMessage>>(Instance_OnConnectCompletedHandler);
                WinSession.Instance.LoadFromHostCompleted += new EventHandler<CyveZo.Fuse.Common.EventArgs<CommunicationStatusMessage>>(OnWinSession_LoadFromHost);
            }
            else
            {
                this.Loaded -= new RoutedEventHandler(MainPage_Loaded);
                this._SessionReference.PropertyChanged -= new PropertyChangedEventHandler(this.OnSessionPropertyChanged);
                WinSession.Instance.PropertyChanged -= new PropertyChangedEventHandler(this.OnWinSessionProprtyChanged);
                WinSession.Instance.ConnectCompleted -= new EventHandler<CyveZo.Fuse.Common.EventArgs<CommunicationStatusMessage>>(Instance_OnConnectCompletedHandler);
                WinSession.Instance.LoadFromHostCompleted -= new EventHandler<CyveZo.Fuse.Common.EventArgs<CommunicationStatusMessage>>(OnWinSession_LoadFromHost);
            }
        }

        private void OnWinSession_LoadFromHost(object sender, Fuse.Common.EventArgs<CommunicationStatusMessage> e)
        {
            // Once the Settings page is gone, we may not have valid Product Preference settings to determine these items to enable.
            // Since we don't know whether the product preference settings will remain, leaving this in place just in case the UI on the
            // Settings page may still be valid in the future.
            if (this.ConnectStat != null)
            {
                this.ConnectStat.InitializeCommunicationDevices();
            }
        }

        /// <summary>
        /// Hook up the data binding actions on the navitation object.
        /// </summary>
        /// <param name="sender">event sender.</param>
        /// <param name="e">event arguments.</param>
        private void MainPageDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Only an TalrelioNavObject context gets the navigation callbacks. Other context values
            // are ignored.
            TalrelioNavObject navObj = e.NewValue as TalrelioNavObject;
            if (navObj != null)
            {
                navObj.BeforeNavigation = BeforeNavigation;
                navObj.OnNavigate = OnNavigate;
            } //END if
        } //COMPLETED MainPageDataContextChanged method


        /// <summary>
        /// Main page loaded event.
        /// </summary>
        /// <param name="sender">event sender.</param>
        /// <param name="e">event arguments</param>
        private void MainPage_Loaded(object sender, RoutedEventArgs e)
        {
            // Loaded can fire each time the page re-enters the visual tree, so the full navigation
            // setup runs only on the first load. Later changes come through the session property
            // handlers. The data log item is re-checked on every load.
            if (this._isInitialLoad)
            {
                this.InitializeNavigation();
                this._isInitialLoad = false;
            }

            this.DataLogNavigationEnable();
        } //COMPLETED MainPage_Loaded method

        /// <summary>
        /// Handles the Unloaded event of the page.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.Windows.RoutedEventArgs"/> instance containing the event data.</param>
        private void OnPageUnloaded(object sender, RoutedEventArgs e)
        {
            // Only the session and connection handlers are detached here. Dispose detaches the
            // full set through ToggleEventHandlers.
            this._SessionReference.PropertyChanged -= new PropertyChangedEventHandler(this.OnSessionPropertyChanged);
            WinSession.Instance.ConnectCompleted -= new EventHandler<CyveZo.Fuse.Common.EventArgs<CommunicationStatusMessage>>(Instance_OnConnectCompletedHandler);
            WinSession.Instance.LoadFromHostCompleted -= new EventHandler<CyveZo.Fuse.Common.EventArgs<CommunicationStatusMessage>>(OnWinSession_LoadFromHost);
        }


        private void spWebUpdateIndicator_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            try
            {
                ConfigMan config = ConfigMan.Instance;
                // The file name starts with a backslash, so BinPath is joined without a separator.
                // For example, a BinPath of X:\bin gives X:\bin\WebUpdater.exe.
                String binDir = config.GetAppPreference("BinPath");
                String fileName = @"\WebUpdater.exe";

                // The updater gets the config file name, followed by the current string service
                // language as a /language= switch.
                String localeOverride = " /language=" + this._StringServiceManager.Language;
                String args = "CyveZo.Fuse.Config.dll.config" + localeOverride;

                Logger.LogData("Starting WebUpdater: " + binDir + fileName + " " + args, false);

                // A launch failure, such as a missing file, throws and is logged below. The
                // started process is not tracked.
                Process proc = Process.Start(binDir + fileName, args);
            }
            catch (Exception err)
            {
                Logger.LogData("Error Launching WebUpdater. " + err.Message, false);
            }
        }

        /// <summary>
        /// Executes the Pro Counsel button action.
        /// </summary>
        /// <param name="sender">Button become the source of the event.</param>
        /// <param name="e">Routed event objects data.</param>
        private void ProCounsel_Click(object sender, RoutedEventArgs e)
        {
            WinSession.Instance.LaunchProCounsel();
        }
        #endregion


        /// <summary>
        /// Handles the connect completed event.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="CyveZo.Fuse.Common.EventArgs<CommunicationStatusMessage>"/> instance containing the event data.</param>
        private void Instance_OnConnectCompletedHandler(object sender, CyveZo.Fuse.Common.EventArgs<CommunicationStatusMessage> e)
        {
            // The app moves to fitting after a connect only when a product is active and no
            // in-situ, autofit or test mode is running. In those cases the current page stays.
            if (this._SessionReference.ActiveProductLeft != null || this._SessionReference.ActiveProductRight != null)
            {
                if ((!InSituManager.InSituInProgress) && (!WinSession.Instance.IsAutofitting) && (!WinSession.Instance.IsTestMode))
                {
                    WinSession.Instance.Navigate(NavigationIDs.Fit);
                }
            }

            // The grid is looked up by name in this page's visual tree. When it is not found, the
            // width update returns at once.
            Grid featureSummaryGrid = WinSession.Instance.FindNamedVisualChild<Grid>(this, "FeatureSummaryGrid");
            SetFeatureSummaryGridViewWidth(featureSummaryGrid);
        }

        /// <summary>
        /// Handles the web content requested in our browser.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="System.Windows.Controls.SelectionChangedEventArgs"/> instance containing the event data.</param>
        private void WebChanged(object sender, SelectionChangedEventArgs e)
        {
            // The list describes the content that should be loaded in the browser. Each item contains a URL member
            // to identify what internet resource should be loaded in the browser. Each item also contains a variable
            // for the container member that points to the navigation window that is being used to display the 
            // resource specified by the URL.
            InternetResource internetResourceRequest = (InternetResource)((ListBox)sender).SelectedItem;
            (internetResourceRequest.Container as NavigationWindow).Close();
            // Each selection closes the item's previous window and opens a fresh one for its URL.
            internetResourceRequest.Container = new NavigationWindow();

            // Load the url associated with the selected item into the navigation window associated with the
            // selected items new container.
            NavigationWindow destinationNavigationWindow = internetResourceRequest.Container as NavigationWindow;
            destinationNavigationWindow.Source = internetResourceRequest.URL;

            // Finally disaply the window to the user.
            destinationNavigationWindow.Show();
        }
        #region NavigationFrame Helper Methods
        /// <summary>
        /// Reset the main page content (Main NavigationFrame).
        /// </summary>
        private void ClearMainPageContent()
        {
            // The order matters here. Gain grid handlers are detached before the gain page is
            // disposed, then the FitPage is disposed, and finally the frame is emptied so the next
            // navigation sees no content.
            if (this.mainFrame.Content != null)
            {
                // Dispose of FitPage resources
                FitPage fp = this.mainFrame.Content as FitPage;
                if (fp != null)
                {
                    // If toolframe is loaded with GainAdjustmentPage, ensure Gridview event subscriptions are removed
                    GainAdjustmentPage gainAdjustmentPage = fp.ProgramTabControl.ToolsNavigationFrame.Content as GainAdjustmentPage;
                    if (gainAdjustmentPage != null)
                    {
                        this.ToggleGainGridEventHandlers(gainAdjustmentPage, false);
                        gainAdjustmentPage.Dispose();
                        gainAdjustmentPage = null;
                    }
                    fp.Dispose();
                    fp = null;
                }
                else
                {
                    // Content that is not a FitPage is disposed only if it implements IDisposable.
                    if (this.mainFrame.Content is IDisposable)
                    {
                        ((IDisposable)this.mainFrame.Content).Dispose();
                    }
                }

                this.mainFrame.Content = null;
            }
        }

        /// <summary>
        /// Hanles the navigation action on the navigation object. It will creat the pages
        /// as needed and also show the popup dialogs when required.
        /// </summary>
        /// <param name="selectedChild">Selected navigation object.</param>
        /// <param name="previousSelectedChild">The previous selected child.</param>
        private void OnNavigate(NavigationObject selectedChild, NavigationObject previousSelectedChild)
        {
            // Items that are not TalrelioNavObjects, and unknown navigation types, are ignored.
            TalrelioNavObject nitem = selectedChild as TalrelioNavObject;
            if (nitem != null)
            {
                switch (nitem.NavigationType)
                {
                    case NavigationType.NavPage:
                        this.HandlePageNavigation(nitem);
                        break;
                    case NavigationType.NavSubPage:
                        this.HandleSubPageNavigation(nitem);
                        break;
                    case NavigationType.NavDialog:
                        this.HandleNavigationPopupDialogs(nitem);
                        break;
                    default:
                        break;
                }
            }
        }

        /// <summary>
        /// Create the Selection sub page content.
        /// </summary>
        /// <param name="navSubPageID">Sub page navigation ID. SelectionPage is using it to load the actual content.</param>
        /// <returns>Sub page content.</returns>
        private object NavigateToSelectionSubPage(NavigationIDs navSubPageID)
        {
            // This returns null when the frame is not a SelectionPage or already shows that
            // subpage. Callers here do not use the result.
            object subPageContent = null;
            SelectionPage selPage = this.mainFrame.Content as SelectionPage;

            if (selPage != null && !selPage.IsSubPageContent(navSubPageID))
            {
                subPageContent = selPage.CreateSubPageContent(navSubPageID);
            }

            return subPageContent;
        }

        /// <summary>
        /// Create the FittingPage subpage content.
        /// </summary>
        /// <param name="navSubPageID">Sub page navigation ID. SelectionPage is using it to load the actual content.</param>
        /// <returns>Sub page content.</returns>
        private object NavigateToFitSubPage(NavigationIDs navSubPageID)
        {
            object subPageContent = null;
            FitPage fitPage = this.mainFrame.Content as FitPage;

            if (fitPage != null && !fitPage.IsSubPageContent(navSubPageID))
            {
                subPageContent = fitPage.CreateSubPageContent(navSubPageID);
            }

            return subPageContent;
        }

        /// <summary>
        /// Handles the view model regenerated.
        /// </summary>
        /// <param name="gainAdjustmentViewModel">The gain adjustment view model.</param>
        private void ToggleGainGridEventHandlers(GainAdjustmentPage gainAdjustmentPage, bool bAdd)
        {
            if (gainAdjustmentPage != null && gainAdjustmentPage.GainAdjustmentPageVM != null)
            {
                var gainAdjustmentViewModel = gainAdjustmentPage.GainAdjustmentPageVM;

                if (bAdd)
                {
                    //Subscribe to gain grid changes only if toolframe is loaded with GainAdjustPage
                    this.AssignHandlersForSelectedFrequencies(gainAdjustmentViewModel.LeftGainGridVM);
                    this.AssignHandlersForSelectedFrequencies(gainAdjustmentViewModel.RightGainGridVM);
                }
                else
                {
                    //Unsubscribe to gain grid changes only if toolframe is loaded with GainAdjustPage
                    this.UnassignHandlersForSelectedFrequencies(gainAdjustmentViewModel.LeftGainGridVM);
                    this.UnassignHandlersForSelectedFrequencies(gainAdjustmentViewModel.RightGainGridVM);
                }

            }
        }

        private void UnassignHandlersForSelectedFrequencies(GainGridViewModel gainGridViewModel)
        {
            var handler = this.GetHandlerForSelectedFrequenciesChange(gainGridViewModel);
            if (handler != null)
            {
                gainGridViewModel.PropertyChanged -= handler;
            }
        }

        private void AssignHandlersForSelectedFrequencies(GainGridViewModel gainGridViewModel)
        {
            var handler = this.GetHandlerForSelectedFrequenciesChange(gainGridViewModel);
            if (handler != null)
            {
                gainGridViewModel.PropertyChanged += handler;
            }
        }

        private PropertyChangedEventHandler GetHandlerForSelectedFrequenciesChange(GainGridViewModel gainGridViewModel)
        {
            PropertyChangedEventHandler handler = null;
            if (gainGridViewModel is null == false)
            {
                // The Right side gets the right handler, and any other side gets the left one. A
                // new delegate still detaches an earlier one because delegates compare by target
                // and method.
                handler = gainGridViewModel.Side == EarSide.RIGHT_EAR
                   ? new PropertyChangedEventHandler(this.RightSelectedFrequenciesAndGainsPropertyChanged)
                   : new PropertyChangedEventHandler(this.LeftSelectedFrequenciesAndGainsPropertyChanged);
            }
            return handler;
        }

        /// <summary>
        /// Helper method to listen to events if a left or right gaingrid pops up on the screen.
        /// </summary>
        /// <param name="gainAdjustmentPage">Page that contains gain grids</param>
        private void HookUpGainGridEvents(GainAdjustmentPage gainAdjustmentPage)
        {
            //Ensure that we are not double subscribing to events. Detach any events subscribed earlier
            this.ToggleGainGridEventHandlers(gainAdjustmentPage, false);
            this.ToggleGainGridEventHandlers(gainAdjustmentPage, true);
        }

        /// <summary>
        /// Subscribe to gain adjustment regenerated events.
        /// </summary>
        /// <param name="gainAdjustmentPage">Page that contains gain grid</param>
        public void SuscribeToGainAdjustmentEvents(GainAdjustmentPage gainAdjustmentPage)
        {
            //GainAdjustmentViewModel is originally NULL when navigating to this page and it is available only when the beep tone test is done.
            this.HookUpGainGridEvents(gainAdjustmentPage);

            //Ensure that we rehook events after the GainAdjustmentViewModel is regenerated.
            this.ToggleGainGridViewModelRegeneratedHandler(gainAdjustmentPage, false);
            this.ToggleGainGridViewModelRegeneratedHandler(gainAdjustmentPage, true);
        }


        /// <summary>
        /// Helper method to get the GainAdjustmentPage if it is loaded in the Right pane on the fitting screen.
        /// </summary>
        /// <returns>GainAdjustmentPage if it is loaded</returns>
        private GainAdjustmentPage GetGainAdjustmentPage()
        {
            var fitPage = this.mainFrame.Content as FitPage;
            GainAdjustmentPage result = null;

            if (fitPage != null && fitPage.ProgramTabControl != null && fitPage.ProgramTabControl.ToolsNavigationFrame != null)
            {
                result = fitPage.ProgramTabControl.ToolsNavigationFrame.Content as GainAdjustmentPage;
            }
            return result;
        }

        /// <summary>
        /// Helper method to unsubscribe from any events related to gaingrid values or subscribing to changes to those events.
        /// </summary>
        private void UnsuscribeToGainAdjusmentEvents()
        {
            this.ToggleGainGridViewModelRegeneratedHandler(this.GetGainAdjustmentPage(), false);
        }

        private void ToggleGainGridViewModelRegeneratedHandler(GainAdjustmentPage gainAdjustmentPage, bool hookEventHandler)
        {
            if (gainAdjustmentPage != null && gainAdjustmentPage.GainAdjustmentPageVM != null)
            {
                if (hookEventHandler)
                {
                    gainAdjustmentPage.GainAdjustmentPageVM.GainGridViewModelsRegenerated += this.OnGainGridViewModelsRegenerated;
                }
                else
                {
                    gainAdjustmentPage.GainAdjustmentPageVM.GainGridViewModelsRegenerated -= this.OnGainGridViewModelsRegenerated;
                }
            }
        }


        private void OnGainGridViewModelsRegenerated(GainAdjustmentViewModel gainAdjustmentViewModel)
        {
            if (gainAdjustmentViewModel != null)
            {
                //GainAdjustmentViewModel is regenerated. Rehook the events to ensure that we remove any handlers to events of stale values.
                UnassignHandlersForSelectedFrequencies(gainAdjustmentViewModel.LeftGainGridVM);
                AssignHandlersForSelectedFrequencies(gainAdjustmentViewModel.LeftGainGridVM);
                UnassignHandlersForSelectedFrequencies(gainAdjustmentViewModel.RightGainGridVM);
                AssignHandlersForSelectedFrequencies(gainAdjustmentViewModel.RightGainGridVM);
            }
        }

        /// <summary>
        /// Handles the navigation request for pages.
        /// </summary>
        private void HandleSubPageNavigation(NavigationObject navObjectNavigation)
        {
            // Create and navigate to the requested subpage.
            if (navObjectNavigation != null)
            {
                // This is recorded for every subpage request, including ones that do nothing. The
                // popup handler reselects this ID after its dialog closes.
                this._PreviousSubPageNavigationID = navObjectNavigation.NavigationID;
                switch (navObjectNavigation.NavigationID)
                {
                    case NavigationIDs.Speech:
                    case NavigationIDs.CouncelingAudiogram:
                    case NavigationIDs.Insitu:
                    case NavigationIDs.CouncelingHLSIM:
                    case NavigationIDs.WirelessPairing:
                    case NavigationIDs.ChangeWirelessPairStatus:
                    case NavigationIDs.CyveZoLinkiPhone:
                        {
                            // these nav items currently are never selected so they should never invoke a subpage navigation request.
                            break;
                        }
                    case NavigationIDs.SpeechMapsPage:
                    case NavigationIDs.VolumeCtrlPage:
                    case NavigationIDs.ControlPanel:
                    case NavigationIDs.PatientWris:
                    case NavigationIDs.TSG:
                        {
                            this.NavigateToFitSubPage(navObjectNavigation.NavigationID);
                            break;
                        }
                    case NavigationIDs.Settings:
                    case NavigationIDs.WirelessBroadcast:
                    case NavigationIDs.MidTestPage:
                        {
                            this.NavigateToSelectionSubPage(navObjectNavigation.NavigationID);
                            break;
                        }
                    default:
                        break;
                }
            }
        }

        /// <summary>
        /// Determines if the current content on the main frame is the requested sub page content.
        /// </summary>
        /// <param name="subPageId">Sub page navigation ID.</param>
        /// <returns>true if the page will be navigated to.</returns>
        private bool IsSubPageContent(NavigationIDs subPageId)
        {
            bool bRet = false;

            // This returns false when the frame is empty or the ID is not one of the four top
            // pages.
            if (this.mainFrame != null && this.mainFrame.Content != null)
            {
                switch (subPageId)
                {
                    case NavigationIDs.Start:
                        bRet = this.mainFrame.Content is StartPage;
                        break;
                    case NavigationIDs.Select:
                        bRet = this.mainFrame.Content is SelectionPage;
                        break;
                    case NavigationIDs.Fit:
                        bRet = this.mainFrame.Content is FitPage;
                        break;
                    case NavigationIDs.Summary:
                        bRet = this.mainFrame.Content is SummaryPage;
                        break;
                    default:
                        // Do nothing
                        break;
                }
            }

            return bRet;
        }

        /// <summary>
        /// Handles the navigation request for pages.
        /// </summary>
        private void HandlePageNavigation(NavigationObject navObjectNavigation)
        {
            object page = null;

            // No new page is built when the frame already shows the requested top page. IDs other
            // than the four top pages get no page, and SetNavigationContent ignores null.
            if (navObjectNavigation != null && !IsSubPageContent(navObjectNavigation.NavigationID))
            {
                switch (navObjectNavigation.NavigationID)
                {
                    case NavigationIDs.Start:
                        page = new StartPage(this._StringServiceManager);
                        break;
                    case NavigationIDs.Select:
                        page = new SelectionPage(this._StringServiceManager);
                        break;
                    case NavigationIDs.Fit:
                        page = new FitPage(this._StringServiceManager);
                        break;
                    case NavigationIDs.Summary:
                        page = new SummaryPage(this._StringServiceManager);
                        break;
                    default:
                        break;
                }

                this.SetNavigationContent(page);
            }
        }

        /// <summary>
        /// Sets the navigation content on the main frame.
        /// </summary>
        /// <param name="content"></param>
        public void SetNavigationContent(object content)
        {
            if (this.mainFrame != null && content != null)
            {
                // Content is replaced only when the frame is empty or holds a different type. A
                // request for the type already shown keeps the current instance.
                if (mainFrame.Content == null || ((mainFrame.Content != null) && (mainFrame.Content.GetType() != content.GetType())))
                {
                    // Clearing first disposes the old page and its gain grid subscriptions before
                    // the new page is loaded.
                    this.ClearMainPageContent();
                    this.mainFrame.Navigate(content);
                }
            }
        }

        /// <summary>
        /// Handles popup dialog navigation.
        /// </summary>
        /// <param name="navObjectNavigation">Navigation object that has a popup dialog associated with it.</param>
        private void HandleNavigationPopupDialogs(NavigationObject navItem)
        {
            if (navItem != null)
            {
                // This flag is set inside the DFS popup and acted on in the finally block below.
                bool showDfsDialog = false;
                try
                {
                    // create and show the requested dialog. Once complete navigate back to the previously selected nav item.
                    switch (navItem.NavigationID)
                    {
                        case NavigationIDs.Speech:
                            {
                                SpeechTestResults speechTestResults = new SpeechTestResults(this._SessionReference, this._StringServiceManager, false);
                                speechTestResults.ShowDialog();

                                // DialogResult is a nullable bool. Only an explicit true leads on
                                // to the focus-ear recalculation prompt.
                                if (speechTestResults.DialogResult != null && (bool)speechTestResults.DialogResult)
                                {
                                    this.CalculateBassIfApplicable();
                                }

                                break;
                            }
                        case NavigationIDs.WirelessPairing:
                        case NavigationIDs.ChangeWirelessPairStatus:
                            {
                                ShowWirelessWizardNavigation(navItem.NavigationID);
                                break;
                            }
                        case NavigationIDs.CyveZoLinkiPhone:
                            using (PopupDialog popup = new PopupDialog(this._SessionReference, this._StringServiceManager, PopupDialogs.DFS))
                            {
                                // With the main window as owner, the popup stays above it.
                                popup.Owner = Application.Current.MainWindow;

                                popup.ShowDialog();

                                if (popup.PopUpDialogResult == PopUpDialogResults.ReturntoSmartFit)
                                {
                                    showDfsDialog = true;
                                }
                            } //END using
                            break;
                        case NavigationIDs.DataLogging:
                            {
                                // create and show dialog window
                                using (ADLWindow adlWindow = new ADLWindow())
                                {
                                    adlWindow.ShowDialog();
                                }

                                break;
                            }
                        case NavigationIDs.CouncelingAudiogram:
                            {
                                CounselingAudiogramDialog ageram = new CounselingAudiogramDialog();
                                if (ageram != null)
                                {
                                    ageram.Owner = Application.Current.MainWindow;

                                    ageram.ShowDialog();
                                }

                                break;
                            }
                        case NavigationIDs.CouncelingHLSIM:
                            {
                                using (HLSimWin HLSim_win = new HLSimWin(this._StringServiceManager))
                                {
                                    HLSim_win.ShowDialog();
                                }
                                break;
                            }
                        case NavigationIDs.Insitu:
                            {
                                HandleInsituNavigation();
                                break;
                            }
                        case NavigationIDs.Satisfy:
                            {
                                // The show dialog will load the SatisFi DLL 
                                WinSession.Instance.ShowSatisfyDialog();
                                break;
                            }
                        case NavigationIDs.Volume:
                            {
                                using (ServiceFactoryBasicImpl serviceFactory = new ServiceFactoryBasicImpl(this._SessionReference, null))
                                {
                                    // The beeps window is disposed before the service factory,
                                    // because the using blocks are nested.
                                    using (BeepsWindow beepsWindow = new BeepsWindow(this._SessionReference, ConfigMan.Instance, serviceFactory))
                                    {
                                        beepsWindow.ShowDialog();
                                    }
                                }

                                break;
                            }
                    }
                }
                finally
                {
                    // If a dialog was invoked from navigating to a non-real ui nav object like insitu, ensure that the non-real ui nav object
                    // becomes unselected once the dialog has finished (and returned the code here).

                    if (navItem.Parent != null && navItem.Parent.SelectedChild == navItem)
                    {
                        navItem.Parent.SelectedChild = null;
                        navItem.Parent.Children.SelectNavigationObject(this._PreviousSubPageNavigationID);
                    }

                    // The calibration is posted from the finally block, so it runs after the
                    // navigation selection has been restored.
                    if (showDfsDialog)
                    {
                        this.ShowDfsDialogInSyncContext();
                    }
                }
            }
        }

        private void ShowWirelessWizardNavigation(NavigationIDs currentNav)
        {
            using (WirelessWizardWin wirelessWizardWindow = new WirelessWizardWin(WinSession.Instance.FrameWorkControllerInstance))
            {
                wirelessWizardWindow.TabName = currentNav == NavigationIDs.WirelessPairing ? WirelessNavigation.Accessories : WirelessNavigation.BluetoothSmartDevices;
                wirelessWizardWindow.ShowDialog();
            }
        }

        private void CalculateBassIfApplicable()
        {
            // B4.6.3 Bass we are getting values from P1 bass environment, and when user open a new patient, calculated bass is setting to 0,  need to refactor calculations from P1 bass environment.
            if (this._SessionReference.BassController.IsP1EnvironmentSetToBass2())
            {
                ObjectName title = this._StringServiceManager.GetString(LocalStrings.RecalculateFocusEarQuestion);
                ObjectName message = this._StringServiceManager.GetString(LocalStrings.RecalculateFocusEar);

                // The BASS recalculation runs only when the P1 environment is BASS2 and the user
                // answers Yes.
                if (MessageBoxDialog.ShowGeneralMessage(title, message, MessageBoxButtonOptions.Yes | MessageBoxButtonOptions.No, DialogImages.Information) == MessageBoxButtonOptions.Yes)
                {
                    this._SessionReference.BassController.CalculateBassFromUI(false);
                }
            }
        }

        private void ShowDfsDialogInSyncContext()
        {
            // The context is captured on the calling thread. Post queues the calibration to run
            // after this call returns.
            var syncContext = SynchronizationContext.Current;
            SendOrPostCallback showDfsDialogCallback = new SendOrPostCallback((o) =>
                {
                    WinSession.Instance.PerformCalibration();
                });
            syncContext.Post(showDfsDialogCallback, null);
        }

        private bool HandleInsituNavigation()
        {
            // A request while in-situ is already running, or without connected devices, returns
            // false and shows no dialog. The no-devices case warns first.
            if (InSituManager.InSituInProgress)
            {
                return false;
            }

            if (!InSituManager.DevicesAreConnected())
            {
                InSituManager.WarnNotConnected();
                return false;
            }

            // The flag covers the dialog and all follow-up work. While it is set, a completed
            // connect does not move to the fitting page, and a second in-situ request returns
            // false.
            InSituManager.InSituInProgress = true;

            //create and show dialog window
            using (InSituDialog dialog = new InSituDialog(this._StringServiceManager))
            {
                dialog.ShowDialog();

                try
                {
                    // The saved curves are read once after the dialog closes. They feed the
                    // cleaning and masking checks and the save below.
                    SysCurve leftAC = dialog.LeftSavedACCurve;
                    SysCurve rightAC = dialog.RightSavedACCurve;
                    SysCurve leftUCL = dialog.LeftSavedUCLCurve;
                    SysCurve rightUCL = dialog.RightSavedUCLCurve;

                    // The wait cursor stays for the length of ReStartPrograms and is restored when
                    // the override is disposed.
                    using (new OverrideCursor(Cursors.Wait))
                    {
                        InSituManager.ReStartPrograms();
                    }

                    if (dialog.SaveRequested)
                    {
                        // The order is cleaning message, then masking message, then saving the
                        // curves. All three happen only when a save was requested.
                        if (InSituManager.DevicesNeedCleaning(rightAC, leftAC, rightUCL, leftUCL))
                        {
                            InSituManager.ShowCleaningMessage();
                        }

                        // The masking message is skipped when the dialog was forced closed.
                        if (!dialog.WasForcedClosed && InSituManager.IsMaskingNeeded(leftAC, rightAC))
                        {
                            InSituManager.ShowMaskingMessage();
                        }

                        InSituManager.SaveInSituCurves(leftAC, rightAC, leftUCL, rightUCL);
                    }

                    if (dialog.ReConnectRequested)
                    {
                        WinSession.Instance.PromptForReconnect();
                    }

                    if (dialog.ApplyToFittingRequested)
                    {
                        InSituManager.ApplyToFitting();
                    }

                    if (dialog.AutoFitRequested)
                    {
                        var syncContext = SynchronizationContext.Current;
                        SendOrPostCallback expressFitCallback = delegate
                        {
                            // We are being called back through the main dispatcher, so make sure the active page content is
                            // the simulator before trying to access its ExpressFit method.
                            WinSession.Instance.Navigate(NavigationIDs.Start);
                            WinSession.Instance.PerformExpressFit(true);
                        };
                        // Posting runs the express fit only after this handler and the dialog's
                        // using block have finished.
                        syncContext.Post(expressFitCallback, null);
                    }

                    if (dialog.InitialFitRequested)
                    {
                        // One value chooses both which refit warnings are shown and which side
                        // gets the initial fit.
                        EarSide sideToPerformInitialFit = dialog.SideToShowWarning;

                        bool showLeftWarning = sideToPerformInitialFit.ContainsSide(EarSide.LEFT_EAR);
                        bool showRightWarning = sideToPerformInitialFit.ContainsSide(EarSide.RIGHT_EAR);

                        // The refit message is shown before the initial fit is posted. Note the
                        // argument order here is right, then left.
                        dialog.ShowRefitMessage(showRightWarning, showLeftWarning);

                        var syncContext = SynchronizationContext.Current;
                        SendOrPostCallback poseInitialFitCallback = delegate
                        {
                            WinSession.Instance.PerformInitialFit(sideToPerformInitialFit);
                        };
                        syncContext.Post(poseInitialFitCallback, null);
                    }
                }
                finally
                {
                    // The flag is cleared even if the follow-up work throws.
                    InSituManager.InSituInProgress = false;
                }

                // True means the dialog was shown. The popup navigation handler ignores this
                // value.
                return true;
            }
        }

        /// <summary>
        /// Confirmation before navigating away from hearing instruments.
        /// </summary>
        /// <param name="sender">Event sender, optional parameter.</param>
        /// <param name="e">Before navigation event</param>
        private void BeforeNavigation(NavigationObject sender, BeforeNavigationEventArgs e)
        {
            // Navigation is allowed unless one of the checks below cancels it. A missing target or
            // navigation root leaves it allowed.
            e.Cancel = false;
            if (e.Target == null)
            {
                return;
            }

            NavigationIDs targetID = e.Target.NavigationID;
            NavigationObject rootObject = WinSession.Instance.NavigationRoot;

            if (rootObject == null)
            {
                return;
            }

            NavigationObject currentChild = rootObject.SelectedChild;

            // When the user clicks on a new naigation item on the left (when the navigation choosen is the hearing instruments page)
            // attempt to resolve required product information before proceeding.
            if (currentChild != null && currentChild.NavigationID == NavigationIDs.Select && WinSession.Instance.SelectedProductLeft == null && WinSession.Instance.SelectedProductRight == null)
            {
                if (this._SessionReference.ActiveProductLeft != null || this._SessionReference.ActiveProductRight != null)
                {
                    MessageBoxButtonOptions result = MessageBoxDialog.ShowGeneralMessage(
                        this._StringServiceManager.GetString(LocalStrings.SessionResetWarning),
                        this._StringServiceManager.GetString(LocalStrings.SessionResetCaption),
                        MessageBoxButtonOptions.Yes | MessageBoxButtonOptions.No,
                        DialogImages.Question);

                    if (result == MessageBoxButtonOptions.Yes)
                    {
                        // Yes cancels this navigation, clears the active products and then returns
                        // the selection to the start page.
                        e.Cancel = true;

                        WinSession.Instance.ClearActiveProducts();

                        // We are in a different thread. We need to callback to the original thread in order to access visual elements.
                        var syncContext = SynchronizationContext.Current;
                        SendOrPostCallback resetSelectionCallback = delegate
                        {
                            NavigationObject navSelection = rootObject.Children.FindNavigationObject(NavigationIDs.Start);

                            if (navSelection != null && navSelection.Parent != null)
                            {
                                navSelection.Parent.Children.SelectNavigationObject(navSelection.NavigationID);
                            }
                        };
                        syncContext.Post(resetSelectionCallback, null);

                        return;
                    }
                    else if (result == MessageBoxButtonOptions.No)
                    {
                        // No keeps the active products and syncs the selected products for both
                        // ears. The return skips the fitting and summary checks below.
                        WinSession.Instance.SyncSelectedProducts(EarSide.BOTH_EARS);
                        return;
                    }
                }
            }

            // ##### Important ##### 
            // When we are using simulate instruments on the hearing instr pages to go to fitting, we want to check if the env was changed and then simulate.
            if (targetID == NavigationIDs.Fit || targetID == NavigationIDs.Summary)
            {
                // Apply any changes to the "Patient Experience level" that has changed or hasn't been simulated. This only needs to be called when the
                // user is being navigated to the fitting or summary pages and always call this first before any other code inside this if() block.
                if (currentChild != null)
                {
                    if (currentChild.NavigationID == NavigationIDs.Select || currentChild.NavigationID == NavigationIDs.Start)
                    {
                        WinSession.Instance.CheckAndApplyFrequentEnvironmentsChanges();
                        
                        // Navigation is held back while simulation is needed. When no async
                        // operation is running, the simulation runs here and navigation is
                        // allowed. While one is running, the navigation stays cancelled.
                        e.Cancel = WinSession.Instance.NeedsToSimulate();
                        if (e.Cancel && !AsyncManager.IsRunning)
                        {
                            WinSession.Instance.DoSimulate();

                            WinSession.Instance.SetSelectedProducts();
                            e.Cancel = false;
                        }
                    }
                }

                // Fitting and summary are never reached without an active product on at least one
                // side, even after simulation.
                if (this._SessionReference.ActiveProductRight == null && this._SessionReference.ActiveProductLeft == null)
                {
                    e.Cancel = true;
                } //END if

                if (e.Cancel)
                {
                    // We are in a different thread. We need to callback to the original thread in order to access visual elements.
                    var syncContext = SynchronizationContext.Current;
                    SendOrPostCallback resetSelectionCallback = delegate
                    {
                        NavigationObject navSelection = rootObject.Children.FindNavigationObject(NavigationIDs.Start);

                        // After a cancel, the current top item is reselected. Start page is the
                        // fallback when there is no current item or it already is the start page.
                        if (currentChild != null && currentChild.NavigationID != NavigationIDs.Start)
                        {
                            navSelection = rootObject.Children.FindNavigationObject(currentChild.NavigationID);
                        }

                        if (navSelection != null && navSelection.Parent != null && navSelection.Parent.Children != null)
                        {
                            navSelection.Parent.Children.SelectNavigationObject(navSelection.ID);
                        }
                    };
                    syncContext.Post(resetSelectionCallback, null);
                } //END if
            } //END if

            return;
        }

        private void OnPatientSourceUpdated(object sender, DataTransferEventArgs e)
        {
            // Any change of the experience level through the combo box moves to the fitting page.
            WinSession.Instance.Navigate(NavigationIDs.Fit);

            // go to the navigation menu as we seem to always navigate to fitting screen if the nav menu is set to hearing instruments
        }

        private void DoSimulateInstruments()
        {
            WinSession.Instance.DoSimulate();
        }

        /// <summary>
        /// Hanle the navigation menu.
        /// </summary>
        /// <param name="sender">Event sender.</param>
        /// <param name="e">Selection changed event.</param>
        private void TopNavigationChanged(object sender, SelectionChangedEventArgs e)
        {
            ListBox listBox = sender as ListBox;
            if (listBox != null && (TalrelioNavObject)listBox.SelectedItem != null)
            {
                TalrelioNavObject navObj = (TalrelioNavObject)listBox.SelectedItem;
                // The logo shows only on the start page.
                this.imgLogo.Visibility = navObj.NavigationID == NavigationIDs.Start ? Visibility.Visible : Visibility.Collapsed;
                if (navObj.NavigationID == NavigationIDs.Fit)
                {
                    // Choosing the fitting tab always triggers a simulation first.
                    this.DoSimulateInstruments();
                }
                else if (navObj.NavigationID == NavigationIDs.Select)
                {
                    // Choosing the selection page always resets its sub-selection to Settings
                    // inside its first Group child.
                    navObj.SelectedChild = navObj.Children.FindNavigationObject(NavigationType.NavData);
                    navObj.SelectedChild.SelectedChild = navObj.SelectedChild.Children.FindNavigationObject(NavigationIDs.Settings);
                }
            }
        }

        /// <summary>
        /// Occurs when [feature summary grid size changed].
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="System.Windows.SizeChangedEventArgs"/> instance containing the event data.</param>
        private void OnFeatureSummaryGridSizeChanged(object sender, SizeChangedEventArgs e)
        {
            SetFeatureSummaryGridViewWidth(sender as Grid);
        }

        private void OnFeatureClick(object sender, MouseButtonEventArgs e)
        {
            var evnt = sender as ListViewItem;
            if (evnt is null)
            {
                return;
            }

            var winSession = WinSession.Instance;
            var navigationRoot = winSession.NavigationRoot;
            if (navigationRoot is null)
            {
                return;
            }

            var featureselected = evnt.DataContext as CombinedFeature;
            // The advanced features item is found by its string key. Selecting it performs the
            // navigation before its page is read below.
            var advancedfeaturePage = navigationRoot.Children.FindNavigationObject("AdvancedFeatures") as TalrelioNavObject;
            if (advancedfeaturePage != null)
            {
                advancedfeaturePage.Parent.Children.SelectNavigationObject(advancedfeaturePage.ID);
                var destPage = advancedfeaturePage.Destination as AdvancedFeaturePage;
                var advancedFeatureViewModel = destPage.ParentView.DataContext as AdvancedFeaturePageViewModel;
                if (advancedFeatureViewModel != null)
                {
                    // The feature is matched to the side-by-side list by ID.
                    var target = advancedFeatureViewModel.SideBySideFeatures.FirstOrDefault(featureVM => featureVM.ID == featureselected.ID);
                    if (target != null)
                    {
                        destPage.ParentView.SelectedItem = target;
                    }
                }

                // PBI 108176: CyveZo Smart Fit: A blue line should be displayed around the current feature after navigating to it from the Fit summary screen on the 'Additional Features' page.
                // To ensure focus on Navigating to 
                destPage.ParentView.Focus();
                destPage.Focus();
            }

            // The clicked summary row is deselected after the jump.
            evnt.IsSelected = false;
            return;
        }

        /// <summary>
        /// Hanle the selection in the left (second) navigation menu.
        /// </summary>
        /// <param name="sender">ListBox that is the event sender.</param>
        /// <param name="e">Selection changed even arguments.</param>
        private void OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // This guard stops the programmatic reselection below from re-entering this handler.
            if (!this._IgnoreSelectionChanged)
            {
                ListBox liveBox = sender as ListBox;
                NavigationObject navTop = liveBox.DataContext as NavigationObject;
                // The list binds SelectedItem one way. A mismatch means the list moved away from
                // the model, and the else branch puts it back.
                if (navTop.SelectedChild == liveBox.SelectedItem)
                {
                    if (navTop.SelectedChild != null)
                    {
                        NavigationObject naveObj = null;
                        if (e.AddedItems.Count > 0)
                        {
                            naveObj = e.AddedItems[0] as NavigationObject;
                        }

                        if (naveObj != null)
                        {
                            if (naveObj.NavigationType == NavigationType.NavDialog)
                            {
                                // Dialog entries are shown directly, not selected. The last
                                // selected item is then removed so the entry does not stay
                                // highlighted.
                                this.OnNavigate(naveObj, (NavigationObject)navTop.SelectedChild);
                                liveBox.SelectedItems.RemoveAt(liveBox.SelectedItems.Count - 1);
                            }
                            else
                            {
                                // Other items are selected by ID through the parent's Children,
                                // which drives the navigation.
                                navTop.Parent.Children.SelectNavigationObject(naveObj.ID);
                            }
                        }
                        else
                        {
                            navTop.Parent.Children.SelectNavigationObject(((NavigationObject)navTop.SelectedChild).ID);
                        }
                    }
                    else if (e.RemovedItems.Count > 0)
                    {
                        // When the model has no selected child, the item just deselected is
                        // restored in the list.
                        liveBox.SelectedItem = e.RemovedItems[0];
                    }
                }
                else
                {
                    this._IgnoreSelectionChanged = true;
                    liveBox.SelectedItem = navTop.SelectedChild;
                    this._IgnoreSelectionChanged = false;
                }
            }
        }

        /// <summary>
        /// Since this is a pure presentation page, we are disabling Keyboard events by
        /// setting Handled property on the event to true.
        /// </summary>
        /// <param name="sender">The sender of the event.</param>
        /// <param name="e">The event object for KeyEvent.</param>
        private void OnKeyDown(object sender, KeyEventArgs e)
        {
            // Every key in the tools list is marked handled, so keyboard input never moves its
            // selection.
            e.Handled = true;
        }
        #endregion

        #region Property on Session object has changed event handler
        private void OnWinSessionProprtyChanged(object sender, PropertyChangedEventArgs e)
        {
            // A change in either selected product rebuilds the navigation visibility.
            if (e.PropertyName == "SelectedProductLeft" || e.PropertyName == "SelectedProductRight")
            {
                this.InitializeNavigation();
            }
        }

        /// <summary>
        /// Event handler for the when the active product has been changed.
        /// </summary>
        /// <param name="sender">The sender of the event.</param>
        /// <param name="e">The event object for the object properties changed event.</param>
        private void OnSessionPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Changes to an active product, or to either dirty flag, rebuild the navigation
            // visibility.
            if (e.PropertyName == "ActiveProductLeft" || e.PropertyName == "ActiveProductRight" || e.PropertyName == "IsHostDirty" || e.PropertyName == "IsHIDirty")
            {
                this.InitializeNavigation();
            }
        }

        /// <summary>
        /// Initialize the navigation menu. This will determine whether the parts of
        /// the naviation items should be displayed on the screen.
        /// </summary>
        private void InitializeNavigation()
        {
            // Fitting and summary can be reached when a product is active or selected on either
            // side.
            this.UpdateCanNavigateTo(NavigationIDs.Fit, this.HasProduct());
            this.UpdateCanNavigateTo(NavigationIDs.Summary, this.HasProduct());

            this.DeFeatureNavObject("VolumeControl", NavigationIDs.Volume, NavigationIDs.Fit);
            // The -1 ID tells SetNavObjectVisibility to find the child by the Wireless key instead
            // of by ID. This is done under both the fitting and the selection page.
            this.DeFeatureNavObject(IS_WIRELESS_PRODUCT, (NavigationIDs)(-1), NavigationIDs.Fit);
            this.DeFeatureNavObject(IS_WIRELESS_PRODUCT, (NavigationIDs)(-1), NavigationIDs.Select);
            this.DeFeatureSatisfyIfNeeded();

            this.DeFeatureTsgIfNeeded();
            this.DeFeatureNavObject("EVFT.Mode", NavigationIDs.ControlPanel, NavigationIDs.Fit);
            this.DataLogNavigationEnable();
        }

        /// <summary>
        /// Update double click capabilities when searching for hearing instruments are completed..
        /// </summary>
        /// <param name="id">ID of the navigation object being updated.</param>
        /// <param name="state">Can double click or not.</param>
        private void UpdateCanNavigateTo(NavigationIDs id, bool state)
        {
            NavigationObject nav = null;
            // The lookup runs only when a navigation root with children exists. Otherwise nothing
            // changes.
            if (WinSession.Instance != null && WinSession.Instance.NavigationRoot != null && WinSession.Instance.NavigationRoot.Children != null && WinSession.Instance.NavigationRoot.Children.Count() > 0)
            {
                nav = WinSession.Instance.NavigationRoot.Children.FindNavigationObject(id);
            }

            if (nav != null)
            {
                nav.CanNavigateTo = state;
            }
        }
        #endregion

        #region Helper Methods for Property Changed Event Handler
        private void OnNavigateBackToEditableExperience(object sender, MouseButtonEventArgs e)
        {
            WinSession.Instance.Navigate(NavigationIDs.Start);
        }

        /// <summary>
        /// Determines whether there is an active product or a selected product.
        /// </summary>
        /// <returns>True if there is at least one product.</returns>
        private bool HasProduct()
        {
            return this._SessionReference.ActiveProductLeft != null
                || this._SessionReference.ActiveProductRight != null
                || WinSession.Instance.SelectedProductLeft != null
                || WinSession.Instance.SelectedProductRight != null;
        }

        private void OnDragStart(object sender, MouseButtonEventArgs e)
        {
            // The list is refreshed before each drag starts.
            this.ItemsList.Items.Refresh();

            FrameworkElement draggedItem = sender as FrameworkElement;
            if (draggedItem == null)
            {
                return;
            }

            object draggedItemReel = draggedItem.DataContext;
            if (draggedItemReel == null)
            {
                return;
            }

            // The dragged data is the item's DataContext, the same object OnDrop finds in the
            // parent's Children.
            DragDrop.DoDragDrop(draggedItem, draggedItemReel, DragDropEffects.Move);
        }

        private void OnDragEnter(object sender, DragEventArgs e)
        {
            FrameworkElement targListItem = sender as FrameworkElement;
            if (targListItem == null)
            {
                return;
            }

            // Only the first data format is read. A drop is allowed only when that data is already
            // an item of this list, so drags from elsewhere are refused.
            string[] formats = e.Data.GetFormats();
            object dropedValue = e.Data.GetData(formats[0]);

            targListItem.AllowDrop = this.ItemsList.Items.Contains(dropedValue);
        }

        private void OnDrop(object sender, DragEventArgs e)
        {
            // Find location of source and target items and insert the source item before the target item.
            try
            {
                // Both indexes come from the same Children list, and the target index is read
                // before the source is removed. For example, with [A, B, C, D], dragging D onto B
                // gives target index 1, then [A, B, C], then [A, D, B, C]. Dragging A onto C gives
                // target index 2, then [B, C, D], then [B, C, A, D], so an item moved forward
                // lands after its target.
                NavigationObject targetItem = (sender as FrameworkElement).DataContext as NavigationObject;

                string[] formats = e.Data.GetFormats();
                NavigationObject sourceItem = e.Data.GetData(formats[0]) as NavigationObject;

                NavigationObject parent = targetItem.Parent;
                int targetIndex = parent.Children.IndexOf(targetItem);

                parent.Children.Remove(sourceItem);
                // Any exception is swallowed, so a failed drop raises no error.
                parent.Children.Insert(targetIndex, sourceItem);
            }
            catch { }
        }

        /// <summary>
        /// Marks the click as handled when a user guide video is selected.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void VideoListMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            ListBox liveBox = sender as ListBox;
            // A click on a user guide video is marked handled and goes no further.
            if (liveBox != null && liveBox.SelectedItem is UserGuideVideo)
            {
                e.Handled = true;
            }
        }

        private void VideoListLoaded(object sender, RoutedEventArgs e)
        {
            ListBox liveBox = sender as ListBox;
            if (liveBox != null)
            {
                NavigationObject navTop = liveBox.DataContext as NavigationObject;
                if (navTop != null)
                {
                    var view = System.Windows.Data.CollectionViewSource.GetDefaultView(navTop.Children);
                    if (view != null)
                    {
                        // The video list first shows only its first three children.
                        SetFilterCount(view, 3);
                    }
                }
            }
        }

        private void VideoSubGroupClick(object sender, RoutedEventArgs e)
        {
            ToggleButton chkbutton = sender as ToggleButton;
            if (chkbutton != null)
            {
                NavigationObject navTop = chkbutton.DataContext as NavigationObject;
                if (navTop != null)
                {
                    var view = System.Windows.Data.CollectionViewSource.GetDefaultView(navTop.Children);
                    if (view != null)
                    {
                        // When the toggle is checked, the filter is removed and all videos show.
                        // When it is unchecked, the list goes back to three.
                        if (chkbutton.IsChecked.GetValueOrDefault())
                        {
                            view.Filter = null;
                        }
                        else
                        {
                            SetFilterCount(view, 3);
                        }
                    }
                }
            }
        }

        private void SetFilterCount(ICollectionView view, int count)
        {
            if (view != null)
            {
                view.Filter = new Predicate<object>(
                    (o) =>
                    {
                        bool include = true;

                        // An item is kept only if its position in its parent's Children is below
                        // count. With count 3, positions 0, 1 and 2 show and position 3 onward is
                        // hidden. Items that are not NavigationObjects, or have no parent, are
                        // always shown. The position is taken from the parent's list, not from the
                        // filtered view.
                        if (o is NavigationObject && ((NavigationObject)o).Parent != null && ((NavigationObject)o).Parent.Children.IndexOf((NavigationObject)o) > count - 1)
                        {
                            include = false;
                        }

                        return include;
                    });
            }
        }

        /// <summary>
        /// Left Selected Frequencies and Gains for Properties changed.
        /// </summary>
        /// <param name="sender">The GainGridViewModel</param>
        /// <param name="e">Event Handler</param>
        private void LeftSelectedFrequenciesAndGainsPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // All three properties refresh the frequency highlight. A change to Gain also reloads
            // the gain, output and TSG charts. A change to IsInSatisfyCurrentMode also pushes the
            // SatisFi display choice to the charts.
            if (e.PropertyName == "SelectedCells" || e.PropertyName == "Gain" || e.PropertyName == "IsInSatisfyCurrentMode")
            {
                // Nothing happens unless the fitting page is in the frame.
                FitPage fitPage = this.mainFrame.Content as FitPage;
                if (fitPage != null)
                {
                    GainGridViewModel gainFreq = sender as GainGridViewModel;
                    FitPageAudiograms audioVM = fitPage.FP_AGs;

                    if (e.PropertyName == "Gain")
                    {
                        audioVM.LeftAudiogramGainVM.Load();
                        audioVM.LeftAudiogramOutputVM.Load();
                        audioVM.LeftAudiogramTSGVM.Load();
                    }

                    if (gainFreq != null)
                    {
                        if (e.PropertyName == "IsInSatisfyCurrentMode" && gainFreq.SatisfyVM != null)
                        {
                            if (_SessionReference.ActiveProductLeft != null)
                            {
                                // The display choice is also stored on the active product for this
                                // side, when there is one.
                                _SessionReference.ActiveProductLeft.SelectedSatisfyCurves = gainFreq.SatisfyVM.SelectedSatisfyDisplay;
                            }

                            audioVM.LeftAudiogramGainVM.SelectedSatisfyCurves = gainFreq.SatisfyVM.SelectedSatisfyDisplay;
                            audioVM.LeftAudiogramOutputVM.SelectedSatisfyCurves = gainFreq.SatisfyVM.SelectedSatisfyDisplay;

                            audioVM.LeftAudiogramGainVM.Load();
                            audioVM.LeftAudiogramOutputVM.Load();
                        }

                        // The highlight runs only when at least one frequency is selected.
                        if (gainFreq.SelectedFrequencies != null
                            && gainFreq.SelectedFrequencies.Count > 0)
                        {
                            audioVM.LeftAudiogramGainVM.LoadHighlightedPoints(gainFreq.SelectedFrequencies);
                            audioVM.LeftAudiogramOutputVM.LoadHighlightedPoints(gainFreq.SelectedFrequencies);

                            // Note that it takes two seconds to animate.
                            audioVM.LeftAudiogramGainVM.StartHighlightedFrequenciesAnimation();
                            audioVM.LeftAudiogramOutputVM.StartHighlightedFrequenciesAnimation();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Right Selected Frequencies and Gains for Properties changed.
        /// </summary>
        /// <param name="sender">The GainGridViewModel</param>
        /// <param name="e">Event Handler</param>
        private void RightSelectedFrequenciesAndGainsPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // This mirrors the left handler for the right ear and the right charts.
            if (e.PropertyName == "SelectedCells" || e.PropertyName == "Gain" || e.PropertyName == "IsInSatisfyCurrentMode")
            {
                FitPage fitPage = this.mainFrame.Content as FitPage;
                if (fitPage != null)
                {
                    GainGridViewModel gainFreq = sender as GainGridViewModel;
                    FitPageAudiograms audioVM = fitPage.FP_AGs;

                    if (e.PropertyName == "Gain")
                    {
                        audioVM.RightAudiogramGainVM.Load();
                        audioVM.RightAudiogramOutputVM.Load();
                        audioVM.RightAudiogramTSGVM.Load();
                    }

                    if (gainFreq != null)
                    {
                        if (e.PropertyName == "IsInSatisfyCurrentMode" && gainFreq.SatisfyVM != null)
                        {
                            if (this._SessionReference.ActiveProductRight != null)
                            {
                                this._SessionReference.ActiveProductRight.SelectedSatisfyCurves = gainFreq.SatisfyVM.SelectedSatisfyDisplay;
                            }
                            audioVM.RightAudiogramGainVM.SelectedSatisfyCurves = gainFreq.SatisfyVM.SelectedSatisfyDisplay;
                            audioVM.RightAudiogramOutputVM.SelectedSatisfyCurves = gainFreq.SatisfyVM.SelectedSatisfyDisplay;

                            audioVM.RightAudiogramGainVM.Load();
                            audioVM.RightAudiogramOutputVM.Load();
                        }

                        if (gainFreq.SelectedFrequencies != null
                            && gainFreq.SelectedFrequencies.Count > 0)
                        {
                            audioVM.RightAudiogramGainVM.LoadHighlightedPoints(gainFreq.SelectedFrequencies);
                            audioVM.RightAudiogramOutputVM.LoadHighlightedPoints(gainFreq.SelectedFrequencies);

                            // Note that it takes two seconds to animate.
                            audioVM.RightAudiogramGainVM.StartHighlightedFrequenciesAnimation();
                            audioVM.RightAudiogramOutputVM.StartHighlightedFrequenciesAnimation();
                        }
                    }
                }
            }
        }

        private void DataLogNavigationEnable()
        {
            var rootObj = WinSession.Instance.NavigationRoot;
            if (rootObj == null)
            {
                return;
            }

            var navitem = rootObj.Children.FindNavigationObject(NavigationIDs.DataLogging);

            if (navitem == null)
            {
                return;
            }

            bool leftSupportedDataLog = false;
            // A side counts as supporting the data log only if it is active, has ADL, and reports
            // a level other than not supported. The item shows if either side qualifies.
            if (this._SessionReference.ActiveProductLeft != null && this._SessionReference.ActiveProductLeft.ADL != null && this._SessionReference.ActiveProductLeft.ADL.SupportLevel != Fuse.ADLEVFTCommon.ADLSupportLevels.None)
            {
                leftSupportedDataLog = true;
            }

            bool rightSupportedDataLog = false;
            if (this._SessionReference.ActiveProductRight != null && this._SessionReference.ActiveProductRight.ADL != null && this._SessionReference.ActiveProductRight.ADL.SupportLevel != Fuse.ADLEVFTCommon.ADLSupportLevels.None)
            {
                rightSupportedDataLog = true;
            }

            if (leftSupportedDataLog || rightSupportedDataLog)
            {
                navitem.IsVisible = Visibility.Visible;
            }
            else
            {
                navitem.IsVisible = Visibility.Collapsed;
            }
        }

        private void DeFeatureNavObject(string featureID, NavigationIDs navObjID, NavigationIDs parentNavObjectID)
        {
            // The Wireless key controls two items under the same parent: the wireless item, by
            // wireless support, and ChangeWirelessPairStatus, by MFI support.
            if (featureID == IS_WIRELESS_PRODUCT)
            {
                this.SetNavObjectVisibility(this.ProductIsWireless(), navObjID, parentNavObjectID);
                this.SetNavObjectVisibility(this.ProductSupportMFI(), NavigationIDs.ChangeWirelessPairStatus, parentNavObjectID);
            }
            else if (featureID.Equals("VolumeControl"))
            {
                this.SetNavObjectVisibility(this.ProductHasBeepsOrVCFeatures(), navObjID, parentNavObjectID);
            }
            else
            {
                this.SetNavObjectVisibility(this.ProductHasFeature(featureID), navObjID, parentNavObjectID);
            }
        }

        private void DeFeatureTsgIfNeeded()
        {
            // Determine IF the product has TSG
            ActiveProduct productRight = this._SessionReference.ActiveProductLeft;
            ActiveProduct productLeft = this._SessionReference.ActiveProductRight;
            bool needTSG = (productRight != null && productRight.HasTsg)
                                || (productLeft != null && productLeft.HasTsg);

            this.SetNavObjectVisibility(needTSG, NavigationIDs.TSG, NavigationIDs.Fit);
        }

        private void DeFeatureSatisfyIfNeeded()
        {
            // Determine IF the product has SatisFi
            ActiveProduct productRight = this._SessionReference.ActiveProductLeft;
            ActiveProduct productLeft = this._SessionReference.ActiveProductRight;
            bool needSatisfy = (productRight != null && productRight.IsSatisfyAvailable)
                                || (productLeft != null && productLeft.IsSatisfyAvailable);

            this.SetNavObjectVisibility(needSatisfy, NavigationIDs.Satisfy, NavigationIDs.Fit);
        }

        /// <summary>
        /// Determines whether a product has a feature or not.
        /// </summary>
        /// <param name="strFeatureID">Feature ID to look for on a product.</param>
        /// <returns>True if the product has the requested feature.</returns>
        private bool ProductHasFeature(string strFeatureID)
        {
            bool featureRight = false;
            bool featureLeft = false;
            if (this._SessionReference.ActiveProductRight != null)
            {
                featureRight = this._SessionReference.ActiveProductRight.HasFeature(strFeatureID);
            }

            if (this._SessionReference.ActiveProductLeft != null)
            {
                featureLeft = this._SessionReference.ActiveProductLeft.HasFeature(strFeatureID);
            }

            return featureRight || featureLeft;
        }

        private bool ProductIsWireless()
        {
            bool featureRight = false;
            bool featureLeft = false;

            if (this._SessionReference.ActiveProductLeft != null)
            {
                featureLeft = this._SessionReference.ActiveProductLeft.ProductStore.IsWireless;
            }

            if (this._SessionReference.ActiveProductRight != null)
            {
                featureRight = this._SessionReference.ActiveProductRight.ProductStore.IsWireless;
            }

            return featureLeft || featureRight;
        }

        private bool ProductSupportMFI()
        {
            bool featureRight = false;
            bool featureLeft = false;

            if (this._SessionReference.ActiveProductLeft != null)
            {
                featureLeft = this._SessionReference.ActiveProductLeft.ProductStore.MFISupportLevel == MFISupportLevel.LimitedSupport;
            }

            if (this._SessionReference.ActiveProductRight != null)
            {
                featureRight = this._SessionReference.ActiveProductRight.ProductStore.MFISupportLevel == MFISupportLevel.LimitedSupport;
            }

            return featureLeft || featureRight;
        }

        private bool ProductHasBeepsOrVCFeatures()
        {
            bool featureRight = false;
            bool featureLeft = false;

            featureRight = this._SessionReference.ActiveProductRight != null && this._SessionReference.ActiveProductRight.HasVCOrBeepFeatures();
            featureLeft = this._SessionReference.ActiveProductLeft != null && this._SessionReference.ActiveProductLeft.HasVCOrBeepFeatures();

            return featureRight || featureLeft;
        }

        /// <summary>
        /// Sets the visibility of a navigation item.
        /// </summary>
        /// <param name="setToVisible">Set visible or invisible.</param>
        /// <param name="navObjectID">Navigation id of the visibility object being changed.</param>
        /// <param name="parentNavObjectID">Parent navigation id of the visibility object being changed.  Many times the nav object id will be of the same page
        /// although it appears multiple times in the nav.  For example volume searches for beeps and volume control.</param>
        private void SetNavObjectVisibility(bool setToVisible, NavigationIDs navObjectID, NavigationIDs parentNavObjectID)
        {
            NavigationObject parentNavObject = null;
            NavigationObject navObj = null;

            NavigationObject treeRoot = WinSession.Instance.NavigationRoot;
            if (treeRoot == null)
            {
                return;
            }

            // This is the -1 sentinel from the Wireless calls. The child is found by the
            // IS_WIRELESS_PRODUCT key.
            if (navObjectID == (NavigationIDs)(-1))
            {
                parentNavObject = treeRoot.Children.FindNavigationObject(parentNavObjectID);
                if (parentNavObject != null)
                {
                    navObj = parentNavObject.Children.FindNavigationObject(IS_WIRELESS_PRODUCT);
                }
            }
            else
            {
                parentNavObject = treeRoot.Children.FindNavigationObject(parentNavObjectID);
                if (parentNavObject != null)
                {
                    navObj = parentNavObject.Children.FindNavigationObject(navObjectID);
                }
            }

            // A hidden item is collapsed, made unreachable, and then the dividers around it are
            // tidied.
            if (!setToVisible)
            {
                if (navObj != null)
                {
                    navObj.IsVisible = Visibility.Collapsed;
                    navObj.CanNavigateTo = false;
                    int currentIndex = navObj.Parent.Children.IndexOf(navObj);
                    this.RemoveDuplicateDivider(navObj, currentIndex);
                }
            }
            else
            {
                if (navObj != null)
                {
                    navObj.IsVisible = Visibility.Visible;
                    navObj.CanNavigateTo = true;
                    int currentIndex = navObj.Parent.Children.IndexOf(navObj);

                    // Restore the divider lost by hiding the item
                    if (currentIndex > 0)
                    {
                        navObj.Parent.Children.ToList().ElementAt(currentIndex - 1).IsVisible = Visibility.Visible;
                    }
                }
            }
        }

        /// <summary>
        /// Removes duplicated dividers (multiple dividers with no content in between).
        /// </summary>
        /// <param name="navObject">The navigation object just hidden</param>
        /// <param name="index">The position of the navigation object in the collection</param>
        private void RemoveDuplicateDivider(NavigationObject navObject, int index)
        {
            // Move to the next element in the list or if we are on the last one, go to the previous
            var navigationListCount = navObject.Parent.Children.ToList().Count();
            // The neighbour is the next item, or the previous one when the hidden item is last.
            // For example, index 2 in a list of 3 gives 3, which is out of range, so 1 is used.
            int newIndex = index + 1;
            if (newIndex >= navigationListCount)
            {
                newIndex = index - 1;
            }

            // The divider just before the hidden item is collapsed only when its neighbour is also
            // a divider. For example, with [Div, X, Div, Y], hiding X at index 1 finds a divider
            // at index 2, so index 0 is collapsed. With [A, Div, X], hiding X at index 2 falls
            // back to index 1, which is itself the preceding divider, so that trailing divider is
            // collapsed.
            if (navObject.Parent.Children.ToList().ElementAt(index - 1) != null &&
                (navObject.Parent.Children.ToList().ElementAt(index - 1).NavigationType == NavigationType.NavSeperator &&
                navObject.Parent.Children.ToList().ElementAt(newIndex) != null &&
                navObject.Parent.Children.ToList().ElementAt(newIndex).NavigationType == NavigationType.NavSeperator)
                || (navObject.Parent.Children.ToList().ElementAt(index - 1) != null &&
                navObject.Parent.Children.ToList().ElementAt(index - 1).NavigationType == NavigationType.NavSeperator &&
                navObject.Parent.Children.ToList().ElementAt(newIndex) == null)
               )
            {
                navObject.Parent.Children.ToList().ElementAt(index - 1).IsVisible = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Stop playing the App Sound if playing.
        /// </summary>
        public void StopPlaying()
        {
            this.mediaControl.PlayerModel.Stop();
        }
        #endregion

        #region Feature Summary Methods
        /// <summary>
        /// Sets the width of the feature summary gridview.
        /// </summary>
        /// <param name="grid">The grid the method uses to determine the width for each column.</param>
        private static void SetFeatureSummaryGridViewWidth(Grid grid)
        {
            if (grid == null || grid.Children == null)
            {
                return;
            }

            // Fetch the current feature summary grid view.
            GridView gridView = grid.FindName("FeatureSummaryGridView") as GridView;
            if (gridView == null)
            {
                return;
            }

            // Each grid view column takes the actual width of the grid column at the same index.
            // Extra grid columns are skipped. For example, a grid with 4 columns and a view with 3
            // sets only the first 3.
            for (int columnIndex = 0; columnIndex < grid.ColumnDefinitions.Count(); columnIndex++)
            {
                // If the gridview has not loaded enough columns, then skip this column.
                if (gridView.Columns.Count() <= columnIndex)
                {
                    continue;
                }

                gridView.Columns[columnIndex].Width = grid.ColumnDefinitions[columnIndex].ActualWidth;
            }
        }
        #endregion
        #region IDisposable Implementation

        /// <summary>
        /// Release used resources.
        /// </summary>
        public void Dispose()
        {
            // The order is event handlers, then the data context hook, then the gain regeneration
            // hook, then the page content, then the media control.
            this.ToggleEventHandlers(false);
            this.DataContextChanged -= this.MainPageDataContextChanged;
            // This must run before ClearMainPageContent. GetGainAdjustmentPage reads the page from
            // the frame's content, and that content is gone once the frame is cleared.
            this.UnsuscribeToGainAdjusmentEvents();
            // This disposes the current page and detaches the gain grid handlers while the page is
            // still reachable through the frame.
            this.ClearMainPageContent();
            this.mainFrame.Content = null;
            this.mediaControl.Dispose();
        }
        #endregion


        /// <summary>
        /// Implement keydown event to control the jump to command
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Tools_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // modifier key was pressed 
            bool usingModifierKey = e.KeyboardDevice.Modifiers == ModifierKeys.Control
                                 || e.KeyboardDevice.Modifiers == ModifierKeys.Alt;

            // The letter keys A to Z are contiguous in the Key enum, so one range check covers
            // them all.
            bool isLetterKey = e.Key >= Key.A && e.Key <= Key.Z;

            // function keys can be part of the gesture
            bool isPartOfGesture = false;
            if (e.KeyboardDevice.Modifiers == ModifierKeys.Alt)
            {
                // When Alt is held, WPF reports Key.System in Key and the real key in SystemKey,
                // so function keys must be read from SystemKey here.
                isPartOfGesture = (e.SystemKey >= Key.F1 && e.SystemKey <= Key.F12);
            }
            else
            {
                isPartOfGesture = (e.Key >= Key.F1 && e.Key <= Key.F12);
            }

            // A key that is neither a letter nor a function key, pressed without a modifier,
            // clears any pending first key.
            if (isLetterKey == false && isPartOfGesture == false)
            {
                // if gesture is not being handled - we are not handling the key
                if (usingModifierKey == false)
                {
                    this._firstKey = Key.None;
                    return;
                }

                // modifier key was pressed and we don't have the forst key -> we are not handling the key
                if (this._firstKey == Key.None)
                {
                    return;
                }
            }
            else
            {
                // A letter or function key is remembered as the first key of a gesture. It fires
                // only if Control or Alt is held when it is pressed.
                this._firstKey = e.Key;

                // we set up the first down in the gesture but havent got modifier -> we are not handling the key
                if (usingModifierKey == false)
                {
                    return;
                }
            }

            // only Control or Alt gestures are raised
            if (e.KeyboardDevice.Modifiers != ModifierKeys.Control && e.KeyboardDevice.Modifiers != ModifierKeys.Alt)
            {
                return;
            }

            // The pending key is cleared before the search, so every gesture needs a fresh key
            // press.
            this._firstKey = Key.None;
            OnKeyGesture(this.MainMenu.TheMenu, e);
        }

        private void OnKeyGesture(ItemsControl control, KeyEventArgs args)
        {
            if (args == null)
            {
                return;
            }

            if (control == null)
            {
                return;
            }

            KeyGestureConverter converter = new KeyGestureConverter();
            // The search goes depth first through the menu items, and the first gesture match ends
            // it.
            foreach (object obj in control.Items)
            {
                // KeyGesture check for the menuitem
                MenuItem mi = obj as MenuItem;
                if (mi != null)
                {
                    // check if we have a keygesture text
                    if (string.IsNullOrWhiteSpace(mi.InputGestureText) == false)
                    {
                        KeyGesture kg = null;
                        try
                        {
                            // Gesture text that the converter cannot parse is treated as having no
                            // gesture, and the search continues.
                            kg = converter.ConvertFrom(mi.InputGestureText) as KeyGesture;
                        }
                        catch
                        {
                            kg = null; // not a valid key gesture
                        }

                        if (kg != null)
                        {
                            if (kg.Matches(null, args) == true)
                            {
                                var del = mi.Command as DelegateCommand;
                                if (del != null)
                                {
                                    if (del.CanExecute(null) == true)
                                    {
                                        del.Execute(null);
                                    }
                                }

                                // The key is marked handled on any match, even when the command is
                                // not a DelegateCommand or cannot execute. This stops the search
                                // from going on to other items.
                                args.Handled = true;
                                return;
                            }
                        }
                    }
                }

                // Entries that are not MenuItems pass null here, and the null check on control
                // returns at once.
                OnKeyGesture(mi, args);

                if (args.Handled == true)
                {
                    return;
                }
            }
        }

        private void ComboBoxItem_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            // Nothing happens without an active product.
            if (this._SessionReference.ActiveProductLeft == null && this._SessionReference.ActiveProductRight == null)
            {
                return;
            }

            // When SatisFi is enabled on either side, a warning is shown instead of the
            // recalculation prompt.
            if ((this._SessionReference.ActiveProductLeft != null && this._SessionReference.ActiveProductLeft.IsSatisfyEnabled)
                || (this._SessionReference.ActiveProductRight != null && this._SessionReference.ActiveProductRight.IsSatisfyEnabled))
            {
                MessageBoxDialog.ShowGeneralMessage(LocalStrings.PatientExperienceLevelNotAvailableWithSatisfy, LocalStrings.PatientExperienceLevel, MessageBoxButtonOptions.OK, DialogImages.Warning);
            }
            else
            {
                ShowRecalculateDialogBox(sender, e);
            }
        }

        private void ShowRecalculateDialogBox(object sender, MouseButtonEventArgs e)
        {
            var target = sender as ComboBoxItem;
            // Only the NL map rules ask before the experience level changes. Other rules switch
            // without a prompt.
            if ((this._SessionReference.TargetRule.Type == FittingRuleTypes.NAL) ||
                (this._SessionReference.TargetRule.Type == FittingRuleTypes.NAL_NL2) ||
                (this._SessionReference.TargetRule.Type == FittingRuleTypes.NAL_NL2_Pediatric))
            {
                // The prompt appears only when a different item is picked.
                if (target != null && !target.IsSelected)
                {
                    using (PopupDialog popup = new PopupDialog(this._SessionReference, WinSession.Instance.FrameWorkControllerInstance, this._StringServiceManager, PopupDialogs.ExperienceLevel))
                    {
                        popup.ShowDialog();

                        // Closing the popup without a result marks the click handled, which blocks
                        // the change. Any result selects the item and regenerates targets. Yes
                        // also recalculates both ears and resets the target percentage.
                        if (popup.DialogResult != null)
                        {
                            PopUpDialogResults result = (PopUpDialogResults)popup.DialogResult;
                            target.IsSelected = true;

                            this._SessionReference.ReGenerateTargets(false, false, false);
                            if (result == PopUpDialogResults.RecalculateTargetAndGains)
                            {
                                this._SessionReference.ReCalculate(EarSide.BOTH_EARS, false);
                                this._SessionReference.TargetPercentageValue = TargetPercentage.Hundred;
                            }
                        }
                        else
                        {
                            e.Handled = true;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Handles the Click event of the ReturnToSmartFit control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.Windows.RoutedEventArgs"/> instance containing the event data.</param>
        private void ReturnToSmartFit_Click(object sender, RoutedEventArgs e)
        {
            // ensure delegate was set up otherwise log entry as it should have been
            if (MainJALLERIXActions.LaunchMainFittingSoftware != null)
            {
                // The delegate is checked before it is called, and a missing one is only logged.
                MainJALLERIXActions.LaunchMainFittingSoftware();
            }
            else
            {
                Logger.LogData("Unable to return to main JALLERIX. It has not been setup", false);
            }
        }
    }
}
