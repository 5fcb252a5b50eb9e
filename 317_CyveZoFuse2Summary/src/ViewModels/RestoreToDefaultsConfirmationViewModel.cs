/*
 * Drives a confirmation dialog for restoring defaults. Initialize registers the dialog's string
 * ids and creates the two commands, each tagged with an automation id. Restore closes the dialog
 * through RaiseRequestClose with ButtonResult.OK and Cancel with ButtonResult.Cancel, which leaves
 * the caller to act on the result. The IsInitialized guard stops repeated calls from rebuilding
 * the commands.
 */
using System.Threading.Tasks;
using Prism.Services.Dialogs;
using CyveZo.Fuse2.StringService.Interfaces;
using CyveZo.Fuse2.UICommon;
using CyveZo.Fuse3.Automation.Fitting;
using CyveZo.Fuse3.Presentation.Commands;
using CyveZo.XPlatform.Common;
using ButtonResult = Prism.Services.Dialogs.ButtonResult;

namespace CyveZo.Fuse2.Summary.ViewModels
{
    public class RestoreToDefaultsConfirmationViewModel : BaseViewModel
    {
        #region ---     Constants     ---

        /// <summary>
        /// The class type, not its single constants, is handed to AddStrings in Initialize.
        /// </summary>
        internal static class RunTimeStringIDs
        {
            public const string RestoreToDefaultsWarningMessage = "11071";  
            public const string Cancel = "2190";
            public const string RestoreToDefaults = "11070";
        }

        #endregion

        /// <summary>
        /// No dialog service is passed to the base; this view model only closes itself through
        /// RaiseRequestClose.
        /// </summary>
        public RestoreToDefaultsConfirmationViewModel(IStringServiceManager stringServiceManager)
            : base(stringServiceManager, null)
        {
        }

        public override void Initialize()
        {
            if (IsInitialized)
                return;

            AddStrings(typeof(RunTimeStringIDs));

            // The commands are created inside Initialize, so both stay null until it has run.
            RestoreCommand = new AnalyticsDelegateCommand(() =>
            {
                OnRestoreToDefaults();
            }, SummaryAutomationIds.RestoreToDefaultAction);
            CancelCommand = new AnalyticsDelegateCommand(() =>
            {
                OnCancel();
            }, SummaryAutomationIds.CancelRestoreToDefaultAction);

            base.Initialize();

            IsInitialized = true;
        }

        #region ---     Public Properties   ---

        public AnalyticsDelegateCommand RestoreCommand { get; private set; }

        public AnalyticsDelegateCommand CancelCommand { get; private set; }

        #endregion

        #region ---     Private Methods     ---

        private Task OnRestoreToDefaults() // IDP-6232 Leave returning Task so RaiseRequestClose logic to close dialog is called.
        {
            // Close Dialog and cancel notification
            return RaiseRequestClose(new DialogResult(ButtonResult.OK));
        }

        private Task OnCancel() // IDP-6232 Leave returning Task so RaiseRequestClose logic to close dialog is called.
        {
            // Close Dialog and cancel notification
            return RaiseRequestClose(new DialogResult(ButtonResult.Cancel));
        }
        #endregion
    }
}
