/*
 * Runs the screen that marks a remote fine-tuning package as sent to the patient's app, then
 * offers to exit or continue. Navigation hands in the package, as a SendRftDataModel or just its
 * ID, plus an optional save-mode flag and a callback. OnNavigatedTo stores these in DialogContext
 * and private fields. SendPackage reads DialogContext, gets a token from the cloud service,
 * submits the package with the typed Notes, and sets Mode to Succeeded or Failed. TryAgain repeats
 * sign-in before sending, and a connection-lost event can switch Mode at any time until Dispose
 * unsubscribes it.
 */
using Prism.Events;
using Prism.Regions;
using Prism.Services.Dialogs;
using CyveZo.Fuse2.Patient.Models;
using CyveZo.Fuse2.Patient.Support;
using CyveZo.Fuse2.StringService.Interfaces;
using CyveZo.Fuse2.UICommon;
using CyveZo.Fuse3.Automation.RemoteAssist;
using CyveZo.Fuse3.Automation.Save;
using CyveZo.Fuse3.Dialogs.Interfaces;
using CyveZo.Fuse3.Presentation.Commands;
using CyveZo.XPlatform.CloudCommonData;
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;

namespace CyveZo.Fuse2.Patient.ViewModels.TimeLine
{
    /// <summary>
    /// Every async action is wrapped in an AnalyticsDelegateCommand that carries an automation id,
    /// and the view binds to Mode, IsBusy, Notes and the strings registered in the constructor.
    /// </summary>
    public class SendRFTViewModel : BaseViewModel, INavigationAware
    {
        #region Constants and Variables

        public ICommand SendPackageCommand { get; private set; }

        public ICommand TryAgainCommand { get; private set; }

        public ICommand ExitJALLERIXCommand { get; private set; }
        
        public ICommand ContinueFittingCommand { get; private set; }
        
        /// <summary>
        /// Each entry pairs a lookup key with an ObjectName whose id is -1 and whose text is the
        /// fallback shown in the designer. The constructor registers this table only when
        /// IsInDesignMode is true.
        /// </summary>
        private static class DesignTimeStringIDs
        {
            public static readonly Tuple<string, CyveZo.XPlatform.Common.ObjectName> SendPackage = new Tuple<string, CyveZo.XPlatform.Common.ObjectName>("SendPackage", new XPlatform.Common.ObjectName(-1, "Send Package"));
            public static readonly Tuple<string, CyveZo.XPlatform.Common.ObjectName> Exit = new Tuple<string, CyveZo.XPlatform.Common.ObjectName>("Exit", new XPlatform.Common.ObjectName(-1, "Exit"));
            public static readonly Tuple<string, CyveZo.XPlatform.Common.ObjectName> ContinueFitting = new Tuple<string, CyveZo.XPlatform.Common.ObjectName>("ContinueFitting", new XPlatform.Common.ObjectName(-1, "Continue Fitting"));
            public static readonly Tuple<string, CyveZo.XPlatform.Common.ObjectName> TryAgain = new Tuple<string, CyveZo.XPlatform.Common.ObjectName>("TryAgain", new XPlatform.Common.ObjectName(-1, "Try Again"));
            public static readonly Tuple<string, CyveZo.XPlatform.Common.ObjectName> ReturnToFitting = new Tuple<string, CyveZo.XPlatform.Common.ObjectName>("ReturnToFitting", new XPlatform.Common.ObjectName(-1, "Return To Fitting"));
            public static readonly Tuple<string, CyveZo.XPlatform.Common.ObjectName> PackageIsReadyTitle = new Tuple<string, CyveZo.XPlatform.Common.ObjectName>("PackageIsReadyTitle", new XPlatform.Common.ObjectName(-1, "RFT Package is ready..."));
            public static readonly Tuple<string, CyveZo.XPlatform.Common.ObjectName> PackageIsReadyDescription = new Tuple<string, CyveZo.XPlatform.Common.ObjectName>("PackageIsReadyDescription", new XPlatform.Common.ObjectName(-1, "This RFT package is ready to be sent to patient. Patient will be able to apply the setting from his/her smart phone. Add a message below if you wish to attach a message to this package."));
            public static readonly Tuple<string, CyveZo.XPlatform.Common.ObjectName> AddMessageBelowTitle = new Tuple<string, CyveZo.XPlatform.Common.ObjectName>("AddMessageBelowTitle", new XPlatform.Common.ObjectName(-1, "Add message below:"));
            public static readonly Tuple<string, CyveZo.XPlatform.Common.ObjectName> SuggestedMessageTitle = new Tuple<string, CyveZo.XPlatform.Common.ObjectName>("DeleteMessageWarning1", new XPlatform.Common.ObjectName(-1, " Suggested items to include in your message..."));
            public static readonly Tuple<string, CyveZo.XPlatform.Common.ObjectName> SuggestedMessage1 = new Tuple<string, CyveZo.XPlatform.Common.ObjectName>("DeleteMessageWarning2", new XPlatform.Common.ObjectName(-1, "Summary of requested issue"));
            public static readonly Tuple<string, CyveZo.XPlatform.Common.ObjectName> SuggestedMessage2 = new Tuple<string, CyveZo.XPlatform.Common.ObjectName>("DeleteMessageWarning3", new XPlatform.Common.ObjectName(-1, "What you did to address the issue"));
            public static readonly Tuple<string, CyveZo.XPlatform.Common.ObjectName> SuggestedMessage3 = new Tuple<string, CyveZo.XPlatform.Common.ObjectName>("DeleteMessageWarning4", new XPlatform.Common.ObjectName(-1, "Advice on how to trial the new settings."));
            public static readonly Tuple<string, CyveZo.XPlatform.Common.ObjectName> RFTSentSuccessMessage = new Tuple<string, CyveZo.XPlatform.Common.ObjectName>("RFTSentSuccessMessage", new XPlatform.Common.ObjectName(-1, "RFT Package successfully sent."));
            public static readonly Tuple<string, CyveZo.XPlatform.Common.ObjectName> RFTSentFailedMessage = new Tuple<string, CyveZo.XPlatform.Common.ObjectName>("RFTSentFailedMessage", new XPlatform.Common.ObjectName(-1, "RFT Package failed to send."));
            public static readonly Tuple<string, CyveZo.XPlatform.Common.ObjectName> CheckInternetConnection = new Tuple<string, CyveZo.XPlatform.Common.ObjectName>("CheckInternetConnection", new XPlatform.Common.ObjectName(-1, "JALLERIX can't access Contoso Cloud currently, please check your network and try again."));
            public static readonly Tuple<string, CyveZo.XPlatform.Common.ObjectName> SentWarningTitle = new Tuple<string, CyveZo.XPlatform.Common.ObjectName>("SentWarningTitle", new XPlatform.Common.ObjectName(-1, "The following settings you are trying to send should only be sent under extreme conditions."));
            public static readonly Tuple<string, CyveZo.XPlatform.Common.ObjectName> Continue = new Tuple<string, CyveZo.XPlatform.Common.ObjectName>("Continue", new XPlatform.Common.ObjectName(-1, "Continue"));
            public static readonly Tuple<string, CyveZo.XPlatform.Common.ObjectName> Warning = new Tuple<string, CyveZo.XPlatform.Common.ObjectName>("Warning", new XPlatform.Common.ObjectName(-1, "Warning"));
        }

        /// <summary>
        /// The run-time table registered outside design mode. Its field names mirror the
        /// design-time table, except WarningOnGain, WarningOnTSG and WarningOnDFS, which exist only
        /// here.
        /// </summary>
        private static class RunTimeStringIDs
        {
            public const string SendPackage = "9300";
            public const string Exit = "7647";
            public const string ContinueFitting = "9302";
            public const string TryAgain = "9303";
            public const string ReturnToFitting = "9304";
            public const string PackageIsReadyTitle = "9305";
            public const string PackageIsReadyDescription = "9306";
            public const string AddMessageBelowTitle = "9307";
            public const string SuggestedMessageTitle = "9308";
            public const string SuggestedMessage1 = "9309";
            public const string SuggestedMessage2 = "9310";
            public const string SuggestedMessage3 = "9311";
            public const string RFTSentSuccessMessage = "9313";
            public const string RFTSentFailedMessage = "9314";
            public const string CheckInternetConnection = "9597";
            public const string SentWarningTitle = "9315";
            public const string Continue = "9312";
            public const string WarningOnGain = "9318";
            public const string WarningOnTSG = "9319";
            public const string WarningOnDFS = "9320";
            public const string Warning = "9361";
        }

        #endregion

        #region Properties

        private string _Description;
        public string Description
        {
            get => _Description;
            set => SetProperty(ref _Description, value);
        }

        /// <summary>
        /// Free text typed by the user. SendPackage passes its current value, which may be null or
        /// empty, straight to ChangeRFTStatus.
        /// </summary>
        private string _Notes;
        public string Notes
        {
            get => _Notes;
            set => SetProperty(ref _Notes, value);
        }

        /// <summary>
        /// Navigation parameter key, read only when no SendRftDataModel was passed.
        /// </summary>
        private const string RemoteFinetuningId = "RemoteFinetuningId";
        private readonly ITimelineCloudServices _TimelineCloudServices;
        private readonly IEventAggregator _EventAggregator;
        private object _DialogContext;

        /// <summary>
        /// The state the view shows. SendPackage sets Succeeded or Failed, and the connection-lost
        /// handler sets NoInternetConnection, so whichever assignment runs last wins.
        /// </summary>
        private SendRFTMode _Mode;
        public SendRFTMode Mode
        {
            get => _Mode;
            set => SetProperty(ref _Mode, value);
        }

        /// <summary>
        /// Set at the start of each command method and cleared at its end, so it stays true for the
        /// whole awaited cloud call.
        /// </summary>
        private bool _IsBusy;
        public bool IsBusy
        {
            get => _IsBusy;
            set => SetProperty(ref _IsBusy, value);
        }

        /// <summary>
        /// True only when the navigation parameter Mode is exactly "Save". A missing value, a
        /// non-string value or any other text leaves it false, so ContinueFitting then closes
        /// instead of running _PostExecutionAction.
        /// </summary>
        private bool _IsInSave;
        private Action _PostExecutionAction;

        public SendRFTViewModel(IEventAggregator eventAggregator, ICyveZoDialogService cyvezoDialogService, ITimelineCloudServices timelineCloudServices, IStringServiceManager stringService) : base(stringService, cyvezoDialogService)
        {
            _TimelineCloudServices = timelineCloudServices;
            _EventAggregator = eventAggregator;

            if (IsInDesignMode)
            {
                AddStrings(typeof(DesignTimeStringIDs));
            }
            else
            {
                AddStrings(typeof(RunTimeStringIDs));
            }

            // This subscription is paired with the Unsubscribe in Dispose. The handler runs on the
            // publisher's thread, because this Subscribe overload uses Prism's default thread
            // option.
            _EventAggregator.GetEvent<InternetConnectionLostEvent>().Subscribe(HandleInternetConnectionLost);

            // _IsFullScreen is private and only its setter changes it, so IsFullScreen is still
            // false here and each command starts with the RemoteAssist id. SendPackage later
            // re-picks the exit and continue ids from the value current at that time.
            SendPackageCommand = new AnalyticsDelegateCommand(() => SendPackage().Await(), IsFullScreen ? CloudSaveAutomationIds.SendSettingsAction : RemoteAssistAutomationIds.SendSettingsAction);
            TryAgainCommand = new AnalyticsDelegateCommand(() => TryAgain().Await(), IsFullScreen ? CloudSaveAutomationIds.TryAgainAction : RemoteAssistAutomationIds.TryAgainAction);
            ExitJALLERIXCommand = new AnalyticsDelegateCommand(() => ExitJALLERIX().Await(), IsFullScreen ? CloudSaveAutomationIds.SuccessExitAction : RemoteAssistAutomationIds.SuccessExitAction);
            ContinueFittingCommand = new AnalyticsDelegateCommand(() => ContinueFitting().Await(), IsFullScreen ? CloudSaveAutomationIds.SuccessContinueAction : RemoteAssistAutomationIds.SuccessContinueAction);
        }

        #endregion Constructor

        #region Methods

        public void OnNavigatedTo(NavigationContext navigationContext)
        {
            if (navigationContext != null)
            {
                // The "as string" cast means a non-string parameter counts as not Save. For
                // example, "save" in lower case also gives false.
                _IsInSave = (navigationContext.Parameters["Mode"] as string) == "Save";
                // The callback may be absent, in which case the field becomes null and
                // ContinueFitting's null-conditional call skips it.
                _PostExecutionAction = navigationContext.Parameters["PostExecution"] as Action;
                SendRftDataModel dataModel = navigationContext.Parameters["SendRftDataModel"] as SendRftDataModel;
                string rftid = null;
                // Fallback path: a bare ID parameter is wrapped in a new SendRftDataModel. A null
                // or empty ID yields no model.
                if (dataModel == null)
                {
                    rftid = navigationContext.Parameters[RemoteFinetuningId] as string;
                    if (!string.IsNullOrEmpty(rftid))
                    {
                        dataModel = new SendRftDataModel { RFTID = rftid };
                    }
                }

                // With neither a model nor a usable ID, DialogContext keeps whatever value it
                // already had, so SendPackage later sees that value, or null and fails.
                if (dataModel != null)
                {
                    DialogContext = dataModel;
                }
            }
        }

        /// <summary>
        /// Returning true lets Prism reuse this instance for every navigation to the view, so
        /// OnNavigatedTo runs again on the same object and overwrites the saved-mode fields.
        /// </summary>
        public bool IsNavigationTarget(NavigationContext navigationContext) => true;

        public void OnNavigatedFrom(NavigationContext navigationContext)
        {
        }

        private async Task ExitJALLERIX()
        {
            IsBusy = true;

            // The close request is awaited before the main window is closed.
            await RaiseRequestClose(null);
            Application.Current.MainWindow.Close();

            IsBusy = false;
        }

        private async Task ContinueFitting()
        {
            IsBusy = true;
            // In save mode control goes back to the caller through the stored callback, and
            // RaiseRequestClose is not called.
            if (_IsInSave)
            {
                _PostExecutionAction?.Invoke();
            }
            else
            {
                await RaiseRequestClose(null);
            }

            IsBusy = false;
        }

        private async Task SendPackage()
        {
            IsBusy = true;
            // DialogContext was filled by OnNavigatedTo. A null or non-SendRftDataModel value
            // sends nothing.
            var sendRftDataModel = this.DialogContext as SendRftDataModel;

            bool result;
            if (sendRftDataModel != null)
            {
                try
                {
                    // ConfigureAwait(true) resumes on the captured context, so the Mode and IsBusy
                    // changes below raise their notifications there, which is the UI thread when
                    // the command starts from the UI.
                    var token = await _TimelineCloudServices.GetToken().ConfigureAwait(true);

                    // A null token passes null first and last names instead of throwing. The
                    // call's boolean return alone decides success.
                    result = await _TimelineCloudServices.ChangeRFTStatus(sendRftDataModel.RFTID, Notes, CyveZo.XPlatform.CloudCommonData.RFTStatus.SentToApp, token?.FirstName, token?.LastName).ConfigureAwait(true);
                }
                catch
                {
                    result = false;
                }

                if (result)
                {
                    Mode = SendRFTMode.Succeeded;
                }
                else
                {
                    Mode = SendRFTMode.Failed;
                }
            }
            else
            {
                // Without a data model the cloud service is never called.
                Mode = SendRFTMode.Failed;
            }

            // The exit and continue commands get success or failure ids, so their analytics
            // reflect the outcome. A NoInternetConnection value set meanwhile by the event handler
            // matches neither branch and leaves the ids unchanged.
            if (Mode == SendRFTMode.Succeeded)
            {
                (ExitJALLERIXCommand as AnalyticsDelegateCommand)?.UpdateAutomationId(IsFullScreen ? CloudSaveAutomationIds.SuccessExitAction : RemoteAssistAutomationIds.SuccessExitAction);
                (ContinueFittingCommand as AnalyticsDelegateCommand)?.UpdateAutomationId(IsFullScreen ? CloudSaveAutomationIds.SuccessContinueAction : RemoteAssistAutomationIds.SuccessContinueAction);
            }
            else if (Mode == SendRFTMode.Failed)
            {
                (ExitJALLERIXCommand as AnalyticsDelegateCommand)?.UpdateAutomationId(IsFullScreen ? CloudSaveAutomationIds.FailureExitAction : RemoteAssistAutomationIds.FailureExitAction);
                (ContinueFittingCommand as AnalyticsDelegateCommand)?.UpdateAutomationId(IsFullScreen ? CloudSaveAutomationIds.FailureExitAction : RemoteAssistAutomationIds.FailureExitAction);
            }

            IsBusy = false;

        }

        private async Task TryAgain()
        {
            IsBusy = true;

            // when the previous silently sign in fails, we need to try again in a interation flow, it might need some prompts(e.g. confirm to use developer's certificate).
            var result = await _TimelineCloudServices.TrySignInSilently().ConfigureAwait(true);

            // When sign-in returns false, no send is tried and Mode keeps its previous value. Only
            // the busy flag toggles.
            if (result)
            {
                // SendPackage sets IsBusy to false itself before returning, and the assignment
                // below repeats it.
                await SendPackage().ConfigureAwait(false);
            }

            IsBusy = false;
        }

        private bool _IsFullScreen;
        /// <summary>
        /// Chooses between the CloudSave and RemoteAssist automation ids whenever SendPackage
        /// updates them after a send.
        /// </summary>
        public bool IsFullScreen
        {
            get => _IsFullScreen;
            set => SetProperty(ref _IsFullScreen, value);
        }

        /// <summary>
        /// The event payload is ignored. The handler overrides any current Mode, including
        /// Succeeded, regardless of whether a send is in progress.
        /// </summary>
        private void HandleInternetConnectionLost(object param = null)
        {
            Mode = SendRFTMode.NoInternetConnection;
        }

        /// <summary>
        /// Unsubscribing first stops further connection-lost events from changing Mode on this
        /// instance once it is disposed, before the base class releases its own resources.
        /// </summary>
        public override void Dispose()
        {
            _EventAggregator.GetEvent<InternetConnectionLostEvent>().Unsubscribe(HandleInternetConnectionLost);
            base.Dispose();
        }

        #endregion
    }
}
