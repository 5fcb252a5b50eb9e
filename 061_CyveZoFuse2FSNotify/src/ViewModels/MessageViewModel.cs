/*
 * Backs one notification row in the popup. It wraps a Message, resolves its Brand through
 * PopupViewModel, and exposes commands to toggle read state, launch the brand application, open
 * the remove or RF update windows, and open a What's New page. The constructor fixes the order:
 * strings are registered, Message and Brand are set, then the commands are created before
 * UpdateMessageStatus re-queries them and InitializeUrl fills WhatsNewUrl. Read-state changes are
 * not applied here. StartMessageUpdate sets IsUpdating and publishes MessageUpdateStartedEvent for
 * other code to handle. Language, the event aggregator and cloud services all come from
 * PopupViewModel, so a null PopupViewModel leaves them null.
 */
using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using Prism.Commands;
using Prism.Events;
using CyveZo.Fuse2.FSNotify.Events;
using CyveZo.Fuse2.FSNotify.Support;
using CyveZo.Fuse2.MessageService.Interfaces;
using CyveZo.Fuse2.MessageService.Models;
using CyveZo.Fuse2.MessageService.Support;
using CyveZo.Fuse2.RemoteFineTuning;
using CyveZo.Fuse2.StringService.Interfaces;
using CyveZo.Fuse3.Logging.Interfaces;
using CyveZo.XPlatform.Logging.Interfaces;

namespace CyveZo.Fuse2.FSNotify.ViewModels
{
    public class MessageViewModel : BaseViewModel
    {
        /// <param name="popupViewModel"></param>
        /// <param name="message"></param>
        /// <param name="messageUpdater"></param>
        /// <param name="logger"></param>
        /// <param name="isUpdating"></param>
        public MessageViewModel(PopupViewModel popupViewModel, Message message, IMessageUpdater messageUpdater, ICyveZoLogger logger, bool isUpdating = false)
            : base(popupViewModel?.StringServiceManager)
        {
            this._Logger = logger;

            PopupViewModel = popupViewModel;
            IsUpdating = isUpdating;

            // Registers the RunTimeStringIDs constants so that the later GetString calls in
            // UpdateMessageStatus and GetDateTime can resolve them.
            AddStrings(typeof(RunTimeStringIDs));

            _MessageUpdater = messageUpdater;

            if (message != null)
            {
                Message = message;
                // Null when HCPFirstName is null; empty when it is empty.
                DispenserFirstNameInitial = string.IsNullOrEmpty(Message.HCPFirstName) ? Message.HCPFirstName : Message.HCPFirstName.Substring(0, 1);
                // Brand is resolved only when a message is supplied. Without one it stays null,
                // which leaves both tooltips null and makes CanLaunchJALLERIX return false.
                Brand = PopupViewModel?.Brand(Message);
            }

            // Commands must exist before UpdateMessageStatus raises CanExecuteChanged on
            // LaunchJALLERIXCommand. InitializeUrl runs after them so that WhatsNewCommand, which
            // observes WhatsNewUrl, re-queries when the URL is assigned.
            CreateCommands();
            UpdateMessageStatus();
            InitializeUrl();

            // The handler is removed again in Dispose with the same delegate.
            EventAggregator?.GetEvent<DownloadStarted>().Subscribe(OnDownLoadStarted);

        }

        private void OnDownLoadStarted(bool obj)
        {

            // Writes the backing field directly, so no PropertyChanged is raised for IsUpdating or
            // CurrentMessageState. ChangeVisualStateCommand therefore does not re-query from this
            // path.
            this._IsUpdating = true;

        }

        private static uint _WM_JALLERIX_NOTIFY;
        /// <summary>
        /// Registers the window message once and caches its id in a static field shared by every
        /// instance. Zero marks the value as unset, so a zero result from registration is requested
        /// again on the next read.
        /// </summary>
        private static uint WM_JALLERIX_NOTIFY => _WM_JALLERIX_NOTIFY == 0 ? _WM_JALLERIX_NOTIFY = (uint)NativeMethods.RegisterWindowMessage("Notify") : _WM_JALLERIX_NOTIFY;

        public ICommand ChangeVisualStateCommand { get; private set; }

        public ICommand LaunchJALLERIXCommand { get; private set; }

        public ICommand OpenGNMessageCommand { get; private set; }

        public ICommand OpenRemoveMessageCommand { get; private set; }

        public ICommand WhatsNewCommand { get; private set; }

        public PopupViewModel PopupViewModel { get; private set; }

        public string Language => PopupViewModel?.Language;

        internal ICloudServices CloudServices => PopupViewModel?.CloudServices;

        private IEventAggregator EventAggregator => PopupViewModel?.EventAggregator;

        public string MessageId => Message?.MessageId;

        /// <summary>
        /// Recomputed on every read. OnLanguageChanged raises its change so the date is re-read.
        /// </summary>
        public string DateMessageSent => GetDateTime(Message?.MessageDate);

        /// <summary>
        /// Falls back to Read when there is no message.
        /// </summary>
        public MessageVisualState CurrentMessageState => Message?.CurrentMessageState ?? MessageVisualState.Read;

        /// <summary>
        /// Falls back to RSRNotification when there is no message, which makes
        /// IsReadStatusSupported true in that case.
        /// </summary>
        public MessageType MessageType => Message?.NotificationType ?? MessageType.RSRNotification;

        public string DispenserLastName => Message?.HCPLastName;

        public string DispenserFirstNameInitial { get; private set; }

        #region IsUpdating

        private bool _IsUpdating;

        public bool IsUpdating
        {
            get => _IsUpdating;
            set
            {
                // CurrentMessageState is raised as well, so bindings re-read the message state
                // whenever the updating flag actually changes.
                if (SetProperty(ref _IsUpdating, value))
                    RaisePropertyChanged(nameof(CurrentMessageState));
            }
        }

        #endregion IsUpdating

        public bool IsReadStatusSupported => MessageType == MessageType.RSRNotification;

        #region Message

        private Message _Message;

        public Message Message
        {
            get => _Message;
            set => SetProperty(ref _Message, value);
        }

        #endregion Message

        #region Brand

        private Brand _Brand;

        public Brand Brand
        {
            get => _Brand;
            set => SetProperty(ref _Brand, value);
        }

        #endregion Brand

        #region LaunchJALLERIXTooltip

        private string _LaunchJALLERIXTooltip;

        public string LaunchJALLERIXTooltip
        {
            get => _LaunchJALLERIXTooltip;
            set => SetProperty(ref _LaunchJALLERIXTooltip, value);
        }

        #endregion LaunchJALLERIXTooltip

        #region UpdateJALLERIXTooltip

        private string _UpdateJALLERIXTooltip;

        public string UpdateJALLERIXTooltip
        {
            get => _UpdateJALLERIXTooltip;
            set => SetProperty(ref _UpdateJALLERIXTooltip, value);
        }

        #endregion UpdateJALLERIXTooltip

        #region WhatsNewUrl

        private string _WhatsNewUrl;

        public string WhatsNewUrl
        {
            get => _WhatsNewUrl;
            set => SetProperty(ref _WhatsNewUrl, value);
        }

        #endregion WhatsNewUrl

        #region constructors

        // Constructor used only for design time (XAML is based on it)
        public MessageViewModel()
            : base(null) { }

        #endregion constructors

        #region methods

        /// <summary>
        /// Chooses at most one tooltip that explains why the brand application can't be launched,
        /// and null otherwise. For example, a non-firmware message whose brand is installed but
        /// cannot launch a session gets BrandRftServicesDisabled formatted with the brand name.
        /// </summary>
        public void UpdateMessageStatus()
        {
            string jallerixTooltip = null;

            // Without both a message and a brand no reason is found, so the tooltip is cleared to
            // null.
            if (Message != null && Brand != null)
            {
                if (Message.NotificationType == MessageType.FirmwareUpdate)
                {
                    // firmware update
                    if (!Brand.IsInstalled)
                    {
                        //Update message FW brand missing
                        jallerixTooltip = string.Format(GetString(RunTimeStringIDs.BrandNotInstalled).StringValue, Brand.BrandName);
                    }
                }
                else
                {
                    // message
                    if (Brand.CanLaunchSession())
                    {
                        // GNN-RF Message

                        if (!CanLaunchPatient())
                        {
                            //Message NOAH
                            jallerixTooltip = string.Format(GetString(RunTimeStringIDs.NoahSwitchPatientNotSupported).StringValue,
                                NoahDbService);
                        }
                        else if (!Brand.IsValidVersion(Message.BrandVersion))
                        {
                        }
                    }
                    else if (Brand.IsInstalled)
                    {
                        //Message RF services are disabled
                        jallerixTooltip = string.Format(GetString(RunTimeStringIDs.BrandRftServicesDisabled).StringValue, Brand.BrandName);
                    }
                    else
                    {
                        //Message FW brand missing
                        jallerixTooltip = string.Format(GetString(RunTimeStringIDs.BrandNotInstalled).StringValue, Brand.BrandName);
                    }
                }
            }

            // Firmware messages write to UpdateJALLERIXTooltip and all others write to
            // LaunchJALLERIXTooltip. The other property keeps its previous value.
            if (Message?.NotificationType == MessageType.FirmwareUpdate)
                UpdateJALLERIXTooltip = jallerixTooltip;
            else
                LaunchJALLERIXTooltip = jallerixTooltip;

            (LaunchJALLERIXCommand as DelegateCommand<object>)?.RaiseCanExecuteChanged();
        }

        protected override void OnLanguageChanged()
        {
            base.OnLanguageChanged();

            RaisePropertyChanged(nameof(DateMessageSent));
        }

        #region commands

        private void CreateCommands()
        {
            // Toggling is allowed only while no update is running and the message type supports
            // read status. Prism re-queries the command whenever either observed property raises a
            // change.
            ChangeVisualStateCommand = new DelegateCommand<string>(
                    (p) => { StartMessageUpdate(p); }, CanStartMessageUpdate)
                .ObservesProperty(() => IsUpdating)
                .ObservesProperty(() => IsReadStatusSupported);

            // This command has no observed properties, so its CanExecute is re-queried only
            // through the explicit RaiseCanExecuteChanged in UpdateMessageStatus.
            LaunchJALLERIXCommand =
                new DelegateCommand<object>(LaunchJALLERIX, CanLaunchJALLERIX);

            OpenGNMessageCommand = new DelegateCommand<object>(OpenRFUpdateWindow, CanOpenRFUpdateWindow);
            OpenRemoveMessageCommand = new DelegateCommand<object>(OpenRemoveMessageWindow, CanOpenRemoveMessageWindow);


            WhatsNewCommand = new DelegateCommand(LaunchWhatsNewPage, CanLaunchWhatsNewPage)
                .ObservesProperty(() => WhatsNewUrl);
        }

        private void InitializeUrl()
        {
            // The preference is looked up by brand and market under the WHATS_NEW_URL key.
            object urlPrefValue = PreferenceReader.GetBrandMarketPreferenceValue(Brand, WHATS_NEW_URL, _Logger);

            // A missing preference leaves the URL null, which disables WhatsNewCommand.
            WhatsNewUrl = urlPrefValue!=null ? urlPrefValue.ToString(): null;
        }

        /// <param name="placementTarget"></param>
        private void OpenRemoveMessageWindow(object placementTarget)
        {
            // The guard is re-checked because Execute can be called without going through
            // CanExecute.
            if (CanOpenRemoveMessageWindow(placementTarget))
                PopupHelpers.OpenRemoveMessageWindow(this, placementTarget);
        }

        /// <param name="placementTarget"></param>
        /// <returns></returns>
        private bool CanOpenRemoveMessageWindow(object placementTarget)
        {
            // Only RSR and firmware messages can be removed. Message must be non-null here.
            return Message.NotificationType == MessageType.RSRNotification || Message.NotificationType == MessageType.FirmwareUpdate;
        }

        /// <param name="placementTarget"></param>
        private void OpenRFUpdateWindow(object placementTarget)
        {
            if (CanOpenRFUpdateWindow(placementTarget))
                PopupHelpers.OpenRFUpdateWindow(this, placementTarget, _Logger);
        }

        /// <param name="placementTarget"></param>
        /// <returns></returns>
        private bool CanOpenRFUpdateWindow(object placementTarget)
        {
            // Only RF fine-tuning messages open the update window. Message must be non-null here.
            return Message.NotificationType == MessageType.RFFineTuningUpdate;
        }
        /// <summary>
        /// if message is Noah and DB is not a valid one
        /// </summary>
        /// <returns>true if data can be aided based on logic above</returns>
        public bool CanLaunchPatient()
        {
            // True for a message that is not a Noah patient. For a Noah patient it is true only
            // when NoahDbService is null or empty. Message must be non-null here.
            return !Message.IsNoahPatient
                   || string.IsNullOrEmpty(NoahDbService);
        }
        /// <param name="placementTarget"></param>
        /// <returns></returns>
        private bool CanLaunchJALLERIX(object placementTarget)
        {
            // Firmware messages need an installed brand. RSR messages need a launchable patient
            // and a brand that can launch a session. Every other message type returns false.
            if (Message?.NotificationType == MessageType.FirmwareUpdate)
            {
                if (Brand != null && Brand.IsInstalled)
                    return true;
            }
            else if (Message?.NotificationType == MessageType.RSRNotification && CanLaunchPatient())
            {
                return Brand?.CanLaunchSession() ?? false;
            }

            return false;
        }

        /// <param name="placementTarget"></param>
        private void LaunchJALLERIX(object placementTarget)
        {
            _Logger?.Log("JALLERIX launch started", Category.Info);
            var path = Brand.BrandPath;
            if (CanLaunchJALLERIX(placementTarget) && File.Exists(path))
            {
                string dataBase =String.Empty;
                // The Noah patient flag takes precedence over the message type. A firmware message
                // for a Noah patient therefore still uses the "noah" code, not "w".
                if(Message.IsNoahPatient) dataBase = NOAH;
                else if(Message.NotificationType == MessageType.FirmwareUpdate) dataBase = WEBUPDATE;
                else dataBase = SA;

                // process the actions of the message
                try
                {
                    string args;
                    if (Message.NotificationType == MessageType.FirmwareUpdate)
                    {
                        // A firmware launch is refused while any brand process, the Noah4 process,
                        // or any process named by BrandProcessNames(true) is running. In that case
                        // a warning window opens instead.
                        if (JALLERIXProceesesRunning() || NoahProcessRunning() || FSWSAProceesesRunning())
                        {
                            PopupHelpers.OpenWarnCloseWindow(this, placementTarget);
                        }
                        else
                        {
                            // For a firmware message this gives "-w", or "-noah" when the Noah
                            // patient flag is set.
                            args = $"-{dataBase}";

                            var startInfo = new ProcessStartInfo(path, args)
                            {
                                UseShellExecute = true
                            };
                            Process.Start(startInfo);

                            _Logger?.Log($"JALLERIX launched with switch -{dataBase}",Category.Info);
                        }
                    }else
                    {
                        if (JALLERIXProceesesRunning())
                        {
                            // An already running brand process is not started again. Instead the
                            // registered message is posted to the broadcast handle (0xFFFF) with
                            // BrandId as wParam.
                            NativeMethods.PostMessage(new IntPtr(ushort.MaxValue), WM_JALLERIX_NOTIFY, (IntPtr)Brand.BrandId,
                                IntPtr.Zero);
                        }else
                        {
                            // Create the command line arguments string
                            args =  $"-{PATIENT_ID}={Message.JALLERIXPatientId}:{GUID}={Message.JALLERIXPatientGuid}{dataBase}RsrId={Message.MessageId}-FsNotify";

                            // With patient id 7, guid abc, database "sa" and message id 42, the
                            // arguments read "-patientid=7:Guid=abcsaRsrId=42-FsNotify". The
                            // database code is joined to its neighbours with no separator.
                            var startInfo = new ProcessStartInfo(path, args)
                            {
                                UseShellExecute = true
                            };

                            Process.Start(startInfo);
                            _Logger?.Log($"Args to launch JALLERIX: Brand: {Message.BrandId}, PatientId: {Message.JALLERIXPatientId}, DataBase: {dataBase}, FsNotify" , Category.Info);
                        }
                    }
                }
                catch (Exception)
                {
                    //DEBUG NOTE: Can not launch JALLERIX
                    _Logger?.Log("Can not launch JALLERIX using the args!", Category.Warn);
                }

            }
            else
            {
                //DEBUG NOTE: File.Exist return false path: Brand.BrandPath
                _Logger?.Log("Can not launch JALLERIX! file '"+path+"' doesn't exist", Category.Warn);
            }
        }

        /// <returns></returns>
        private bool CanLaunchWhatsNewPage()
        {
            // Reads the backing field. This is equivalent to the property because the property
            // getter has no logic.
            return !string.IsNullOrEmpty(_WhatsNewUrl);
        }

        private void LaunchWhatsNewPage()
        {
            try
            {
                // Checked again because the method can run without the command's guard.
                if (!string.IsNullOrEmpty(WhatsNewUrl))
                    Process.Start(new ProcessStartInfo(WhatsNewUrl)
                    {
                        UseShellExecute = true
                    });
            }
            catch (Exception e)
            {
                // Prefers the inner exception's text when there is one, because that is usually
                // the more specific cause.
                var message = "Cannot launch the What's New webpage: "+(e.InnerException?.Message ?? e.Message);

                _Logger?.Log(message, Category.Info);

                // A modal error box blocks the UI thread until the user dismisses it.
                MessageBox.Show(message, "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        #endregion commands

        /// <returns></returns>
        private bool JALLERIXProceesesRunning()
        {
            // FirstOrDefault is used only to stop at the first name that has a running process.
            // The captured pId carries the result out of the lambda. A null or empty name list
            // leaves pId at 0, so the method returns false.
            var allProcessesName = PopupViewModel.BrandProcessNames(false);
            var pId = 0;
            allProcessesName?.FirstOrDefault(processName =>
            {
                pId = Process.GetProcessesByName(processName)?.FirstOrDefault()?.Id ?? 0;
                return pId > 0;
            });
            return pId > 0;
        }

        /// <returns></returns>
        private bool FSWSAProceesesRunning()
        {
            // The same first-match scan as JALLERIXProceesesRunning, but over
            // BrandProcessNames(true).
            var allProcessesName = PopupViewModel.BrandProcessNames(true);
            var pId = 0;
            allProcessesName?.FirstOrDefault(processName =>
            {
                pId = Process.GetProcessesByName(processName)?.FirstOrDefault()?.Id ?? 0;
                return pId > 0;
            });
            return pId > 0;
        }

        /// <returns></returns>
        private bool NoahProcessRunning()
        {
            var processName = "Noah4";
            // Checks a single fixed process name. Any running instance counts as true.
            var pId = Process.GetProcessesByName(processName)?.FirstOrDefault()?.Id ?? 0;
            return pId > 0;
        }

        /// <param name="datesent"></param>
        /// <returns></returns>
        private string GetDateTime(DateTimeOffset? datesent)
        {
            // A null date yields an empty string.
            var time = string.Empty;
            if (datesent.HasValue)
            {
                // The date comparison uses the offset's own clock. When the dates match, the time
                // shown is converted to local time. For example, 09:30 today in the offset's clock
                // is shown as the TodayAt text followed by the local short time.
                if (datesent.Value.DateTime.Date == DateTime.Today.Date)
                {
                    var timePattern = CultureInfo.CurrentCulture.DateTimeFormat.ShortTimePattern;

                    var todayStr = GetString(RunTimeStringIDs.TodayAt).StringValue;
                    time = string.Format($"{todayStr} {datesent.Value.ToLocalTime().ToString(timePattern, CultureInfo.CurrentCulture)}");
                }
                else
                {
                    // Other days show only the short date, formatted in the offset's own clock
                    // rather than converted to local time.
                    time = datesent.Value.ToString(CultureInfo.CurrentCulture.DateTimeFormat.ShortDatePattern, CultureInfo.CurrentCulture);
                }
            }
            return time;
        }

        /// <param name="arg"></param>
        /// <returns></returns>
        private bool CanStartMessageUpdate(string arg)
        {
            return !IsUpdating && IsReadStatusSupported;
        }

        /// <param name="arg"></param>
        private void StartMessageUpdate(string arg)
        {
            // RSR messages hand the read/unread toggle to whoever handles
            // MessageUpdateStartedEvent. The arg string travels along unchanged inside
            // UpdateMessageLoad.
            if (IsReadStatusSupported)
            {
                IsUpdating = true;

                var updateEventData = new UpdateMessageLoad(MessageId, MessageType, arg);

                EventAggregator?.GetEvent<MessageUpdateStartedEvent>().Publish(updateEventData);
            }
            else if (MessageType == MessageType.FirmwareUpdate && arg == "ToggleHide")
            {
                int messageID;
                if (!int.TryParse(MessageId, out messageID))
                {
                    _Logger?.Log("Invalid MessageId: failed to convert.", Category.Info);
                    
                }

                // The check on DownloadId keeps at most one hidden entry per message id.
                bool exists = _MessageUpdater.WebUpdateHiddenList.Any(mu => messageID == mu.DownloadId);
                if(!exists)
                {
                    _MessageUpdater.WebUpdateHiddenList.Add(  new WebUpdateModel(DateTime.UtcNow, "", messageID, "", 0, "", true));
                    
                }
                // The message is marked read locally before ReloadCommand rebuilds the popup's
                // list. PopupViewModel must be non-null here.
                Message.CurrentMessageState = MessageVisualState.Read; 
                PopupViewModel.ReloadCommand.Execute(null);
            }
        }

        #endregion methods

        #region Dispose

        /// <param name="disposing"></param>
        protected override void Dispose(bool disposing)
        {
            // Unsubscribes before base disposal so the aggregator no longer holds this instance
            // through the handler.
            EventAggregator?.GetEvent<DownloadStarted>().Unsubscribe(OnDownLoadStarted);
            base.Dispose(disposing);
        }

        #endregion Dispose

        private readonly ICyveZoLogger _Logger;

        /// <summary>
        /// Registered with AddStrings in the constructor and read through GetString.
        /// </summary>
        private static class RunTimeStringIDs
        {
            public const string RemoveFromList = "9151";
            public const string Cancel = "2190";
            public const string ReadMessage = "9154";
            public const string TodayAt = "9155";
            public const string NewRequest = "9156";
            public const string PackageAccepted = "9157";
            public const string PackageRejected = "9158";
            public const string MarkAsRead = "9433";
            public const string MarkAsUnread = "9434";
            public const string GNNotification = "9572";
            public const string RemoteFirwareUpdate = "9582";
            public const string NoahSwitchPatientNotSupported = "9950";
            public const string BrandNotInstalled = "9951";
            public const string BrandRftServicesDisabled = "9952";
            public const string BrandVersionInvalid = "9953";
            public const string WebUpdateNotification = "9955";
            public const string NewWebUpdate = "9956";
            public const string WhatsNew = "10829";
            public const string SerialNumber = "11257";
            public const string Right = "11258";
            public const string Left = "11259";
        }

        /// <summary>
        /// Command-line fragments for LaunchJALLERIX. NOAH, SA and WEBUPDATE are the database
        /// codes, and PATIENT_ID and GUID are argument keys.
        /// </summary>
        private const string NOAH = "noah";
        private const string SA = "sa";
        private const string PATIENT_ID = "patientid";
        private const string GUID = "Guid";
        private const string WEBUPDATE = "w";
        private const string WHATS_NEW_URL = "WhatsNewURL";

        private static string _NoahDbService;
        /// <summary>
        /// Read lazily and cached in a static field shared by every instance. A null result is
        /// re-read on each access, while an empty string is cached.
        /// </summary>
        private static string NoahDbService => _NoahDbService==null ? _NoahDbService =PreferenceReader.GetNoahDbService(): _NoahDbService;
        private  IMessageUpdater _MessageUpdater;
    }
}
