/*
 * Shows a confirmation dialog before the fitting type is changed, and reports the user's choice
 * back through the dialog result. Initialize registers the dialog's strings, optionally replaces
 * the warning text with a message passed in the dialog parameters, and creates the Change and
 * Cancel commands. Each command logs the choice as a user interaction and closes the dialog with
 * OK or Cancel, so the caller only has to read the ButtonResult.
 */
using Prism.Commands;
using Prism.Services.Dialogs;
using CyveZo.Fuse2.StringService.Interfaces;
using CyveZo.Fuse2.UICommon;
using CyveZo.Fuse3.Dialogs.Interfaces;
using CyveZo.Fuse3.Logging.Interfaces;
using CyveZo.XPlatform.Common;
using System.Threading.Tasks;
using System.Windows.Input;
using Category = CyveZo.XPlatform.Logging.Interfaces.Category;

namespace CyveZo.Fuse2.Connection.ViewModels
{
    public class ChangeFittingTypeWarningViewModel : BaseViewModel
    {
        private readonly ICyveZoLogger _Logger;

        public ChangeFittingTypeWarningViewModel(IStringServiceManager stringService, ICyveZoDialogService cyvezoDialogService, ICyveZoLogger logger) :
            base(stringService, cyvezoDialogService)
        {
            _Logger = logger;
        }

        public override void Initialize()
        {
            if (!IsInitialized)
            {
                // Strings are registered before the commands exist. The optional warning override
                // below needs the warning ID to be registered already.
                InitializeStrings();

                // The IsInitialized guard means a repeated Initialize call creates no new command
                // instances. Until the first call, both commands are null.
                ChangeCommand = new DelegateCommand(() => OnChangeFittingType().Await());
                CancelCommand = new DelegateCommand(() => OnCancel().Await());
            }
        }

        /// <summary>
        /// These IDs are handed to AddStrings as a type. The warning entry can be replaced at
        /// runtime by InitializeStrings.
        /// </summary>
        private static class RuntimeStringIDs
        {
            public const string ChangeCrosSettings = "10985";
            public const string ChangeFittingTypeWarning = "10986";
            public const string ChangeFittingType = "10982";
            public const string Cancel = "2190";
        }

        #region Properties

        public ICommand ChangeCommand { get; private set; }
        public ICommand CancelCommand { get; private set; }

        #endregion Properties

        #region Methods

        private void InitializeStrings()
        {
            AddStrings(typeof(RuntimeStringIDs));
            // When no ObjectName is returned under "MessageViewParameter", the null check skips
            // the override and the default warning text registered above stays in use.
            var messageModel = DialogParameters.SafeTryGetValue<ObjectName>("MessageViewParameter");
            if (messageModel != null)
            {
                this.UpdateString(RuntimeStringIDs.ChangeFittingTypeWarning, messageModel.StringValue);
            }
        }

        private Task OnChangeFittingType()
        {
            _Logger.Log("Workflow:: OK on Change Fitting Type", Category.UserInteraction);
            // OK means the caller should go ahead with the fitting type change; OnCancel returns
            // Cancel instead.
            return RaiseRequestClose(new DialogResult(ButtonResult.OK));
        }

        private Task OnCancel()
        {
            _Logger.Log("Workflow:: Cancel Change Fitting Type operation", Category.UserInteraction);
            return RaiseRequestClose(new DialogResult(ButtonResult.Cancel));
        }

        #endregion Methods
    }
}
