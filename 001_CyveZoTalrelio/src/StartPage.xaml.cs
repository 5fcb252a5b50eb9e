/*
 * Code-behind for the start page, which offers buttons to connect, select instruments and run an
 * auto fit. The page is its own DataContext and exposes three bindable flags. AudiogramHasData
 * follows the session's audiograms, while CalibrateOnAutoFit and RunRemOnAutoFit are kept in step
 * with WinSession so the auto-fit code reads the user's choices. The constructor subscribes to
 * audiogram and communication-interface changes, and Dispose removes both handlers. Auto fit
 * follows the same in-situ dialog sequence as the selection page but always ends in an express
 * fit.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using CyveZo.Fuse.Common;
using CyveZo.Fuse.DomainSupport;
using CyveZo.Fuse.InSitu;
using CyveZo.Fuse.Domain;
using CyveZo.Fuse.UI.Support;
using CyveZo.Fuse.ADLEVFTCommon;
using CyveZo.Fuse.Library.StringService;
using System.Windows.Input;

namespace CyveZo.Talrelio
{
    /// <summary>
    /// Interaction logic for StartPage.xaml
    /// </summary>
    public partial class StartPage : Page, IDisposable, INotifyPropertyChanged
    {
        const string _StartPage = "StartPage";

        private readonly IStringServiceManager _StringServiceManager;

        #region localstrings
        private static class LocalStrings
        {
            public const string PediatricWelcome = "8994";
            public const string Welcome = "2151";
            public const string ConnectTitle = "2152";
            public const string SubTitle = "2153";
            public const string SelectTitle = "2154";
            public const string SelectSubTitle = "2155";
            public const string AutoFitTitle = "2156";
            public const string AutoFitStep1 = "2157";
            public const string AutoFitStep2 = "2158";
            public const string AutoFitStep3 = "2159";
            public const string AutoFitStep4 = "2160";
            public const string AutoFitSubTitle = "2161";
            public const string Connect = "2162";
            public const string SelectInstrument = "2163";
            public const string CalibrateDFS = "2164";
            public const string AutoFit = "2165";
            public const string AutoFitWarning = "5200";
            public const string AutoFitStep4DB = "5469";
            public const string RunRem = "6085";
            public const string Tutorial = "8943";
        }
        #endregion

        #region Property - change notification

        public static class PropertyNameKeys
        {
            public const string CalibrateOnAutoFit = "CalibrateOnAutoFit";
            public const string RunRemOnAutoFit = "RunRemOnAutoFit";
            public const string AudiogramHasData = "AudiogramHasData";
        }

        /// <summary>
        /// Cached event args, reused for each notification instead of allocating a new one per
        /// change.
        /// </summary>
        private static readonly PropertyChangedEventArgs _AudiogramHasDataEventArgs = new PropertyChangedEventArgs(PropertyNameKeys.AudiogramHasData);

        private bool _AudiogramHasData;
        public bool AudiogramHasData
        {
            get { return _AudiogramHasData; }
            // Raises PropertyChanged on every assignment, even when the value is unchanged.
            set
            {
                _AudiogramHasData = value;
                OnPropertyChanged(_AudiogramHasDataEventArgs);
            }
        }

        private static readonly PropertyChangedEventArgs _CalibrateOnAutoFitEventArgs = new PropertyChangedEventArgs(PropertyNameKeys.CalibrateOnAutoFit);

        private bool? _CalibrateOnAutofit;
        public bool CalibrateOnAutoFit
        {
            // On first read the flag is seeded from the session's AlwaysPromptCalibration and
            // copied into WinSession. No change notification is raised for this seeding.
            get
            {
                if (!_CalibrateOnAutofit.HasValue)
                {
                    _CalibrateOnAutofit = WinSession.Instance.CalibrateOnAutofit = Session.Instance.AlwaysPromptCalibration;
                }
                return _CalibrateOnAutofit.Value;
            }
            set
            {
                // The chained assignment stores the same value in the local cache and in
                // WinSession.
                _CalibrateOnAutofit = WinSession.Instance.CalibrateOnAutofit = value;
                OnPropertyChanged(_CalibrateOnAutoFitEventArgs);
            }
        }

        private static readonly PropertyChangedEventArgs _RunRemOnAutoFitEventArgs = new PropertyChangedEventArgs(PropertyNameKeys.RunRemOnAutoFit);

        /// <summary>
        /// Has no backing field. The value lives only in WinSession.Instance, so other code reading
        /// it there sees this page's choice.
        /// </summary>
        public bool RunRemOnAutoFit
        {
            get { return WinSession.Instance.RunRemOnAutofit; }
            set
            {
                WinSession.Instance.RunRemOnAutofit = value;
                OnPropertyChanged(_RunRemOnAutoFitEventArgs);
            }
        }
        #endregion

        public StartPage(IStringServiceManager strMgr)
        {
            WinSession.Instance.AddStrings(_StartPage, typeof(LocalStrings));
            // Set before InitializeComponent so the XAML bindings resolve against this page's
            // properties.
            this.DataContext = this;
            InitializeComponent();
            _StringServiceManager = strMgr;
            // Must run after InitializeComponent, because it touches the chkRunRem element that
            // the XAML creates.
            SetAutoRemVisibility();

            // A Noah host gets the AutoFitStep4 text; any other host gets AutoFitStep4DB. Both
            // lookups depend on the AddStrings call above.
            if ((Session.Instance.Host as CyveZo.Fuse.Hosts.NoahHost) != null) // Noah/DFC
            {
                lblAutoFitStep4.Content = WinSession.Instance.Strings[_StartPage][nameof(LocalStrings.AutoFitStep4)];
            }
            else
            {
                lblAutoFitStep4.Content = WinSession.Instance.Strings[_StartPage][nameof(LocalStrings.AutoFitStep4DB)];
            }

            // When the session has no audiograms, AudiogramHasData stays false and no change
            // handler is attached. Dispose checks the same condition before detaching.
            if (Session.Instance.Audiograms != null)
            {
                this.AudiogramHasData = WinSession.Instance.CheckIfAudiogramHasData();
                Session.Instance.Audiograms.AudiogramChanged += new EventHandler<AudiogramChangeEventArgs>(OnAudiogramsChanged);
            }

            WinSession.Instance.CommunicationInterfaceChanged += OnCommunicationDeviceChanged;
        }

        private void OnCommunicationDeviceChanged(object sender, EventArgs e)
        {
            // Rebuilds the connection-status control's device list whenever WinSession reports a
            // new communication interface.
            this.ConnectionStatus.InitializeCommunicationDevices();
        }

        private void OnAudiogramsChanged(object sender, AudiogramChangeEventArgs e)
        {
            this.AudiogramHasData = WinSession.Instance.CheckIfAudiogramHasData();
        }

        private void btnConnect_Click(object sender, RoutedEventArgs e)
        {
            WinSession.Instance.ConnectionHelp();
        }

        private void btnSelectInstrument_Click(object sender, RoutedEventArgs e)
        {
            var NavRoot = WinSession.Instance.NavigationRoot;
            // Marks the Select entry in the navigation tree, when a root exists, before the
            // instrument selection opens.
            if (NavRoot != null)
            {
                NavRoot.Children.SelectNavigationObject(NavigationIDs.Select);
            }
            WinSession.Instance.SelectInstruments();

        }

        private void btnAutoFit_Click(object sender, RoutedEventArgs e)
        {
            // Auto fit stops here if the audiograms fail validation.
            if (!WinSession.Instance.ValidateAudiograms())
            {
                return;
            }

			if (InSituManager.DevicesAreConnected() && InSituManager.ShouldLaunchInSitu())
			{
				try
				{
                    InSituManager.InSituInProgress = true;
                    InSituDialog dialog = new InSituDialog(_StringServiceManager);
					dialog.Owner = Application.Current.MainWindow;
					dialog.ShowDialog();
					SysCurve leftACCurve = dialog.LeftSavedACCurve;
					SysCurve rightACCurve = dialog.RightSavedACCurve;
                    SysCurve leftUCLCurve = dialog.LeftSavedUCLCurve;
                    SysCurve rightUCLCurve = dialog.RightSavedUCLCurve;
                    using (new OverrideCursor(Cursors.Wait))
                    {
                        InSituManager.ReStartPrograms();
                    }

					if (dialog.SaveRequested)
					{
                        if (InSituManager.DevicesNeedCleaning(rightACCurve, leftACCurve, rightUCLCurve, leftUCLCurve))
                        {
                            InSituManager.ShowCleaningMessage();
                        }

                        if (!dialog.WasForcedClosed && InSituManager.IsMaskingNeeded(leftACCurve, rightACCurve))
                        {
                            InSituManager.ShowMaskingMessage();
                        }

                        InSituManager.SaveInSituCurves(leftACCurve, rightACCurve, leftUCLCurve, rightUCLCurve);
					}

                    // Runs after the dialog whatever the user chose in it, with true passed. The
                    // non-in-situ branches below pass false.
                    WinSession.Instance.PerformExpressFit(true);
                }
                finally
                {
                    InSituManager.InSituInProgress = false;
                }
            }
            else if (InSituManager.ShouldPromptToSelectCurves())
            {
                // Continues with the express fit only when the curve-selection prompt returns
                // true.
                if (InSituManager.PromptToSelectCurves())
                {
                    WinSession.Instance.PerformExpressFit(false);
                }
            }
            else
            {
                WinSession.Instance.PerformExpressFit(false);
            }
        }

        public void Dispose()
        {
            if (Session.Instance.Audiograms != null)
            {
                Session.Instance.Audiograms.AudiogramChanged -= new EventHandler<AudiogramChangeEventArgs>(OnAudiogramsChanged);
            }

            WinSession.Instance.CommunicationInterfaceChanged -= OnCommunicationDeviceChanged;
        }

        private void SetAutoRemVisibility()
        {
            // A host that is not an IRemHost makes the null-conditional result null. Since null is
            // not true, that host is treated the same as one reporting REM unavailable.
            if ((Session.Instance.Host as IRemHost)?.IsRemAvailable() == true)
            {
                chkRunRem.Visibility = Visibility.Visible;
            }
            else
            {
                chkRunRem.Visibility = Visibility.Collapsed;
                // Clears any stored REM choice so an auto fit does not try to run REM on a host
                // that cannot provide it.
                this.RunRemOnAutoFit = false;
            }
        }
        #region Event - ProperytChanged

        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(PropertyChangedEventArgs eventArgs)
        {
            // Copies the delegate to a local so a handler removed between the null check and the
            // call cannot cause a null invocation.
            var handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, eventArgs);
            }
        }
        #endregion

        private void chkRunRem_Checked(object sender, RoutedEventArgs e)
        {

        }
    }
}
