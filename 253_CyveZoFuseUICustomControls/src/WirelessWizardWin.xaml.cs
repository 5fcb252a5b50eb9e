/*
 * Hosts a modal wireless pairing wizard whose content area switches between an accessories page
 * and a Bluetooth smart devices page, and both pages share one WirelessWizardViewModel. The
 * constructor creates the view model and both pages before InitializeComponent. The Loaded handler
 * then gives the pages their data context and picks the first page. After that, navigation arrives
 * through the view model's Navigate event. Callers open the wizard through
 * IWirelessWizardView.Show, which queues the modal ShowDialog on a dispatcher and returns at once.
 * Closing the window runs Dispose, which detaches the window from the view model and the framework
 * controller.
 */
namespace CyveZo.Fuse.UI.CustomControls
{
    using CyveZo.Fuse.Common;
    using CyveZo.Fuse.Config;
    using CyveZo.Fuse.Domain;
    using CyveZo.Fuse.FrameWorkController.Interfaces;
    using CyveZo.Fuse.Library.StringService;
    using System;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using System.Windows.Media.Effects;
    using System.Windows.Threading;
    using UI.CustomWindows.DomainBase;
    using UI.Support;

    /// <summary>
    /// Interaction logic for WirelessWizardWin.xaml
    /// </summary>
    public partial class WirelessWizardWin : RoundedDialog, IWirelessWizardView, IWindow, IDisposable
    {
        #region Constants

        /// <summary>
        /// Key under which LocalStringIDs is registered with UIStringHelper and later looked up for
        /// the window titles.
        /// </summary>
        private const string LocalName = "WirelessWizardWin";

        #endregion

        #region Fields

        /// <summary>
        /// Created once in the constructor and assigned to MainContent on every navigation, so the
        /// same page instance is reused each time its tab is shown.
        /// </summary>
        private AccessoriesPage _AccessoriesPage;

        private BluetoothSmartDevicesPage _BluetoothSmartDevicesPage;

        /// <summary>
        /// Turns the numbered ids in LocalStringIDs into display text for the message boxes.
        /// </summary>
        private readonly IStringServiceManager _StringServiceManager;
        /// <summary>
        /// Kept so Dispose can clear its ConnectionLostEventOverride.
        /// </summary>
        private readonly IFrameWorkController _FrameworkController;

        #endregion

        #region Dependency properties

        /// <summary>
        /// Exposes the view model built in the constructor as a dependency property of the window.
        /// </summary>
        public static readonly DependencyProperty WirelessWizardViewModelProperty =
            DependencyProperty.Register(
                "WirelessWizardViewModel",
                typeof(WirelessWizardViewModel),
                typeof(WirelessWizardWin));

        /// <summary>
        /// Set to true when the accessories page is selected, either in SetInitialPage or in
        /// ViewModelNavigate.
        /// </summary>
        public static readonly DependencyProperty IsAccessoriesCheckedProperty =
            DependencyProperty.Register(
                "IsAccessoriesChecked",
                typeof(bool),
                typeof(WirelessWizardWin));

        /// <summary>
        /// Set to true when the Bluetooth smart devices page is selected; IsAccessoriesChecked is
        /// not changed at the same time.
        /// </summary>
        public static readonly DependencyProperty IsSummaryCheckedProperty =
            DependencyProperty.Register(
                "IsSummaryChecked",
                typeof(bool),
                typeof(WirelessWizardWin));

        /// <summary>
        /// The page currently shown, which is always one of the two cached pages assigned in
        /// ViewModelNavigate.
        /// </summary>
        public static readonly DependencyProperty MainContentProperty =
            DependencyProperty.Register(
                "MainContent",
                typeof(Page),
                typeof(WirelessWizardWin));

        #endregion

        #region Delegates

        /// <summary>
        /// Signature of the callback stored on the view model through ConnectionCompletedCallback.
        /// </summary>
        public delegate void ConnectionCompletedDelegate(CommunicationStatusMessage status);

        #endregion

        #region Constructors

        /// <summary>
        /// Passing null makes the other constructor take the framework controller from the active
        /// session product.
        /// </summary>
        public WirelessWizardWin()
            : this(null)
        {
        }

        //For testing purposes
        public WirelessWizardWin(IFrameWorkController frameworkController)
        {
            // Registers LocalStringIDs under LocalName, so ViewModelNavigate can later read titles
            // by the constant names TitleAccessories and TitleSummary.
            UIStringHelper.Instance.AddStrings(LocalName, typeof(LocalStringIDs));
            _StringServiceManager = ConfigMan.Instance.StrServiceManager;

            // An injected controller is used as given. Otherwise the left product's controller is
            // preferred, and the right product is used only when no left product is active.
            if (frameworkController == null)
            {
                if (Session.Instance.ActiveProductLeft != null)
                {
                    frameworkController = Session.Instance.ActiveProductLeft.FrameWorkController;
                }
                else
                {
                    frameworkController = Session.Instance.ActiveProductRight.FrameWorkController;
                }
            }

            _FrameworkController = frameworkController;
            // The view model and its Navigate subscription must exist before the window loads,
            // because Loaded, SetInitialPage and the page switches all read
            // WirelessWizardViewModel.
            WirelessWizardViewModel = new WirelessWizardViewModel(this, Session.Instance, ConfigMan.Instance, frameworkController);
            WirelessWizardViewModel.Navigate += ViewModelNavigate;
            _AccessoriesPage = new AccessoriesPage();
            _BluetoothSmartDevicesPage = new BluetoothSmartDevicesPage();
            InitializeComponent();
        }

        #endregion

        #region Properties

        public WirelessWizardViewModel WirelessWizardViewModel
        {
            get { return (WirelessWizardViewModel)GetValue(WirelessWizardViewModelProperty); }
            set { SetValue(WirelessWizardViewModelProperty, value); }
        }

        #region IsAccessoriesChecked

        public bool IsAccessoriesChecked
        {
            get { return (bool)GetValue(IsAccessoriesCheckedProperty); }
            set { SetValue(IsAccessoriesCheckedProperty, value); }
        }

        #endregion

        #region IsSummaryChecked

        public bool IsSummaryChecked
        {
            get { return (bool)GetValue(IsSummaryCheckedProperty); }
            set { SetValue(IsSummaryCheckedProperty, value); }
        }

        #endregion

        public Page MainContent
        {
            get { return (Page)GetValue(MainContentProperty); }
            set { SetValue(MainContentProperty, value); }
        }

        /// <summary>
        /// Read by SetInitialPage to choose the first page; Show resets it to Accessories on every
        /// display.
        /// </summary>
        public WirelessNavigation TabName { get; set; }

        /// <summary>
        /// Forwards straight to the view model, so it depends on the constructor having set
        /// WirelessWizardViewModel; Dispose sets the callback back to null.
        /// </summary>
        public ConnectionCompletedDelegate ConnectionCompletedCallback
        {
            get
            {
                return WirelessWizardViewModel.ConnectionCompletedCallback;
            }

            set
            {
                WirelessWizardViewModel.ConnectionCompletedCallback = value;
            }
        }

        /// <summary>
        /// WPF visibility; Show uses it to answer AlreadyShowing instead of opening a second time.
        /// </summary>
        public bool IsShown
        {
            get
            {
                return this.IsVisible;
            }
        }

        /// <summary>
        /// Null when the view model has no left instrument, otherwise that instrument's DeviceInfo.
        /// RightDevice does the same for the right side.
        /// </summary>
        public DetectedDeviceInformation? LeftDevice
        {
            get
            {
                if (WirelessWizardViewModel.LeftInstrument != null)
                {
                    return WirelessWizardViewModel.LeftInstrument.DeviceInfo;
                }
                else
                {
                    return null;
                }
            }
        }

        public DetectedDeviceInformation? RightDevice
        {
            get
            {
                if (WirelessWizardViewModel.RightInstrument != null)
                {
                    return WirelessWizardViewModel.RightInstrument.DeviceInfo;
                }
                else
                {
                    return null;
                }
            }
        }

        public Effect EffectOnMainWindow { get; set; }

        /// <summary>
        /// Called by ShowDeferred once the modal dialog has returned.
        /// </summary>
        public Action OnWindowClosed { get; set; }

        #endregion

        #region Event Handlers

        /// <summary>
        /// Both cached pages receive the view model as DataContext before Load runs. SetInitialPage
        /// then selects the first page from TabName.
        /// </summary>
        private void WirelessWizardWin_Loaded(object sender, RoutedEventArgs e)
        {
            //Set the data context for all the pages
            _AccessoriesPage.DataContext = WirelessWizardViewModel;
            _BluetoothSmartDevicesPage.DataContext = WirelessWizardViewModel;

            WirelessWizardViewModel.Load();
            SetInitialPage();
        }

        /// <summary>
        /// Every close path passes through here, including Escape and the Done or Close navigation,
        /// so Dispose runs each time the window closes.
        /// </summary>
        private void WirelessWizardWin_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            Dispose();
        }

        /// <summary>
        /// Closes the window if the user presses the ESC key.
        /// </summary>
        private void WirelessWizardWin_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
            {
                this.Close();
            }
        }

        /// <summary>
        /// Both page values reload the view model, refresh the pairing table, mark the tab, put the
        /// cached page into MainContent and retitle the window. Done and Close close the window,
        /// and any other value is ignored.
        /// </summary>
        private void ViewModelNavigate(object sender, NavigationEventArgs e)
        {
            switch (e.Page)
            {
                case WirelessNavigation.Accessories:
                    WirelessWizardViewModel.Load();
                    // The refresh runs only when CanExecute allows it; otherwise the page shows
                    // whatever Load produced.
                    if (WirelessWizardViewModel.RefreshPairingTable.CanExecute(null, this))
                    {
                        WirelessWizardViewModel.RefreshPairingTable.Execute(null, this);
                    }

                    IsAccessoriesChecked = true;
                    MainContent = _AccessoriesPage;
                    Title = UIStringHelper.Instance.Strings[LocalName]["TitleAccessories"].StringValue;
                    break;
                case WirelessNavigation.BluetoothSmartDevices:
                    WirelessWizardViewModel.Load();
                    if (WirelessWizardViewModel.RefreshPairingTable.CanExecute(null, this))
                    {
                        WirelessWizardViewModel.RefreshPairingTable.Execute(null, this);
                    }

                    IsSummaryChecked = true;
                    MainContent = _BluetoothSmartDevicesPage;
                    Title = UIStringHelper.Instance.Strings[LocalName]["TitleSummary"].StringValue;
                    break;
                case WirelessNavigation.Done:
                case WirelessNavigation.Close:
                    this.Close();
                    break;
            }
        }

        /// <summary>
        /// BluetoothSmartDevices opens the summary page, and every other TabName value, Accessories
        /// included, opens the accessories page. In each case the tab flag is set and the command
        /// executed only when CanExecute is true.
        /// </summary>
        private void SetInitialPage()
        {
            switch (TabName)
            {
                case WirelessNavigation.Accessories:
                    if (WirelessWizardViewModel.NavigateToAccessories.CanExecute(null, this))
                    {
                        IsAccessoriesChecked = true;
                        WirelessWizardViewModel.NavigateToAccessories.Execute(null, this);
                    }

                    break;
                case WirelessNavigation.BluetoothSmartDevices:
                    if (WirelessWizardViewModel.NavigateToSummary.CanExecute(null, this))
                    {
                        IsSummaryChecked = true;
                        WirelessWizardViewModel.NavigateToSummary.Execute(null, this);
                    }

                    break;
                default:
                {
                    if (WirelessWizardViewModel.NavigateToAccessories.CanExecute(null, this))
                    {
                        IsAccessoriesChecked = true;
                        WirelessWizardViewModel.NavigateToAccessories.Execute(null, this);
                    }

                    break;
                }
            }
        }

        private bool UserApprovesChanges()
        {
            bool userApproves = true;
            if (Session.Instance.IsBinaural)
            {
                if (!string.IsNullOrEmpty(Session.Instance.ActiveProductLeft.NetworkAddress) && !string.IsNullOrEmpty(Session.Instance.ActiveProductRight.NetworkAddress))
                {
                    userApproves = PromptUser();
                }
            }
            else
            {
                if (Session.Instance.ActiveProductLeft != null)
                {
                    if (!string.IsNullOrEmpty(Session.Instance.ActiveProductLeft.NetworkAddress))
                    {
                        userApproves = PromptUser();
                    }
                }
                else if (Session.Instance.ActiveProductRight != null)
                {
                    if (!string.IsNullOrEmpty(Session.Instance.ActiveProductRight.NetworkAddress))
                    {
                        userApproves = PromptUser();
                    }
                }
            }

            return userApproves;
        }

        private bool PromptUser()
        {
            bool userApproves = true;
            if (WirelessWizardViewModel.RightInstrument == null && WirelessWizardViewModel.LeftInstrument == null)
            {
                var answer = MessageBoxDialog.ShowGeneralMessage(
                    _StringServiceManager.GetString(LocalStringIDs.SessionResetWarning),
                    _StringServiceManager.GetString(LocalStringIDs.SessionResetCaption),
                    MessageBoxButtonOptions.OKCancel,
                    DialogImages.Error,
                    null,
                    null);
                userApproves = answer == MessageBoxButtonOptions.OK;
            }
            else if (WirelessWizardViewModel.RightInstrument == null || WirelessWizardViewModel.LeftInstrument == null)
            {
                if (Session.Instance.IsBinaural)
                {
                    var answer = MessageBoxDialog.ShowGeneralMessage(
                        _StringServiceManager.GetString(LocalStringIDs.BinauralToMonauralMessage),
                        _StringServiceManager.GetString(LocalStringIDs.BinauralToMonaural),
                        MessageBoxButtonOptions.YesNo,
                        DialogImages.Error,
                        null,
                        null);
                    userApproves = answer == MessageBoxButtonOptions.Yes;
                }
            }

            return userApproves;
        }

        /// <summary>
        /// Returns AlreadyShowing with no side effects while the window is visible. Otherwise it
        /// sets the owner, resets TabName and schedules ShowDeferred.
        /// </summary>
        CommunicationStatusMessage IWirelessWizardView.Show()
        {
            if (IsVisible)
            {
                return CommunicationStatusMessage.AlreadyShowing;
            }

            //Set owner to the active window
            foreach (var win in Application.Current.Windows)
            {
                if (win != null && (win as Window).IsActive)
                {
                    this.Owner = win as Window;
                    break;
                }
            }

            TabName = WirelessNavigation.Accessories;

            //The command manage can only talk to a dispatcher so we need to do this in order to set the active touch radio.
            Dispatcher dispatcher = ThreadManager.MainThread != null ? ThreadManager.MainThread : Application.Current.Dispatcher;
            if (dispatcher != null)
            {
                // At ContextIdle the dialog opens after pending work is done, so Show returns
                // Success before ShowDialog blocks. When no dispatcher is found, ShowDeferred runs
                // inline and Show returns only after the window has closed.
                dispatcher.BeginInvoke(new Action(() =>
                {
                    ShowDeferred();
                }), DispatcherPriority.ContextIdle);
            }
            else
            {
                ShowDeferred();
            }

            return CommunicationStatusMessage.Success;
        }

        /// <summary>
        /// Explicit IWindow implementation that delegates to the base dialog's ShowDialog.
        /// </summary>
        bool? IWindow.ShowDialog()
        {
            return base.ShowDialog();
        }

        /// <summary>
        /// Shows the Dialog Window and waits for it to close.
        /// </summary>
        private void ShowDeferred()
        {
            this.ShowDialog();
            // By the time this runs, the Closing handler has already called Dispose.
            if (OnWindowClosed != null)
            {
                OnWindowClosed();
            }
        }

        /// <summary>
        /// Clears the controller override, unsubscribes from Navigate and drops the completion
        /// callback. Calling it again only repeats these assignments.
        /// </summary>
        public void Dispose()
        {
            if (_FrameworkController != null)
            {
                _FrameworkController.ConnectionLostEventOverride = null;
            }

            if (WirelessWizardViewModel != null)
            {
                WirelessWizardViewModel.Navigate -= ViewModelNavigate;
                WirelessWizardViewModel.ConnectionCompletedCallback = null;
            }
        }

        #endregion

        /// <summary>
        /// Numbered ids passed to _StringServiceManager.GetString; the constructor also registers
        /// this class with UIStringHelper under LocalName.
        /// </summary>
        private static class LocalStringIDs
        {
            #region Constants

            //Tab titles
            public const string TitleInstruments = "3754";
            public const string TitleAccessories = "3755";
            public const string TitleSummary = "3756";

            //Vertical Tab Menu Values
            public const string Instruments = "3757";
            public const string Accessories = "3758";
            public const string NetworkSummary = "3759";
            public const string BinauralToMonauralMessage = "5079";
            public const string BinauralToMonaural = "4205";
            public const string SessionResetWarning = "5453";
            public const string SessionResetCaption = "5454";
            #endregion
        }
    }
}
