/*
 * Drives a dialog that checks for, downloads and installs an application update through a
 * WebUpdateSession. Initialize reads connection settings from configuration, creates the session
 * and the commands, and, once an internet check succeeds, starts a one-shot timer whose handler
 * asks the session whether an update exists and sets its state. Every change of the session's
 * CurrentState raises PropertyChanged, which UpdateUI turns into headings and visibility flags, so
 * the session state alone decides what the view shows and which commands can run. Download, cancel
 * and install move the session between ReadyToDownload, Downloading, ReadyToInstall and
 * Installing, and report each outcome back through the session's post calls.
 */
using DRANOZA.DevOps.Agents.JALLERIX.Models;
using DRANOZA.DevOps.Common.API.Models;
using Prism.Commands;
using Prism.Services.Dialogs;
using CyveZo.Fuse2.StringService.Interfaces;
using CyveZo.Fuse2.UICommon;
using CyveZo.Fuse3.Automation.WebUpdate;
using CyveZo.Fuse3.Configuration.Interfaces;
using CyveZo.Fuse3.Dialogs.Interfaces;
using CyveZo.Fuse3.Logging;
using CyveZo.Fuse3.Logging.Interfaces;
using CyveZo.Fuse3.Presentation.Commands;
using CyveZo.Fuse3.Presentation.Interfaces;
using CyveZo.Fuse3.Theme;
using CyveZo.XPlatform.Logging.Interfaces;
using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Security;
using System.Threading;
using System.Threading.Tasks;
using System.Timers;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;
using Timer=System.Timers.Timer;

namespace CyveZo.Fuse2.Notifications.ViewModels
{
    /// <summary>
    /// View model bound to the update dialog. Its visibility flags are rebuilt from the session
    /// state on every state change, so a flag set from outside lasts only until the next
    /// transition.
    /// </summary>
    public class WebUpdateViewModel : BaseViewModel
    {
        #region Run Time Strings

        /// <summary>
        /// Keys of localized strings, registered with AddStrings during Initialize and read back
        /// through GetString; the values are lookup keys, not display text.
        /// </summary>
        private class RunTimeStringIDs
        {
            #region Constants

            public const string WebUpdater = "3573";
            public const string Searching = "9025";
            public const string UpdateAvailable = "9026";
            public const string UpdateSizeAndDateTemplate = "9027";
            public const string Download = "3606";
            public const string Close = "3608";
            public const string Install = "3609";
            public const string Loading = "3650";
            public const string UpToDate = "8902";
            public const string CurrentVersion = "8903";
            public const string NoInternetConnection = "8904";
            public const string DownloadErrorTitle = "9041";
            public const string DownloadErrorMessage = "9042";
            public const string InstallWarningMessage = "10159";
            public const string Cancel = "2190";
            public const string Unpacking = "10676";
            public const string Downloading = "10677";
            public const string Launching = "10678";
            public const string ClosingForUpdate = "10679";
            public const string InfoForUpdate = "10682";
            public const string UpdateErrorTitle = "10683";
            public const string UpdateErrorMessage = "10684";
            public const string WhatsNew = "10829";
            public const string UpdatesNotSupported = "11093";

            #endregion
        }

        #endregion

        #region Private Fields

        /// <summary>
        /// Preference key under which the What's New address is stored; InitializeUrl reads it from
        /// the preference service.
        /// </summary>
        private const string WHATS_NEW_URL = "WhatsNewURL";
        /// <summary>
        /// Source of application preferences: the session's connection settings, the display name
        /// used in headings, and the process name used to find the executable whose version is
        /// shown.
        /// </summary>
        private readonly IConfigMan                                                  _ConfigMan;

        /// <summary>
        /// Used for process-step and error logging and handed to the session; stored without a null
        /// check.
        /// </summary>
        private readonly ICyveZoLogger                                                 _Logger;
        /// <summary>
        /// Optional. When it is null, InitializeUrl leaves WhatsNewUrl null, so the What's New
        /// command stays disabled and its link hidden.
        /// </summary>
        private readonly DRANOZA.Fitting.Preferences.IPreferenceService                      _PreferenceService;
        /// <summary>
        /// One-shot timer that delays the update search. StartSearchingTimer creates it on first
        /// use and reuses it on later starts; Dispose stops and releases it.
        /// </summary>
        private          Timer?                                                         _SearchTriggerTimer;
        /// <summary>
        /// Holds the update state machine. It is null before Initialize and after Dispose, which is
        /// why most readers use the null-conditional operator.
        /// </summary>
        private          WebUpdateSession?                                              _WebUpdateSession;
        /// <summary>
        /// Cancellation source for the current download, replaced at the start of each download and
        /// signalled by CancelCommandEx.
        /// </summary>
        private          CancellationTokenSource?                                       _Cts;
        private          ICommand?                                                      _CloseCommand;
        /// <summary>
        /// Each command's can-execute test compares the session state with one value, so at most
        /// one of Download, Cancel and Install is enabled at a time.
        /// </summary>
        private          AnalyticsDelegateCommand          _DownloadCommand;
        private          AnalyticsDelegateCommand          _CancelCommand;
        private          AnalyticsDelegateCommand _InstallCommand;
        private          DelegateCommand                                                _WhatsNewCommand;
        /// <summary>
        /// Visibility flags bound by the view; UpdateUI clears them all before turning on the set
        /// for the current state.
        /// </summary>
        private          bool                                                           _ShowProgressSearchingDonut;
        private          bool                                                           _ShowDownloadOption;
        private          bool                                                           _ShowCancelOption;
        private          bool                                                           _ShowInstallOption;
        private          bool                                                           _ShowProgressControl;
        private          bool                                                           _ShowProgressMessage;
        private          bool                                                           _ShowImageState;
        private          bool                                                           _ShowTextHeading2;
        private          bool                                                           _ShowTextHeading3;
        private          bool                                                           _ShowWarningMessageGrid;
        /// <summary>
        /// Text fields start empty so the bound text blocks show nothing before the first UpdateUI.
        /// </summary>
        private          string?                                                        _Heading       = String.Empty;
        private          string?                                                        _Heading2      = String.Empty;
        private          string?                                                        _Heading3      = String.Empty;
        private          string?                                                        _WarningMessage = String.Empty;
        /// <summary>
        /// Percentage from 0 to 100, written only through ReportProgress.
        /// </summary>
        private          double                                                         _ProgressPercentage;
        private          string?                                                        _ProgressMessage = String.Empty;
        private          bool                                                           _ShowWhatsNewUrl;
        private          string?                                                        _WhatsNewUrl;
        private          string?                                                        _LinkCaption     = String.Empty;
        /// <summary>
        /// The Obsolete state switches this to the warning image and nothing in this class sets it
        /// back.
        /// </summary>
        private          ProgressStates _StateImage = ProgressStates.JALLERIXBlue;

        #endregion

        #region Constructors

        /// <summary>
        /// Passes null for every service. Initialize reads from _ConfigMan, so an instance built
        /// this way must not be initialized.
        /// </summary>
        public WebUpdateViewModel() : this(null, null, null, null, null) { }

        /// <summary>
        /// Only stores the services; the session and commands are not created until Initialize
        /// runs.
        /// </summary>
        public WebUpdateViewModel(IStringServiceManager?  stringServiceManager,
                                  ICyveZoDialogService   cyvezoDialogService,
                                  IConfigMan           configMan,
                                  ICyveZoLogger?         logger,
                                  DRANOZA.Fitting.Preferences.IPreferenceService?              preferenceService)
            : base(stringServiceManager,
                   cyvezoDialogService)
        {
            _ConfigMan = configMan;
            _PreferenceService = preferenceService;
            _Logger            = logger!;
        }

        #endregion

        #region Properties

        /// <summary>
        /// Assigned once in Initialize; the private setter raises change notification so bindings
        /// made before Initialize pick up the command.
        /// </summary>
        public ICommand? CloseCommand
        {
            get => _CloseCommand;
            private set => SetProperty(ref _CloseCommand,
                                            value);
        }

        /// <summary>
        /// Enabled only while the session is in ReadyToDownload.
        /// </summary>
        public AnalyticsDelegateCommand DownloadCommand
        {
            get => _DownloadCommand;
            private set => SetProperty(ref _DownloadCommand,
                                            value);
        }

        /// <summary>
        /// Enabled only while the session is in Downloading.
        /// </summary>
        public AnalyticsDelegateCommand CancelCommand
        {
            get => _CancelCommand;
            private set => SetProperty(ref _CancelCommand,
                                            value);
        }

        /// <summary>
        /// Enabled only while the session is in ReadyToInstall.
        /// </summary>
        public AnalyticsDelegateCommand InstallCommand
        {
            get => _InstallCommand;
            private set => SetProperty(ref _InstallCommand,
                                             value);
        }


        /// <summary>
        /// Enabled while WhatsNewUrl is non-empty; ObservesProperty in Initialize re-evaluates it
        /// whenever WhatsNewUrl changes.
        /// </summary>
        public DelegateCommand WhatsNewCommand
        {
            get => _WhatsNewCommand;
            private set => SetProperty(ref _WhatsNewCommand,
                                            value);
        }

        /// <summary>
        /// Main line of the dialog, set per state by UpdateUI. The Installing state does not set
        /// it, so the text from ReadyToInstall stays in place.
        /// </summary>
        public string? Heading
        {
            get => _Heading;
            set => SetProperty(ref _Heading,
                                      value);
        }

        /// <summary>
        /// Second line: version text, update name or the unsupported notice, depending on the
        /// state.
        /// </summary>
        public string? Heading2
        {
            get => _Heading2;
            set => SetProperty(ref _Heading2,
                                      value);
        }

        /// <summary>
        /// Third line, filled from the size-and-date template in the three update-available states.
        /// </summary>
        public string? Heading3
        {
            get => _Heading3;
            set => SetProperty(ref _Heading3,
                                      value);
        }

        /// <summary>
        /// Filled by DisplayUpdateInfo when a download or install is under way or ready.
        /// </summary>
        public string? WarningMessage
        {
            get => _WarningMessage;
            set => SetProperty(ref _WarningMessage,
                                      value);
        }

        /// <summary>
        /// Shown only during Searching.
        /// </summary>
        public bool ShowProgressSearchingDonut
        {
            get => _ShowProgressSearchingDonut;
            set => SetProperty(ref _ShowProgressSearchingDonut,
                                      value);
        }

        /// <summary>
        /// Shown only in ReadyToDownload.
        /// </summary>
        public bool ShowDownloadOption
        {
            get => _ShowDownloadOption;
            set => SetProperty(ref _ShowDownloadOption,
                                      value);
        }

        /// <summary>
        /// Shown only in Downloading.
        /// </summary>
        public bool ShowCancelOption
        {
            get => _ShowCancelOption;
            set => SetProperty(ref _ShowCancelOption,
                                      value);
        }

        /// <summary>
        /// Shown in ReadyToInstall and Installing; during Installing the command itself stays
        /// disabled.
        /// </summary>
        public bool ShowInstallOption
        {
            get => _ShowInstallOption;
            set => SetProperty(ref _ShowInstallOption,
                                      value);
        }

        /// <summary>
        /// Shown in Downloading and Installing, where ProgressPercentage is updated.
        /// </summary>
        public bool ShowProgressControl
        {
            get => _ShowProgressControl;
            set => SetProperty(ref _ShowProgressControl,
                                      value);
        }

        public bool ShowProgressMessage
        {
            get => _ShowProgressMessage;
            set => SetProperty(ref _ShowProgressMessage,
                                      value);
        }

        /// <summary>
        /// Shown in NoUpdates and Obsolete, together with StateImage.
        /// </summary>
        public bool ShowImageState
        {
            get => _ShowImageState;
            set => SetProperty(ref _ShowImageState,
                                      value);
        }

        public bool ShowTextHeading2
        {
            get => _ShowTextHeading2;
            set => SetProperty(ref _ShowTextHeading2,
                                      value);
        }

        public bool ShowTextHeading3
        {
            get => _ShowTextHeading3;
            set => SetProperty(ref _ShowTextHeading3,
                                      value);
        }

        public bool ShowWarningMessageGrid
        {
            get => _ShowWarningMessageGrid;
            set => SetProperty(ref _ShowWarningMessageGrid,
                                      value);
        }

        /// <summary>
        /// Private setter: only ReportProgress writes it, converting a 0–1 fraction to a
        /// percentage.
        /// </summary>
        public double ProgressPercentage
        {
            get => _ProgressPercentage;
            private set => SetProperty(ref _ProgressPercentage,
                                              value);
        }

        /// <summary>
        /// Status text under the progress bar: downloading, unpacking, launching or closing.
        /// </summary>
        public string? ProgressMessage
        {
            get => _ProgressMessage;
            set => SetProperty(ref _ProgressMessage,
                                      value);
        }

        /// <summary>
        /// Recomputed by UpdateUI from CanLaunchWhatsNewPage, so the link is hidden whenever no
        /// address is configured.
        /// </summary>
        public bool ShowWhatsNewUrl
        {
            get => _ShowWhatsNewUrl;
            set => SetProperty(ref _ShowWhatsNewUrl,
                                      value);
        }

        /// <summary>
        /// Address opened by WhatsNewCommand; changes re-evaluate the command through
        /// ObservesProperty.
        /// </summary>
        public string? WhatsNewUrl
        {
            get => _WhatsNewUrl;
            set => SetProperty(ref _WhatsNewUrl,
                                      value);
        }

        /// <summary>
        /// Caption of the What's New link, set only in the Obsolete state.
        /// </summary>
        public string? LinkCaption
        {
            get => _LinkCaption;
            set => SetProperty(ref _LinkCaption,
                                      value);
        }

        /// <summary>
        /// Image shown in NoUpdates and Obsolete.
        /// </summary>
        public ProgressStates StateImage
        {
            get => _StateImage;
            set => SetProperty(ref _StateImage,
                                      value);
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Runs the action at once when called on the dispatcher thread, otherwise queues it
        /// asynchronously at the given priority (DataBind by default) without waiting. A null
        /// action is ignored.
        /// </summary>
        static void RunOnUIThread(Action? action,
                                  System.Windows.Threading.DispatcherPriority priority = System.Windows.Threading.DispatcherPriority.DataBind)
        {
            if (action != null)
            {
                Dispatcher dispatcher = Application.Current.Dispatcher;

                if (dispatcher.CheckAccess())
                {
                    action.Invoke();
                }
                else
                {
                    dispatcher.BeginInvoke(priority, action);
                }
            }
        }

        /// <summary>
        /// One-time setup guarded by IsInitialized. IsInitialized becomes true only inside the
        /// continuation of the internet check, whether or not the check finds a connection.
        /// </summary>
        public override void Initialize()
        {
            if (!IsInitialized)
            {
                base.Initialize();

                //register runTimeStrings
                AddStrings(typeof(RunTimeStringIDs));

                // Configure low-level (.net 4.x) network interface:
                ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;

                // These settings are passed unchanged to the WebUpdateSession constructor.
                string devOpsUri = _ConfigMan.GetApplicationPreference("DevOpsURI");
                string devOpsKey = _ConfigMan.GetApplicationPreference("DevOpsKey");
                string brand     = _ConfigMan.GetApplicationPreference("Brand");
                string market    = _ConfigMan.GetApplicationPreference("Market");
                string version   = _ConfigMan.GetApplicationPreference("ProductVersion");
                string dbVer     = _ConfigMan.GetApplicationPreference("DevOpsMarketDbVersion");

                // For FT the dbVer has been set to an empty string rather than a valid number like JALLERIX has, so need to handle this case
                if (String.IsNullOrEmpty(dbVer))
                {
                    dbVer = "0";
                }

                // The handler is attached before any state is set here, so UpdateUI runs for every
                // later transition, including Searching below.
                _WebUpdateSession                =  new WebUpdateSession(devOpsUri, devOpsKey, brand, market, version, dbVer, _Logger);
                _WebUpdateSession.PropertyChanged += WebUpdateSession_PropertyChanged;

                // The command bodies are asynchronous tasks and are started through Await rather
                // than awaited by the command.
                CloseCommand = new DelegateCommand(() => CloseCommandEx().Await());

                // Arguments are the action, the can-execute test, the automation id and the
                // analytics category.
                DownloadCommand = new
                (
                    () => DownloadCommandEx().Await(),
                    CanExecuteDownloadCommand,
                    WebUpdatetAutomationIds.Download,
                    Category.UserInteraction
                 );

                // Cancel is synchronous, so it is passed directly rather than wrapped.
                CancelCommand = new
                (
                    CancelCommandEx,
                    CanExecuteCancelCommand,
                    WebUpdatetAutomationIds.CancelDownload,
                    Category.UserInteraction
                 );

                InstallCommand = new
                (
                    () => InstallCommandEx().Await(),
                    CanExecuteInstallCommand,
                    WebUpdatetAutomationIds.Install,
                    Category.UserInteraction
                 );

                // ObservesProperty makes Prism raise CanExecuteChanged whenever WhatsNewUrl
                // changes.
                WhatsNewCommand = new DelegateCommand(LaunchWhatsNewPage,
                                                      CanLaunchWhatsNewPage).ObservesProperty(() => WhatsNewUrl);

                // The URL is loaded before the first UpdateUI so link visibility is correct from
                // the first render.
                InitializeUrl();
                // Renders whatever state the new session starts in, before the internet check
                // completes.
                UpdateUI();

                // With a connection, the state becomes Searching, which shows the progress donut,
                // and the search starts 250 ms later on the timer. Without one, the session keeps
                // its current state.
                _WebUpdateSession.IsInternetUp()
                                 .Await(isConnected =>
                                        {
                                            if (isConnected)
                                            {
                                                _WebUpdateSession.CurrentState = WebUpdateSession.State.Searching;
                                                StartSearchingTimer(250);
                                            }

                                            IsInitialized = true;
                                        });
            }
        }

        /// <summary>
        /// A download still running when the dialog closes is cancelled, so it does not go on after
        /// the dialog has gone.
        /// </summary>
        public override Task OnDialogClosed()
        {
            if (_WebUpdateSession?.CurrentState == WebUpdateSession.State.Downloading)
            {
                CancelCommandEx();
            }

            return base.OnDialogClosed();
        }

        /// <summary>
        /// Only CurrentState changes rebuild the view; other session property changes are ignored.
        /// </summary>
        private void WebUpdateSession_PropertyChanged(object?                 sender,
                                                      System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(WebUpdateSession.CurrentState))
            {
                UpdateUI();
            }
        }

        /// <summary>
        /// Runs only once, and only after Initialize completed, because it clears IsInitialized
        /// first.
        /// </summary>
        public override void Dispose()
        {
            if (IsInitialized)
            {
                IsInitialized = false;

                // Unsubscribed first so state changes made while tearing down never reach
                // UpdateUI.
                _WebUpdateSession.PropertyChanged -= WebUpdateSession_PropertyChanged;

                // timer
                _SearchTriggerTimer?.Stop();
                _SearchTriggerTimer?.Dispose();
                _SearchTriggerTimer = null;

                // cancellation token source
                _Cts?.Dispose();

                // The session is released and nulled last among the owned objects; handlers still
                // pending afterwards see null and do nothing.
                _WebUpdateSession?.Dispose();
                _WebUpdateSession = null;

                base.Dispose();
            }
        }

        #endregion

        /// <summary>
        /// Disabled whenever the session is null or not in Downloading.
        /// </summary>
        private bool CanExecuteCancelCommand()
        {
            return _WebUpdateSession?.CurrentState == WebUpdateSession.State.Downloading;
        }

        /// <summary>
        /// Signals the token and moves the state back to ReadyToDownload at once, without waiting
        /// for DownloadCommandEx. That method then finishes its await and handles whatever result
        /// the session returns.
        /// </summary>
        private void CancelCommandEx()
        {
            _Cts?.Cancel();

            _WebUpdateSession.CurrentState = WebUpdateSession.State.ReadyToDownload;
        }

        /// <summary>
        /// Disabled whenever the session is null or not in ReadyToDownload.
        /// </summary>
        private bool CanExecuteDownloadCommand()
        {
            return _WebUpdateSession?.CurrentState == WebUpdateSession.State.ReadyToDownload;
        }

        /// <summary>
        /// Converts a fraction to a percentage: 0.25 becomes 25. It is used both as the
        /// Progress&lt;float&gt; callback and called directly by Unzip and InstallCommandEx.
        /// </summary>
        private void ReportProgress(float value)
        {
            ProgressPercentage = value * 100.0f;
        }


        /// <summary>
        /// Negative codes reported through the session's post calls for failures detected here; 0
        /// reports success, and LaunchUpdate returns Win32 codes, which are non-negative except for
        /// ERROR_UKNOWN.
        /// </summary>
        enum ApiEventErrorCodes
        {
            Download_NoLocalZip        = -101,
            Download_NoTempZip         = -102,
            Download_Cancelled         = -103,
            Unhandled_Exception        = -104,
            Install_ZipFail            = -105,
        }

        /// <summary>
        /// Downloads the update through the session and sorts the result into cancelled, unhandled
        /// error, missing file or success. Every failure posts the download end with its code,
        /// shows the error box and returns to ReadyToDownload; success records the zip path and
        /// moves to ReadyToInstall. The error strings are fetched before the try so the catch can
        /// use them too.
        /// </summary>
        private async Task DownloadCommandEx()
        {
            string errorTitle = GetString(RunTimeStringIDs.DownloadErrorTitle).StringValue;
            string errorMessage = GetString(RunTimeStringIDs.DownloadErrorMessage).StringValue;
            DownloadInfo? downloadInfo = null;
            try
            {
                // Set before the await so the progress bar and Cancel button appear and Download
                // is disabled while the download runs.
                _WebUpdateSession!.CurrentState = WebUpdateSession.State.Downloading;

                // Progress<T> captures the current synchronization context, so ReportProgress runs
                // on the UI thread while this command was started from it.
                Progress<float> progress = new Progress<float>(ReportProgress);
                // A new source for every download, so a cancel from an earlier download does not
                // affect this one.
                _Cts = new CancellationTokenSource();

                downloadInfo = await _WebUpdateSession.DownloadUpdateAsync(progress, _Cts.Token);

                // No state change in this branch: the cancel path already set ReadyToDownload
                // before this point is reached.
                if (downloadInfo.DownloadCancelled == true)
                {
                    _Logger.Log("Operation cancelled", Category.UserInteraction);
                    await _WebUpdateSession.PostDownloadEnd
                        (downloadInfo.EventId!, (int)ApiEventErrorCodes.Download_Cancelled, "Download cancelled.");
                }
                else if (!String.IsNullOrEmpty(downloadInfo.DownloadUnhandledError))
                {
                    _Logger.Log($"Download Unhandled Exception: {downloadInfo.DownloadUnhandledError}", Category.Error);
                    await _WebUpdateSession.PostDownloadEnd
                        (downloadInfo.EventId!, (int)ApiEventErrorCodes.Unhandled_Exception,
                         $"Download Unhandled Exception: {downloadInfo.DownloadUnhandledError}");
                    MessageBox.Show(errorMessage, errorTitle, MessageBoxButton.OK, MessageBoxImage.Information);
                    _WebUpdateSession.CurrentState = WebUpdateSession.State.ReadyToDownload;
                }
                else if (String.IsNullOrEmpty(downloadInfo.LocalFileName) || !File.Exists(downloadInfo.LocalFileName))
                {
                    _Logger.Log($"Download Error - No local zip file after download. LocalFilename: {downloadInfo.LocalFileName}", Category.Error);
                    await _WebUpdateSession.PostDownloadEnd
                        (downloadInfo.EventId!, (int)ApiEventErrorCodes.Download_NoLocalZip,
                         "Download Error: No local zip file after download call.");
                    MessageBox.Show(errorMessage, errorTitle, MessageBoxButton.OK, MessageBoxImage.Information);
                    _WebUpdateSession.CurrentState = WebUpdateSession.State.ReadyToDownload;
                }
                else
                {
                    // The session may map the download to a different path, so the file is checked
                    // again at the path it returns.
                    String? zipFilePath = _WebUpdateSession.GetZipFilename(downloadInfo);

                    if (File.Exists(zipFilePath))
                    {
                        _Logger.Log($"EventID from DownloadInfo: {downloadInfo!.EventId}", Category.UserInteraction);
                        // Code 0 with an empty message reports a successful download.
                        await _WebUpdateSession.PostDownloadEnd(downloadInfo.EventId!, 0, "");

                        // Unzip later reads the archive from CurrentUpdateInfo.LocalFileName, so
                        // the path must be stored before the state changes.
                        _WebUpdateSession.CurrentUpdateInfo.LocalFileName = zipFilePath;
                        // Moving to ReadyToInstall makes UpdateUI show the Install button and
                        // enables InstallCommand.
                        _WebUpdateSession.CurrentState                    = WebUpdateSession.State.ReadyToInstall;

                        FileInfo fi = new FileInfo(zipFilePath);
                        _Logger.Log("zipFile Length: " + fi.Length, Category.ProcessStep);

                        // Hands the session the event id, file name, size, display name and
                        // release date of the downloaded zip.
                        _WebUpdateSession.SetConfigVals(true,
                                                        downloadInfo.EventId,
                                                        fi.Name,
                                                        fi.Length,
                                                        _WebUpdateSession.CurrentUpdateInfo.DisplayName,
                                                        _WebUpdateSession.CurrentUpdateInfo.ReleaseDate);

                        _Logger.Log("CurrentUpdateInfo.Size: " + _WebUpdateSession.CurrentUpdateInfo.Size, Category.ProcessStep);
                        _Logger.Log("CurrentDownloadInfo.ContentLength: " + _WebUpdateSession.CurrentDownloadInfo.ContentLength,
                                    Category.ProcessStep);
                    }
                    else
                    {
                        // This branch covers the case where the download step reported a file but
                        // the session's zip path does not exist.
                        await _WebUpdateSession.PostDownloadEnd
                            (downloadInfo.EventId!, (int)ApiEventErrorCodes.Download_NoTempZip,
                             "Error: zip file not found in %temp% location.");

                        _Logger.Log($"Error - zip file not found in %temp% location: {zipFilePath}", Category.Error);
                        MessageBox.Show(errorMessage, errorTitle, MessageBoxButton.OK, MessageBoxImage.Information);
                        _WebUpdateSession.CurrentState = WebUpdateSession.State.ReadyToDownload;
                    }
                }
            }
            catch (Exception exc)
            {
                // downloadInfo is still null if the exception occurred before the download
                // returned, so a null event id is posted in that case.
                CyveZoLogger.Instance.LogException(exc);
                await _WebUpdateSession!.PostDownloadEnd
                    (downloadInfo?.EventId, (int)ApiEventErrorCodes.Unhandled_Exception, $"Unhandled Exception: {exc.Message}");
                MessageBox.Show(errorMessage, errorTitle, MessageBoxButton.OK, MessageBoxImage.Information);
                _WebUpdateSession!.CurrentState = WebUpdateSession.State.ReadyToDownload;
            }
        }

        /// <summary>
        /// Disabled whenever the session is null or not in ReadyToInstall.
        /// </summary>
        private bool CanExecuteInstallCommand()
        {
            return _WebUpdateSession?.CurrentState == WebUpdateSession.State.ReadyToInstall;
        }

        /// <summary>
        /// Unpacks the downloaded zip, starts its setup program and, if that starts, closes the
        /// dialog with Shutdown set. Any failure posts the install begin with its code and returns
        /// to ReadyToInstall; a declined elevation prompt is posted but shows no error box.
        /// </summary>
        private async Task InstallCommandEx()
        {
            String? unZippedPath;
            String  errorTitle   = GetString(RunTimeStringIDs.UpdateErrorTitle).StringValue;
            String  errorMessage = GetString(RunTimeStringIDs.UpdateErrorMessage).StringValue;
            String? eventID;

            // The event id comes from DevOpsEventId when the session's InstallReadyFlag is set,
            // otherwise from the current download info, which can be null.
            if (_WebUpdateSession!.InstallReadyFlag)
            {
                eventID = _WebUpdateSession.DevOpsEventId;
            }
            else
            {
                eventID = _WebUpdateSession.CurrentDownloadInfo?.EventId;
            }

            try
            {
                // Switching to Installing shows the progress bar with the unpacking message and
                // disables Install.
                _WebUpdateSession.CurrentState = WebUpdateSession.State.Installing;

                Progress<float> progress = new Progress<float>(ReportProgress);
                // The bar starts from zero because it may still hold the download's final
                // percentage.
                ReportProgress(0);

                _Logger.Log("Unpacking zip file to temp...", Category.UserInteraction);
                unZippedPath = String.Empty;
                // Extraction runs on a thread-pool thread so the dialog stays responsive; an empty
                // return value means Unzip failed.
                await Task.Run(() => { unZippedPath = Unzip(); });

                if (String.IsNullOrEmpty(unZippedPath))
                {
                    _Logger.Log("Failed to unpack zip file...", Category.UserInteraction);
                    await _WebUpdateSession.PostInstallBegin
                        (eventID, (int)ApiEventErrorCodes.Install_ZipFail, "Error: Failed to unpack zip file.");
                    MessageBox.Show(errorMessage, errorTitle, MessageBoxButton.OK, MessageBoxImage.Information);
                    _WebUpdateSession.CurrentState = WebUpdateSession.State.ReadyToInstall;
                }
                else
                {
                    ProgressMessage = GetString(RunTimeStringIDs.Launching).StringValue;
                    int launchUpdateResult = LaunchUpdate(unZippedPath);

                    // Only ERROR_SUCCESS leads to shutdown; any other code is treated as a launch
                    // failure.
                    if (launchUpdateResult == (int)WinErrors.ERROR_SUCCESS)
                    {
                        await _WebUpdateSession.PostInstallBegin(eventID, launchUpdateResult, "");
                        _Logger.Log("PostInstallStart Called...", Category.UserInteraction);
                        ProgressMessage = GetString(RunTimeStringIDs.ClosingForUpdate).StringValue;
                        // The closing message stays on screen for 500 ms before the dialog is
                        // asked to close.
                        await Task.Delay(500);

                        // The Shutdown flag is passed to whoever handles the dialog result.
                        DialogParameters.Add("Shutdown", true);
                        await RaiseRequestClose(new DialogResult(ButtonResult.OK, DialogParameters));
                    }
                    else //Failed to launch Update
                    {
                        // 1223 is posted as a cancellation and, by the next check, does not show
                        // the error box; every other code gets the error text and the box.
                        if (launchUpdateResult == (int)WinErrors.ERROR_CANCELLED)
                        {
                            await _WebUpdateSession.PostInstallBegin(eventID, launchUpdateResult,  "Update cancelled.");
                        }
                        else
                        {
                            await _WebUpdateSession.PostInstallBegin(eventID, launchUpdateResult, "Error launching update.");
                        }

                        if (launchUpdateResult != (int)WinErrors.ERROR_CANCELLED)
                        {
                            MessageBox.Show(errorMessage, errorTitle, MessageBoxButton.OK, MessageBoxImage.Information);
                        }

                        _WebUpdateSession.CurrentState = WebUpdateSession.State.ReadyToInstall;
                    }
                }
            }
            catch (Exception exc)
            {
                // Any exception from unpacking, launching or posting ends here and is posted with
                // the unhandled-exception code.
                CyveZoLogger.Instance.LogException(exc);
                await _WebUpdateSession.PostInstallBegin(eventID, (int)ApiEventErrorCodes.Unhandled_Exception,
                                                         $"Unhandled Exception: {exc.Message}");
                MessageBox.Show(errorMessage, errorTitle, MessageBoxButton.OK, MessageBoxImage.Information);
            }
        }

        #region WinErrors

        //Some Win32 error message. ERROR_CANCELLED is generated when User shuts off the F/FT UAC User Account Control prompt.
        enum WinErrors
        {
            /// <summary>
            /// Values returned by LaunchUpdate: 0 when the process started, 1223 for a declined
            /// prompt, -1 for any non-Win32 exception.
            /// </summary>
            ERROR_SUCCESS   = 0,
            ERROR_CANCELLED = 1223,
            ERROR_UKNOWN    = -1,
        }

        #endregion

        #region LaunchUpdate

        /// <summary>
        /// Starts Setup.exe from the unpacked folder with the /FU argument and returns a
        /// Win32-style code. A Win32Exception yields its native code, for example 1223 when the
        /// elevation prompt is declined; any other exception yields -1.
        /// </summary>
        private Int32 LaunchUpdate(String unZippedPath)
        {
            _Logger.Log("Launching exe...", Category.ProcessStep);
            Int32 exitCode = (int)WinErrors.ERROR_SUCCESS;

            try
            {
                if (Directory.Exists(unZippedPath))
                {
                    String   directory = unZippedPath;
                    String   exeName   = Path.Combine(unZippedPath, "Setup.exe");
                    String   arguments = "/FU";
                    Process? myProcess = new Process();
                    myProcess.StartInfo.WorkingDirectory = directory;
                    myProcess.StartInfo.FileName         = exeName;
                    // Sets the working directory again to the same folder as above.
                    myProcess.StartInfo.WorkingDirectory = unZippedPath;
                    myProcess.StartInfo.Arguments        = arguments;
                    myProcess.StartInfo.CreateNoWindow   = true;
                    // Shell execute lets Windows show the elevation prompt that the setup program
                    // may require, and a refusal surfaces as a Win32Exception.
                    myProcess.StartInfo.UseShellExecute  = true;
                    // Start returns false when no new process was started, and the exit code is
                    // then read and logged.
                    bool bRet = myProcess.Start();

                    if (!bRet)
                    {
                        exitCode = myProcess.ExitCode;
                        _Logger.Log("Failed to start process. ExitCode: " + exitCode, Category.ProcessStep);
                    }
                }
                else
                {
                    _Logger.Log("unZippedPath not found: " + unZippedPath, Category.Error);
                }
            }
            catch (System.ComponentModel.Win32Exception exc)
            {
                exitCode = exc.NativeErrorCode;
                _Logger.LogException(exc);
            }
            catch (Exception exc)
            {
                exitCode = (int)WinErrors.ERROR_UKNOWN;
                _Logger.LogException(exc);
            }

            _Logger.Log("LaunchUpdate returning: " + exitCode, Category.ProcessStep);
            return exitCode;
        }

        #endregion

        #region Unzip

        /// <summary>
        /// Extracts the stored zip into a fresh temporary folder and returns that folder with a
        /// trailing separator, or an empty string if any exception occurs. Progress moves after
        /// each entry as a fraction of the total, whether the entry was extracted or skipped.
        /// </summary>
        private string Unzip()
        {
            String unZippedPath = String.Empty;

            try
            {
                _Logger.Log("Unziping...", Category.ProcessStep);
                int fileCount = 0;
                // The path set by DownloadCommandEx or by the session when an earlier download was
                // found.
                string zipToOpen = _WebUpdateSession!.CurrentUpdateInfo.LocalFileName!;
                string destinationPath = GetTempUniqueFolder();
                // The trailing separator keeps the prefix check below exact: without it,
                // C:\Temp\abc would also match a target in C:\Temp\abcd.
                if (!destinationPath.EndsWith($"{Path.DirectorySeparatorChar}", StringComparison.Ordinal))
                {
                    destinationPath += Path.DirectorySeparatorChar;
                }
                using (ZipArchive archive = ZipFile.OpenRead(zipToOpen))
                {
                    _Logger.Log("Zip Opened...", Category.UserInteraction);
                    int totalEntries = archive.Entries.Count;
                    int i            = 1;
                    foreach (ZipArchiveEntry entry in archive.Entries)
                    {
                        _Logger.Log($"Processing entry: {entry.FullName}", Category.UserInteraction);
                        // GetFullPath resolves any ".." segments in the entry name, so the prefix
                        // check compares the real target location.
                        String destinationFile = Path.GetFullPath(Path.Combine(destinationPath,
                                                                               entry.FullName));
                        String destinationDirectory = Path.GetDirectoryName(destinationFile);

                        if (!Directory.Exists(destinationDirectory))
                        {
                            _Logger.Log($"Creating dir: {destinationDirectory}", Category.UserInteraction);
                            Directory.CreateDirectory(destinationDirectory);
                        }

                        // Zip Slip vulnerability check
                        if (destinationFile.StartsWith(destinationPath, StringComparison.Ordinal))
                        {
                            // Directory entries (trailing separator or directory attribute) are not extracted
                            if (entry.FullName.EndsWith("/") || entry.FullName.EndsWith("\\") || (entry.ExternalAttributes & 0x10) == 0x10)
                            {
                                // A directory entry normally has an empty Name, since Name is the
                                // part after the last separator.
                                if (entry.Name.Length == 0)
                                {
                                    _Logger.Log("Skipping dir entry", Category.ProcessStep);
                                }
                                else
                                {
                                    _Logger.Log($"Skipping Unexpected Name specified for dir entry: {entry.Name}", Category.DataError);
                                }
                            }
                            else
                            {
                                // This overload does not overwrite, so two entries with the same
                                // path throw, and the catch then returns an empty path.
                                ZipFileExtensions.ExtractToFile(entry, destinationFile);
                                fileCount++;
                            }
                        }
                        else
                        {
                            _Logger.Log($"Extraction skipped. destinationPath: {destinationFile}", Category.DataError);
                        }

                        // Example: entry 3 of 12 gives 3 / 12 = 0.25, shown as 25 percent. The
                        // cast to float happens before the division, so it is not integer
                        // division.
                        float progress = (float) i++ / totalEntries;
                        ReportProgress(progress);
                    }

                    // Set only after every entry was handled, so a failure part way through still
                    // returns an empty string.
                    unZippedPath = destinationPath;
                    _Logger.Log($"Unziping complete: {fileCount} files.", Category.UserInteraction);
                }
            }
            catch (Exception exc)
            {
                unZippedPath = String.Empty;
                CyveZoLogger.Instance.LogException(exc);
            }

            return unZippedPath;
        }

        #endregion

        #region GetTempFolder

        /// <summary>
        /// Tries up to 100 random names under the temp folder and returns the first one that does
        /// not exist yet; if all 100 exist, the last one tried is returned. The folder itself is
        /// not created here; Unzip creates the directories as entries need them.
        /// </summary>
        private String GetTempUniqueFolder()
        {
            String   folder   = String.Empty;
            int tries = 0;
            while (++tries <= 100)
            {
                String tmpFolder = Path.GetRandomFileName();
                // GetRandomFileName returns a name such as abcdefgh.xyz, and stripping the
                // extension leaves a plain folder name.
                folder = Path.Combine(Path.GetTempPath(), Path.GetFileNameWithoutExtension(tmpFolder));
                folder = Path.GetFullPath(folder); //https://rules.sonarsource.com/csharp/RSPEC-2083

                if (!Directory.Exists(folder))
                {
                    break;
                }
            }

            return folder;
        }

        #endregion
        #region Close

        /// <summary>
        /// Asks the dialog to close with no result, so no Shutdown flag is passed.
        /// </summary>
        private Task CloseCommandEx()
        {
            return RaiseRequestClose(null);
        }

        #endregion

        /// <summary>
        /// Uses the same non-empty test as LaunchWhatsNewPage, so the link visibility and the
        /// command agree.
        /// </summary>
        private bool CanLaunchWhatsNewPage()
        {
            return !string.IsNullOrEmpty(_WhatsNewUrl);
        }

        /// <summary>
        /// Opens the address with shell execute, which hands it to the system's default handler; a
        /// failure is logged and shown, using the inner exception's message when there is one.
        /// </summary>
        private void LaunchWhatsNewPage()
        {
            try
            {
                if (!string.IsNullOrEmpty(WhatsNewUrl))
                {
                    Process.Start(new ProcessStartInfo(WhatsNewUrl){UseShellExecute = true});
                }
            }
            catch (Exception exc)
            {
                CyveZoLogger.Instance.LogException(exc);

                String messageText = $"Cannot launch the What's New webpage: {exc.InnerException?.Message ?? exc.Message}";
                MessageBox.Show(messageText, "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// System.Timers.Timer raises Elapsed on a thread-pool thread, so the handler re-posts
        /// itself to the dispatcher and does its work only on the UI thread. An already downloaded
        /// zip wins over a new download; with neither, the session is asked whether the version is
        /// obsolete.
        /// </summary>
        private async void OnSearchingTriggerTimerElapsed(object sender, ElapsedEventArgs e)
        {
            if (Application.Current.Dispatcher.CheckAccess())
            {
                // AutoReset is off, so this stop only guards against a second firing while the
                // awaits below are pending.
                _SearchTriggerTimer?.Stop();

                // After Dispose the session is null and the result falls back to false;
                // SetCurrentState then does nothing.
                bool updateIsAvailable = await (_WebUpdateSession?.IsUpdateAvailable(true, true) ?? Task.FromResult(false));
                // Checked before updateIsAvailable so a zip already on disk goes straight to
                // ReadyToInstall instead of being downloaded again.
                if (_WebUpdateSession?.WasCurrentUpdateDownloaded(updateIsAvailable, true) == true)
                {
                    _Logger.Log("Update zip was previously downloaded. Ready to install...", Category.UserInteraction);
                    SetCurrentState(WebUpdateSession.State.ReadyToInstall);
                }
                else if (updateIsAvailable)
                {
                    _Logger.Log("New Update available for download...", Category.UserInteraction);
                    SetCurrentState(WebUpdateSession.State.ReadyToDownload);
                }
                else
                {
                    _Logger.Log("No new Updates available...Checking if Obsolete....", Category.UserInteraction);
                    bool isObsolete = await (_WebUpdateSession?.IsObsolete() ?? Task.FromResult(false));
                    if (isObsolete)
                    {
                        SetCurrentState(WebUpdateSession.State.Obsolete);
                    }
                    else
                    {
                        SetCurrentState(WebUpdateSession.State.NoUpdates);
                    }
                }
            }
            else
            {
                await Application.Current.Dispatcher.BeginInvoke
                    ((Action) (() => { OnSearchingTriggerTimerElapsed(sender, e); }));
            }
        }

        /// <summary>
        /// Tolerates a null session because the timer handler can finish after Dispose.
        /// </summary>
        private void SetCurrentState(WebUpdateSession.State state)
        {
            if (_WebUpdateSession != null)
                _WebUpdateSession.CurrentState = state;
        }

        /// <summary>
        /// AutoReset is false, so each Start fires the handler once. A second call stops the
        /// existing timer and restarts it with the new interval instead of creating another one.
        /// </summary>
        private void StartSearchingTimer(int interval = 250)
        {
            // Search for update
            if (_SearchTriggerTimer == null)
            {
                _SearchTriggerTimer          = new Timer(interval);
                _SearchTriggerTimer.AutoReset = false;
                _SearchTriggerTimer.Elapsed  += OnSearchingTriggerTimerElapsed;
            }
            else
            {
                _SearchTriggerTimer.Stop();
                _SearchTriggerTimer.Interval = interval;
            }

            _SearchTriggerTimer.Start();
        }

        /// <summary>
        /// Yields null when no preference service was supplied, which leaves the What's New command
        /// disabled.
        /// </summary>
        private void InitializeUrl()
        {
            var url = _PreferenceService?.GetValue<String>(WHATS_NEW_URL);
            WhatsNewUrl = url;
        }

        /// <summary>
        /// Clears every flag, then enables only those the current state needs and sets its texts.
        /// Headings are not cleared, so text from an earlier state remains in fields that are now
        /// hidden. InvalidateRequerySuggested at the end makes WPF ask every command to re-check
        /// CanExecute.
        /// </summary>
        private void UpdateUI()
        {
            ShowProgressMessage
                = ShowWhatsNewUrl
                    = ShowWarningMessageGrid
                        = ShowTextHeading3
                            = ShowTextHeading2
                                = ShowImageState
                                    = ShowProgressSearchingDonut
                                        = ShowProgressControl
                                            = ShowInstallOption
                                                = ShowCancelOption
                                                    = ShowDownloadOption = false;

            // States without a case here leave every flag false.
            switch (_WebUpdateSession!.CurrentState)
            {
                case WebUpdateSession.State.Searching:
                    Heading = GetString(RunTimeStringIDs.Searching).StringValue;

                    ShowProgressSearchingDonut = true;

                    break;
                // Only the heading is shown; all flags stay false.
                case WebUpdateSession.State.NotConnected:
                    Heading = GetIsNotConnectedString();

                    break;
                case WebUpdateSession.State.NoUpdates:
                    Heading = GetDisplayUpToDateString();
                    Heading2 = GetDisplayCurrentVersionString();

                    ShowTextHeading2 = true;
                    ShowImageState   = true;
                    break;

                case WebUpdateSession.State.Obsolete:
                    // The heading shows the full product name from configuration, and the second
                    // line says updates are not supported.
                    Heading = _ConfigMan.GetApplicationPreference("DisplayNameFull");
                    Heading2 = GetString(RunTimeStringIDs.UpdatesNotSupported).StringValue;
                    StateImage = ProgressStates.JALLERIXBlueWarning;
                    LinkCaption = GetString(RunTimeStringIDs.WhatsNew).StringValue;

                    ShowTextHeading2 = true;
                    ShowImageState = true;
                    ShowWhatsNewUrl = CanLaunchWhatsNewPage();
                    WhatsNewCommand.RaiseCanExecuteChanged();
                    break;
                case WebUpdateSession.State.ReadyToDownload:
                    Heading = GetString(RunTimeStringIDs.UpdateAvailable).StringValue;
                    Heading2 = _WebUpdateSession?.CurrentUpdateInfo?.DisplayName;
                    // The template receives the formatted file size as argument 0 and the short
                    // release date as argument 1, formatted with the current culture.
                    Heading3 = String.Format(CultureInfo.CurrentCulture,
                                             GetString(RunTimeStringIDs.UpdateSizeAndDateTemplate).StringValue,
                                             _WebUpdateSession?.GetFormatedFileSize(),
                                             _WebUpdateSession?.CurrentUpdateInfo?.ReleaseDate.ToShortDateString());

                    // Sets ShowDownloadOption again on the next line.
                    ShowDownloadOption = ShowTextHeading3 = ShowTextHeading2 = true;

                    ShowDownloadOption = true;
                    DownloadCommand.RaiseCanExecuteChanged();

                    ShowWhatsNewUrl = CanLaunchWhatsNewPage();
                    WhatsNewCommand.RaiseCanExecuteChanged();
                    break;

                case WebUpdateSession.State.Downloading:
                    Heading = GetString(RunTimeStringIDs.UpdateAvailable).StringValue;
                    Heading2 = _WebUpdateSession?.CurrentUpdateInfo?.DisplayName;
                    Heading3 = String.Format(CultureInfo.CurrentCulture,
                                             GetString(RunTimeStringIDs.UpdateSizeAndDateTemplate).StringValue,
                                             _WebUpdateSession?.GetFormatedFileSize(),
                                             _WebUpdateSession?.CurrentUpdateInfo?.ReleaseDate.ToShortDateString());

                    // The download itself is not shown as update info until DisplayUpdateInfo adds
                    // the warning grid.
                    ShowProgressMessage = ShowCancelOption = ShowProgressControl = ShowTextHeading3 = ShowTextHeading2 = true;

                    ProgressMessage = GetString(RunTimeStringIDs.Downloading).StringValue;

                    DownloadCommand.RaiseCanExecuteChanged();

                    ShowWhatsNewUrl = CanLaunchWhatsNewPage();

                    CancelCommand.RaiseCanExecuteChanged();
                    DisplayUpdateInfo();
                    break;
                case WebUpdateSession.State.ReadyToInstall:
                    Heading = GetString(RunTimeStringIDs.UpdateAvailable).StringValue;
                    Heading2 = _WebUpdateSession?.CurrentUpdateInfo?.DisplayName;
                    Heading3 = String.Format(CultureInfo.CurrentCulture,
                                             GetString(RunTimeStringIDs.UpdateSizeAndDateTemplate).StringValue,
                                             _WebUpdateSession?.GetFormatedFileSize(),
                                             _WebUpdateSession?.CurrentUpdateInfo?.ReleaseDate.ToShortDateString());

                    ShowInstallOption = ShowTextHeading3 = ShowTextHeading2 = true;

                    InstallCommand.RaiseCanExecuteChanged();

                    ShowWhatsNewUrl = CanLaunchWhatsNewPage();
                    WhatsNewCommand.RaiseCanExecuteChanged();

                    DisplayUpdateInfo();
                    break;

                // Headings are not set here, so those from ReadyToInstall remain. The Install
                // button stays visible but disabled, because InstallCommand requires
                // ReadyToInstall.
                case WebUpdateSession.State.Installing:
                    ShowProgressMessage = ShowProgressControl = ShowInstallOption = ShowTextHeading3 = ShowTextHeading2 = true;

                    ProgressMessage = GetString(RunTimeStringIDs.Unpacking).StringValue;

                    InstallCommand.RaiseCanExecuteChanged();
                    DisplayUpdateInfo();
                    break;
            }

            CommandManager.InvalidateRequerySuggested();
        }

        /// <summary>
        /// Shows the information text displayed while an update is downloading, ready or
        /// installing.
        /// </summary>
        private void DisplayUpdateInfo()
        {
            WarningMessage       = GetString(RunTimeStringIDs.InfoForUpdate).StringValue;
            ShowWarningMessageGrid = true;
        }

        /// <summary>
        /// Joins the full display name and the up-to-date text with a space. If the lookup returns
        /// null the heading becomes an empty string.
        /// </summary>
        private String? GetDisplayUpToDateString()
        {
            String? updated = GetString(RunTimeStringIDs.UpToDate).StringValue;
            String? result  = String.Empty;

            if (updated != null)
                result = $"{_ConfigMan.GetApplicationPreference("DisplayNameFull")} {updated}";

            return result;
        }

        private String? GetDisplayCurrentVersionString()
        {
            String? current = GetString(RunTimeStringIDs.CurrentVersion).StringValue;
            String? result  = String.Empty;
            String? version = GetJallerixExeVersionInfo();

            if (current != null)
                result = $"{current} {version}";

            return result;
        }

        /// <summary>
        /// Same pattern as the up-to-date text: the display name followed by the no-connection
        /// text.
        /// </summary>
        private String? GetIsNotConnectedString()
        {
            String? missConnection = GetString(RunTimeStringIDs.NoInternetConnection).StringValue;
            String? result         = String.Empty;

            if (missConnection != null)
                result = $"{_ConfigMan.GetApplicationPreference("DisplayNameFull")} {missConnection}";

            return result;
        }

        private String GetJallerixExeVersionInfo()
        {
            String versionString = "0.0.0.0";

            String? path = AppDomain.CurrentDomain.SetupInformation.ApplicationBase;

            if (String.IsNullOrEmpty(path ))
            {
                _Logger.Log("Failed to get ApplicationBase path", Category.Error);
                return versionString;
            }

            String exeName = _ConfigMan.GetApplicationPreference("ProcessName") + ".exe";

            String jallerixExe = Path.Combine(path, exeName);

            try
            {
                FileVersionInfo versionInfo = FileVersionInfo.GetVersionInfo(jallerixExe);

                if (String.IsNullOrEmpty(versionInfo.FileVersion))
                {
                    _Logger.Log($"FileVersionInfo.FileVersion is null or empty for {exeName}", Category.Error );
                    return versionString;
                }

                versionString = versionInfo.FileVersion;
            }
            catch (Exception exc)
            {
                _Logger.LogException(exc);
            }

            return versionString;
        }
    }
}
