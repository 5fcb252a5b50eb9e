/*
 * Builds the updater window that checks for web updates, shows them, and either lets the user
 * download and install them or, in the auto-install and silent-download modes, works through them
 * without input and shuts the application down. The constructor gathers localized text, the brand
 * and the installed version. It runs one synchronous update query to pick the label set and window
 * size, then queries again on a BackgroundWorker whose completion fills WebUpdateVMList and
 * applies the per-mode behaviour. Download completions arrive through WebUpdateVM events and are
 * marshalled to the UI thread. There they set the session's install-ready flag, enable the install
 * button, or move the silent chain to its next item.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Threading;
using CyveZo.Fuse.Common;
using static CyveZo.Fuse.Library.WebUpdateService.WebUpdateService;


namespace WebUpdater
{
    public partial class UpdateDetails : Window, INotifyPropertyChanged
    {
        /// <summary>
        /// Result code that download-complete events report for success; both completion handlers
        /// compare WebUpdateCompleteArgs.Result against it and treat any other value as a failed
        /// download.
        /// </summary>
        public const int ERR_RESULT_SUCCESS = 0;

        /// <summary>
        /// The small size is used when there is no connection or nothing to offer, so only the
        /// status labels show; the large size makes room for the update list.
        /// </summary>
        private static class WindowSize
        {
            public const double SMALL_WINDOW_WIDTH = 400;
            public const double SMALL_WINDOW_HEIGHT = 200;
            public const double LARGE_WINDOW_WIDTH = 785;
            public const double LARGE_WINDOW_HEIGHT = 400;
        }

        /// <summary>
        /// Rows bound to the update list view; filled only in the poll-completion handler, then
        /// walked by the silent-download chain, auto-install, the install button and OnClosing.
        /// </summary>
        public ObservableCollection<WebUpdateVM> WebUpdateVMList
        {
            get { return _WebUpdateVMList; }
            set { _WebUpdateVMList = value; }
        }

        /// <summary>
        /// Runs the second update query off the UI thread; it is wired and started only when the
        /// first query found something to offer.
        /// </summary>
        BackgroundWorker _BackgroundWorker = new BackgroundWorker();

        const string TALRELIO = "Talrelio";
        const string SOLUS = "Solus";
        /// <summary>
        /// Display name GetFullBrand uses for every brand other than TALRELIO, SOLUS included.
        /// </summary>
        const string OBRIREX = "Obrirex Solus Pro";

        /// <summary>
        /// Index in WebUpdateVMList of the row the silent-download chain is fetching; reset to 0
        /// when the chain starts and advanced only by PushCompletionToUIThread.
        /// </summary>
        private int _CurrentDownloadIndex;
        /// <summary>
        /// Raw result of the background query; it stays the empty initial list when that query
        /// returns null, so the completion loop then adds no rows.
        /// </summary>
        private List<WebUpdate> WebUpdateList = new List<WebUpdate>();
        private ObservableCollection<WebUpdateVM> _WebUpdateVMList = new ObservableCollection<WebUpdateVM>();
        private WebUpdateManager webMan;
        private string _FullVersion = string.Empty;
        private string _Brand = string.Empty;
        private bool _IsWebConnected;
        /// <summary>
        /// Starts true and is cleared only by SetWebListUpdate; it drives the label set, the window
        /// size and whether the background query runs at all.
        /// </summary>
        private bool _IsUpdateListEmpty = true;
        private FlowDirection _currentFlowDirection;

        public UpdateDetails()
        {
            // Set first so the localized header and visibility properties assigned below are read
            // from this window; most of them raise no change notification, so they must hold their
            // values before InitializeComponent.
            DataContext = this;

            // Unattended modes keep the window hidden, but the rest of the constructor still runs
            // because the background completion is what drives those modes.
            if ((UpdaterSession.Instance.Mode == AppMode.AutoInstall) || (UpdaterSession.Instance.Mode == AppMode.SilentDownload))
            {
                Hide();
            }

            if (UpdaterSession.Instance.IsRightToLeft)
            {
                CurrentFlowDirection = FlowDirection.RightToLeft;
            }

            Title = UpdaterSession.Instance.StringService.GetString("3573").StringValue;

            NameHeader = UpdaterSession.Instance.StringService.GetString("3601");
            DownloadSizeHeader = UpdaterSession.Instance.StringService.GetString("3602");
            SeverityHeader = UpdaterSession.Instance.StringService.GetString("3603");
            ReleaseDateHeader = UpdaterSession.Instance.StringService.GetString("3604");
            InstallCheckboxHeader = UpdaterSession.Instance.StringService.GetString("3605");
            DownloadButtonContent = UpdaterSession.Instance.StringService.GetString("3606");
            CompleteOnlyContent = UpdaterSession.Instance.StringService.GetString("3607");
            CloseButtonContent = UpdaterSession.Instance.StringService.GetString("3608");
            InstallButtonContent = UpdaterSession.Instance.StringService.GetString("3609");
            LoadingContent = UpdaterSession.Instance.StringService.GetString("3650");
            NoInternetConnection = UpdaterSession.Instance.StringService.GetString("8904");
            CurrentVersion = UpdaterSession.Instance.StringService.GetString("8903");
            UpToDate = UpdaterSession.Instance.StringService.GetString("8902");


            // Built before both update queries, which go through this manager.
            webMan = new WebUpdateManager(UpdaterSession.Instance.ProductCode,
                                                                       UpdaterSession.Instance.ProductVersion,
                                                                       UpdaterSession.Instance.ServerURL,
                                                                       (LanguageEnum)9);
            _IsWebConnected = UpdaterSession.Instance.HasWebConnection;

            // Order matters: GetVersionInfo builds the executable path from _Brand, and the label
            // and size steps read the _IsUpdateListEmpty value that SetWebListUpdate sets.
            GetBrand();
            GetVersionInfo();
            SetWebListUpdate();
            SetLabelVisibility();
            SetWindowSize();

            // RunWorkerCompleted is raised through the synchronization context captured by
            // RunWorkerAsync, so on the UI thread it runs only after this constructor returns and
            // InitializeComponent has created lvUpdates.
            if (!_IsUpdateListEmpty)
            {
                _BackgroundWorker.DoWork += new DoWorkEventHandler(BackgroundWorker_PollForUpdates);
                _BackgroundWorker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(BackgroundWorker_UpdatePollCompleted);
                _BackgroundWorker.RunWorkerAsync();
            }
            InitializeComponent();

            // These labels exist only after InitializeComponent, so their text is set here rather
            // than with the other strings.
            lblVersion.Content = GetDisplayCurrentVersionString();
            lblUpToDate.Content = GetDisplayUpToDateString();
            lblNoConnection.Content = GetIsNotConnectedString();
        }

        /// <summary>
        /// Exactly one of the three cases applies. For example, connected with updates shows only
        /// the update-available area and hides the version, no-connection and up-to-date labels.
        /// </summary>
        private void SetLabelVisibility()
        {
            if (!_IsWebConnected)
            {
                UpdateAvailableVisibility = Visibility.Collapsed;
                NoConnectionVisibility = Visibility.Visible;
                VersionVisibility = Visibility.Visible;
                NoNewUpdatesVisibility = Visibility.Collapsed;
            }

            if (_IsWebConnected && _IsUpdateListEmpty)
            {
                UpdateAvailableVisibility = Visibility.Collapsed;
                NoConnectionVisibility = Visibility.Collapsed;
                VersionVisibility = Visibility.Visible;
                NoNewUpdatesVisibility = Visibility.Visible;
            }

            if (_IsWebConnected && !_IsUpdateListEmpty)
            {
                UpdateAvailableVisibility = Visibility.Visible;
                NoConnectionVisibility = Visibility.Collapsed;
                VersionVisibility = Visibility.Collapsed;
                NoNewUpdatesVisibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Synchronous first query that only decides whether there is anything to offer; the rows
        /// themselves come from the background query.
        /// </summary>
        private void SetWebListUpdate()
        {

            IEnumerable<WebUpdate> tmpWebUpdateList = webMan.GetWebUpdates();

            if (tmpWebUpdateList != null)
            {
                // Requires the returned sequence to be a List<WebUpdate>, since the result of the
                // as cast is dereferenced directly.
                int count = (tmpWebUpdateList as List<WebUpdate>).Count;

                // A download already flagged as ready to install also counts. With a count of 0
                // and the flag set, the full window still shows.
                if ((count > 0) || UpdaterSession.Instance.GetInstallReadyFlag())
                {
                    _IsUpdateListEmpty = false;
                }
            }
            else
            {
                _IsUpdateListEmpty = true;
            }
        }

        /// <summary>
        /// Either no connection or nothing to offer gives 400 by 200; only a connected session with
        /// updates gives 785 by 400.
        /// </summary>
        private void SetWindowSize()
        {
            if (!_IsWebConnected || _IsUpdateListEmpty)
            {
                Width = WindowSize.SMALL_WINDOW_WIDTH;
                Height = WindowSize.SMALL_WINDOW_HEIGHT;
            }
            else
            {
                Width = WindowSize.LARGE_WINDOW_WIDTH;
                Height = WindowSize.LARGE_WINDOW_HEIGHT;
            }
        }
        /// <summary>
        /// Runs on a worker thread and only swaps the list reference, leaving collection and
        /// control changes to the completion handler on the UI thread.
        /// </summary>
        private void BackgroundWorker_PollForUpdates(object sender, DoWorkEventArgs e)
        {
            IEnumerable<WebUpdate> tmpWebUpdateList = webMan.GetWebUpdates();

            if (tmpWebUpdateList != null)
            {
                WebUpdateList = tmpWebUpdateList as List<WebUpdate>;
            }
        }
        /// <summary>
        /// Only entries with IsUpdate true become rows, so the list can end up empty even when the
        /// first query counted items. Mode handling runs after the rows exist because it inspects
        /// them.
        /// </summary>
        private void BackgroundWorker_UpdatePollCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            foreach (WebUpdate webUpdate in WebUpdateList)
            {
                if (webUpdate.IsUpdate == true)
                {
                    WebUpdateVMList.Add(new WebUpdateVM(webUpdate, UpdaterSession.Instance.Mode));
                }
            }

            SetFormByMode();
            lvUpdates.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// In Install and every other interactive mode, the install button is enabled only when a
        /// ready download is flagged and the list view holds rows. Install mode also shows the
        /// install-checkbox header, while the other interactive modes hide it.
        /// </summary>
        private void SetFormByMode()
        {
            switch (UpdaterSession.Instance.Mode)
            {
                case AppMode.SilentDownload:
                    ExecuteSilentDownload();
                    break;
                case AppMode.AutoInstall:
                    ExecuteAutoInstall();
                    break;

                case AppMode.Install:
                    lblInstallCheckboxHeader.Visibility = Visibility.Visible;
                    if ((UpdaterSession.Instance.GetInstallReadyFlag() && lvUpdates.Items.Count > 0) == true)
                    {
                        btnInstall.IsEnabled = true;
                    }
                    else
                    {
                        btnInstall.IsEnabled = false;
                    }
                    break;
                default:
                    lblInstallCheckboxHeader.Visibility = Visibility.Collapsed;
                    if ((UpdaterSession.Instance.GetInstallReadyFlag() && lvUpdates.Items.Count > 0) == true)
                    {
                        btnInstall.IsEnabled = true;
                    }
                    else
                    {
                        btnInstall.IsEnabled = false;
                    }
                    break;
            }

        }
        /// <summary>
        /// Executes only the first row whose download is complete, then shuts down whether or not
        /// one was found; rows not yet downloaded are not fetched here.
        /// </summary>
        private void ExecuteAutoInstall()
        {
            List<WebUpdateVM> completedUpdateList = new List<WebUpdateVM>();

            foreach (WebUpdateVM webUpdateVM in WebUpdateVMList)
            {
                if (webUpdateVM.IsDownloadComplete())
                {
                    completedUpdateList.Add(webUpdateVM);
                }
            }

            if (completedUpdateList.Count > 0)
            {
                completedUpdateList[0].Execute(false);
            }

            System.Windows.Application.Current.Shutdown();
        }
        /// <summary>
        /// Starts a chain that downloads rows one at a time. Each completion returns through
        /// WebUpdate_OnSilentDownloadComplete to PushCompletionToUIThread, which starts the next
        /// row and shuts the application down after the last. An empty list starts nothing.
        /// </summary>
        private void ExecuteSilentDownload()
        {
            _CurrentDownloadIndex = 0;

            if (WebUpdateVMList.Count > 0)
            {
                // A first row that is already downloaded is skipped by advancing straight to the
                // next one.
                if (WebUpdateVMList[_CurrentDownloadIndex].IsDownloadComplete())
                {
                    PushCompletionToUIThread();
                }
                else
                {
                    try
                    {
                        WebUpdateVMList[_CurrentDownloadIndex].OnDownloadComplete += new EventHandler<WebUpdateCompleteArgs>(WebUpdate_OnSilentDownloadComplete);
                        WebUpdateVMList[_CurrentDownloadIndex].Download(true, false, string.Empty);
                    }
                    catch (Exception)
                    {
                        // A download that throws counts as finished, so the chain moves on instead
                        // of stalling on that row.
                        PushCompletionToUIThread();
                    }
                }
            }
        }
        /// <summary>
        /// Advances the silent chain by one row. It is called on the UI thread from the completion
        /// handler, and directly when a row is skipped or its download throws. With three rows: row
        /// 0 finishes, the index becomes 1 and row 1 starts; after row 2 the index reaches 3 and
        /// the application shuts down.
        /// </summary>
        private void PushCompletionToUIThread()
        {
            lock (this)
            {
                _CurrentDownloadIndex++;
                if (_CurrentDownloadIndex >= WebUpdateVMList.Count)
                {
                    Application.Current.Shutdown();
                }
                else
                {
                    try
                    {
                        WebUpdateVMList[_CurrentDownloadIndex].OnDownloadComplete += new EventHandler<WebUpdateCompleteArgs>(WebUpdate_OnSilentDownloadComplete);
                        WebUpdateVMList[_CurrentDownloadIndex].Download(true, false, string.Empty);
                    }
                    catch (Exception)
                    {
                        // Consecutive throws recurse once per row until the index passes the end
                        // of the list.
                        PushCompletionToUIThread();
                    }
                }
            }
        }
        /// <summary>
        /// Touches a control, so it must run on the UI thread; it is reached only after an
        /// interactive download succeeds.
        /// </summary>
        private void PushDownloadCompleteToUIThread()
        {
            btnInstall.IsEnabled = true;
        }

        /// <summary>
        /// Reads the file version of &lt;ApplicationBase&gt;\&lt;brand&gt;.exe into _FullVersion;
        /// for brand TALRELIO that is the file of that name in the application folder. Any failure
        /// leaves _FullVersion empty and the window still opens.
        /// </summary>
        private void GetVersionInfo()
        {
            FileVersionInfo aFileVersionInformation;
            string pathExeDir = string.Empty;
            string fullPath = string.Empty;

            pathExeDir = System.AppDomain.CurrentDomain.SetupInformation.ApplicationBase;

            if (pathExeDir != null)
            {
                fullPath = string.Format("{0}\\{1}.exe", pathExeDir, _Brand);
                if (fullPath != null)
                {
                    try
                    {
                        aFileVersionInformation = FileVersionInfo.GetVersionInfo(fullPath);
                        if ((aFileVersionInformation != null) && (aFileVersionInformation.FileVersion != null))
                        {
                            _FullVersion = aFileVersionInformation.FileVersion;
                        }
                    }
                    catch (Exception)
                    {
                        // Continue even though version information
                        // could not be obtained.
                    }
                }
            }
        }

        /// <summary>
        /// Prefixes the localized up-to-date text with the brand and short version; GetFullBrand
        /// never returns null, so only a missing UpToDate leaves this empty.
        /// </summary>
        private string GetDisplayUpToDateString()
        {
            string tmpUpToDateString = "";
            if ((GetFullBrand() != null) && (UpToDate != null))
            {
                tmpUpToDateString = string.Format("{0} {1}", GetFullBrand(), UpToDate);
            }
            return tmpUpToDateString;
        }

        private string GetFullBrand()
        {
            string fullBrand = string.Empty;
            string fullBrandName = string.Empty;

            if ((_FullVersion != null) && (_Brand != null))
            {
                if (_Brand == TALRELIO)
                {
                    fullBrandName = _Brand;
                }
                else
                {
                    fullBrandName = OBRIREX;
                }
                string shortVersion = _FullVersion.Length >= 4 ? _FullVersion.Substring(0, 4) : _FullVersion;
                fullBrand = string.Format("{0} {1}", fullBrandName, shortVersion);
            }
            return fullBrand;
        }

        /// <summary>
        /// Maps the session's brand code: RS to TALRELIO, BT to SOLUS, and anything else or null to
        /// empty. Empty makes GetFullBrand use OBRIREX and makes GetVersionInfo look for a file
        /// named only .exe.
        /// </summary>
        private void GetBrand()
        {
            string brand = string.Empty;
            string brandName = UpdaterSession.Instance.BrandName;

            if (brandName != null)
            {
                if (brandName == "RS")
                {
                    brand = TALRELIO;
                }
                if (brandName == "BT")
                {
                    brand = SOLUS;
                }
            }

            _Brand = brand;
        }

        /// <summary>
        /// Uses the full version string, not the four-character form, after the localized
        /// current-version label.
        /// </summary>
        private string GetDisplayCurrentVersionString()
        {
            string tmpDisplayCurrentVersionString = string.Empty;

            if ((CurrentVersion != null) && (_FullVersion != null))
            {
                tmpDisplayCurrentVersionString = string.Format("{0} {1}", CurrentVersion, _FullVersion);
            }
            return tmpDisplayCurrentVersionString;
        }

        /// <summary>
        /// Uses the same brand prefix as the up-to-date text, followed by the localized
        /// no-connection message.
        /// </summary>
        private string GetIsNotConnectedString()
        {
            string isNotConnectedString = string.Empty;
            if ((GetFullBrand() != null) && (NoInternetConnection != null))
            {
                isNotConnectedString = string.Format("{0} {1}", GetFullBrand(), NoInternetConnection);
            }
            return isNotConnectedString;
        }

        #region Properties
        /// <summary>
        /// Localized texts filled once in the constructor; as plain auto-properties they raise no
        /// change notification.
        /// </summary>
        public ObjectName NameHeader { get; set; }
        public ObjectName DownloadSizeHeader { get; set; }
        public ObjectName SeverityHeader { get; set; }
        public ObjectName ReleaseDateHeader { get; set; }
        public ObjectName InstallCheckboxHeader { get; set; }
        public ObjectName DownloadButtonContent { get; set; }
        public ObjectName CompleteOnlyContent { get; set; }
        public ObjectName CloseButtonContent { get; set; }
        public ObjectName InstallButtonContent { get; set; }
        public ObjectName LoadingContent { get; set; }
        public ObjectName NoInternetConnection { get; set; }
        public ObjectName CurrentVersion { get; set; }
        public ObjectName UpToDate { get; set; }
        public string DisplayUpToDateString { get; set; }
        public string DisplayIsNotConnectedString { get; set; }
        public string BrandVersion { get; set; }
        public string DisplayCurrentVersionString { get; set; }
        public Visibility UpdateAvailableVisibility { get; set; }
        public Visibility VersionVisibility { get; set; }
        public Visibility NoConnectionVisibility { get; set; }
        public Visibility NoNewUpdatesVisibility { get; set; }


        /// <summary>
        /// The one property in this region that notifies, so a switch to right-to-left reaches
        /// bound elements.
        /// </summary>
        public FlowDirection CurrentFlowDirection
        {
            get { return _currentFlowDirection; }
            set
            {
                _currentFlowDirection = value;
                this.OnPropertyChanged("CurrentFlowDirection");
            }
        }
        #endregion

        #region Event Handling
        /// <summary>
        /// Asks every row to cancel its update before the base class handles the closing.
        /// </summary>
        protected override void OnClosing(CancelEventArgs e)
        {
            foreach (WebUpdateVM webUpdateVM in WebUpdateVMList)
            {
                webUpdateVM.CancelUpdate();
            }

            base.OnClosing(e);
        }
        /// <summary>
        /// Executes only the first row queued for install, waits 1.5 seconds on the UI thread, then
        /// shuts the application down; with no queued rows it only restores the cursor.
        /// </summary>
        private void btnInstall_Click(object sender, RoutedEventArgs e)
        {
            Mouse.OverrideCursor = Cursors.Wait;

            List<WebUpdateVM> updateList = new List<WebUpdateVM>();

            foreach (WebUpdateVM webUpdateVM in WebUpdateVMList)
            {
                if (webUpdateVM.IsQueuedForInstall)
                {
                    updateList.Add(webUpdateVM);
                }
            }

            if (updateList.Count > 0)
            {
                updateList[0].Execute(false);
                System.Threading.Thread.Sleep(1500);
                Application.Current.Shutdown();
            }

            Mouse.OverrideCursor = null;
        }
        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            Application.Current.Shutdown();
        }
        /// <summary>
        /// Each row's button carries its WebUpdateVM as DataContext; any exception, including one
        /// from a missing or different DataContext, ends in the error message box.
        /// </summary>
        private void btnDownload_Click(object sender, RoutedEventArgs e)
        {
            Button downloadButton = sender as Button;

            try
            {
                WebUpdateVM updateRequest = (downloadButton.DataContext as WebUpdateVM);
                updateRequest.OnDownloadComplete += new EventHandler<WebUpdateCompleteArgs>(WebUpdate_OnDownloadComplete);
                updateRequest.Download(true, false, string.Empty);
            }
            catch (Exception)
            {
                System.Windows.MessageBox.Show("An error occurred during the download, please try again later.", "Download Error", MessageBoxButton.OK, MessageBoxImage.Information);
            }
        }
        /// <summary>
        /// May be raised off the UI thread, hence the CheckAccess test before touching the install
        /// button; a failed result changes nothing.
        /// </summary>
        private void WebUpdate_OnDownloadComplete(object sender, WebUpdateCompleteArgs e)
        {
            if (e.Result == ERR_RESULT_SUCCESS)
            {
                UpdaterSession.Instance.SetInstallReadyFlag(true);
                if (!ThreadManager.MainThread.CheckAccess())
                {
                    ThreadManager.MainThread.Invoke(new DownloadCompleteDelegate(PushDownloadCompleteToUIThread));
                }
                else
                {
                    PushDownloadCompleteToUIThread();
                }
            }
        }
        /// <summary>
        /// Advances the chain whatever the result, so one failed download does not stop the rest.
        /// Dispatcher.Invoke blocks this thread until PushCompletionToUIThread has returned.
        /// </summary>
        private void WebUpdate_OnSilentDownloadComplete(object sender, WebUpdateCompleteArgs e)
        {
            if (e.Result == ERR_RESULT_SUCCESS)
            {
                UpdaterSession.Instance.SetInstallReadyFlag(true);
            }

            this.Dispatcher.Invoke(new DownloadCompleteDelegate(PushCompletionToUIThread));
        }


        private delegate void DownloadCompleteDelegate();
        /// <summary>
        /// only display completed downloads in the listview
        /// </summary>
        /// <param name="item"></param>
        /// <returns></returns>
        private bool FilterOutUncomplete(object item)
        {
            // Rows in any state other than Downloaded are hidden while the filter is set.
            if ((item as WebUpdateVM).State == DownloadState.Downloaded)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Sets the filter on the default view shared by every control bound to the same source, so
        /// the list at once hides rows that are not Downloaded; unchecking clears the filter to
        /// show all rows again.
        /// </summary>
        private void chkCompleteOnly_Checked(object sender, RoutedEventArgs e)
        {
            CollectionViewSource.GetDefaultView(this.lvUpdates.ItemsSource).Filter = FilterOutUncomplete;
        }

        private void chkCompleteOnly_Unchecked(object sender, RoutedEventArgs e)
        {
            CollectionViewSource.GetDefaultView(this.lvUpdates.ItemsSource).Filter = null;
        }
        #endregion

        #region INotifyProperty Members

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raises PropertyChanged with the given name; when no handler is attached, nothing is
        /// listening yet and the call does nothing.
        /// </summary>
        public void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        #endregion
    }
}
