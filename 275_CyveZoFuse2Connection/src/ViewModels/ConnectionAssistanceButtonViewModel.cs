/*
 * Exposes one command that opens the connection assistance dialog with a localized help title. The
 * command is built in the constructor, but the title is looked up only when the command runs,
 * after Initialize has added the runtime strings.
 */
using System.Threading.Tasks;
using System.Windows.Input;
using Prism.Services.Dialogs;
using CyveZo.Fuse2.StringService.Interfaces;
using CyveZo.Fuse3.Automation.Connection;
using CyveZo.Fuse3.Dialogs.Interfaces;
using CyveZo.Fuse3.Presentation;
using CyveZo.Fuse3.Presentation.Commands;


namespace CyveZo.Fuse2.Connection.ViewModels
{
    public class ConnectionAssistanceButtonViewModel : BaseViewModel
    {
        #region RuntimeStrings
        
        /// <summary>
        /// Identifiers passed to AddStrings; only ConnectionHelp is read here, as the dialog title.
        /// </summary>
        private static class RuntimeStrings
        {
            public const string ConnectionAssistance = "8943";
            public const string ConnectionHelp = "8874";
        }
        #endregion
        #region Properties
        public ICommand LaunchConnectionAssistanceCommand { get; private set; }
        #endregion
        public ConnectionAssistanceButtonViewModel(IStringServiceManager stringServiceManager, ICyveZoDialogService cyvezoDialogService) 
                                                   : base(stringServiceManager, cyvezoDialogService)
        {
            // The async lambda awaits the dialog task, so the command's work ends when the dialog
            // call completes.
            LaunchConnectionAssistanceCommand = new AnalyticsDelegateCommand(async () => await OnConnectionAssistanceRequested(), ConnectionAutomationIds.ConnectionAssistance);
        }

        public override void Initialize()
        {
            base.Initialize();
            AddStrings(typeof(RuntimeStrings));
        }
        private Task OnConnectionAssistanceRequested()
        {
            var parameters = new DialogParameters
            {
                { "Title", GetString(RuntimeStrings.ConnectionHelp)}
            };
            return CyveZoDialogService?.ShowDialogAsync("ConnectionAssistanceDialog", parameters, true);
        }
    }
}
