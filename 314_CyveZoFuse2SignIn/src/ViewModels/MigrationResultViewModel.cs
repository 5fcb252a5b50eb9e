/*
 * Shows the outcome of a sign-in migration in a dialog and closes that dialog when the user
 * continues. The outcome arrives as a MigrationState navigation parameter in OnNavigatedTo and is
 * kept in a private field. Initialize maps the stored state to a localized message and a good or
 * error progress state, then builds the continue command. Continuing closes the dialog with a
 * button result that separates a successful migration from every other outcome.
 */
using System;
using System.Windows.Input;
using CyveZo.Fuse2.SignIn.Support;
using CyveZo.Fuse2.StringService.Interfaces;
using CyveZo.Fuse2.UICommon;
using CyveZo.Fuse3.Dialogs.Interfaces;
using CyveZo.Fuse3.Theme;
using CyveZo.XPlatform.Common;
using Prism.Commands;
using Prism.Regions;
using Prism.Services.Dialogs;
using System.Threading.Tasks;
using System.Windows;


namespace CyveZo.Fuse2.SignIn.ViewModels
{
    public class MigrationResultViewModel : BaseViewModel, INavigationAware
    {
        /// <summary>
        /// Outcome taken from navigation; both SetResultMessage and ContinueExecute read it.
        /// </summary>
        private MigrationState _MigrationState;
        public ProgressStates ProgressState { get => _ProgressState; set => SetProperty(ref _ProgressState, value); }
        private ProgressStates _ProgressState;

        public ObjectName ResultMessage { get => _ResultMessage; set => SetProperty(ref _ResultMessage, value); }
        private ObjectName _ResultMessage;

        public ICommand ContinueCommand { get => _ContinueCommand; set => SetProperty(ref _ContinueCommand, value); }
        private ICommand _ContinueCommand;

        public MigrationResultViewModel(IStringServiceManager stringService, ICyveZoDialogService dialogService) 
            : base(stringService, dialogService)
        {
        }

        public override void Initialize()
        {
            base.Initialize();
            // Registers the IDs declared below before SetResultMessage looks them up through
            // GetString.
            AddStrings(typeof(RunTimeStringIDs));
            SetResultMessage();
            // The command's action starts ContinueExecute and passes the returned task to Await.
            ContinueCommand = new DelegateCommand(() => ContinueExecute().Await());
        }

        private Task ContinueExecute()
        {
            // Only Successful yields None; every other state, Cancelled included, yields Ignore,
            // and DialogParameters travel with the result to the SignInMainView close request.
            ButtonResult buttonResult = _MigrationState == MigrationState.Successful ? ButtonResult.None : ButtonResult.Ignore;
            DialogResult result = new(buttonResult, DialogParameters);
            return RaiseRequestCloseDialog(result, "SignInMainView");
        }

        public void OnNavigatedTo(NavigationContext navigationContext)
        {
            // When the parameters hold no MigrationState entry, the state falls back to Cancelled.
            if (!navigationContext?.Parameters?.TryGetValue("MigrationState", out _MigrationState) == true)
            {
                _MigrationState = MigrationState.Cancelled;
            }
        }

        public bool IsNavigationTarget(NavigationContext navigationContext)
        {
            // Returning true lets Prism reuse this instance for any navigation request to its
            // view.
            return true;
        }

        public void OnNavigatedFrom(NavigationContext navigationContext)
        {
        }

        private void SetResultMessage()
        {
            // Cancelled has no case, so for it ResultMessage and ProgressState keep their earlier
            // values; Undefined shares the Failed message and error state.
            switch (_MigrationState)
            {
                case MigrationState.BrowserError:
                    ResultMessage = GetString(RunTimeStringIDs.BrowserNavigationError);
                    ProgressState = ProgressStates.Error;
                    break;
                case MigrationState.NotConnected:
                    ResultMessage = GetString(RunTimeStringIDs.InternetNotConnected);
                    ProgressState = ProgressStates.Error;
                    break;
                case MigrationState.Successful:
                    ResultMessage = GetString(RunTimeStringIDs.MigrationSuccessful);
                    ProgressState = ProgressStates.Good;
                    break;
                case MigrationState.Undefined:
                case MigrationState.Failed:
                    ResultMessage = GetString(RunTimeStringIDs.MigrationFailed);
                    ProgressState = ProgressStates.Error;
                    break;
            }
        }

        /// <summary>
        /// String service IDs passed to GetString; the values are lookup keys, not display text.
        /// </summary>
        internal static class RunTimeStringIDs
        {
            public const string Continue = "7575";
            public const string MigrationSuccessful = "10723";
            public const string MigrationFailed = "10724";
            public const string InternetNotConnected = "10402";
            public const string BrowserNavigationError = "10746";
        }
    }
}
