/*
 * Asks the user to acknowledge the extended range risk and writes the answer back to the
 * InSituAudiometryViewModel that opened the dialog, which it finds as the ModalDialogContext's
 * Context. OK sets WasExtendedRangeAccepted to true and copies the acknowledgment flag. Cancel
 * sets only WasExtendedRangeAccepted, to false. The close request is raised in a finally block
 * after the write-back, so the caller already holds the result when the dialog closes.
 */
using Prism.Commands;
using Prism.Services.Dialogs;
using CyveZo.Fuse2.FittingInfrastructure.Models;
using CyveZo.Fuse2.StringService.Interfaces;
using CyveZo.Fuse2.UICommon;
using CyveZo.Fuse3.Configuration.Interfaces;
using CyveZo.Fuse3.Dialogs.Interfaces;
using CyveZo.Fuse3.Logging.Interfaces;
using CyveZo.XPlatform.Logging.Interfaces;
using System;
using System.Threading.Tasks;
using System.Windows.Input;
using CyveZo.Fuse2.InSitu.Models;

namespace CyveZo.Fuse2.InSitu.ViewModels
{
    public class DialogExtendedRangeViewModel : BaseViewModel
    {
        #region Properties

        /// <summary>
        /// Bound to the dialog; it reaches the calling view model only when OK is pressed.
        /// </summary>
        public bool IsExtendedRiskAcknowledged
        {
            get { return _IsExtendedRiskAcknowledged; }
            set { SetProperty(ref _IsExtendedRiskAcknowledged, value); }
        }

        public ICommand ExtendedRangeCommand { get; set; }

        #endregion Public Properties

        #region Strings

        internal static class StringIDs
        {
            public const string OK = "2197";
            public const string Cancel = "2190";
            public const string ExtendedRange = "5860";
            public const string ExtendedRangeWarning = "5861";
            public const string ExtendedRangeAccept = "5862";
        }

        #endregion Strings

        #region Ctor

        /// <summary>
        /// This view model pertains to a dialog that prompts the user to acknowledge the associated risks of allowing
        /// extended range adjustment, and reports back to the calling view model whether the prompt was accepted.
        /// </summary>
        /// <param name="stringService"></param>
        /// <param name="logger"></param>
        /// <param name="cyvezoDialogService"></param>
        /// <param name="configMan"></param>
        public DialogExtendedRangeViewModel(IStringServiceManager stringService,
                                            ICyveZoLogger logger,
                                            ICyveZoDialogService cyvezoDialogService,
                                            IConfigMan configMan)
            : base(stringService, cyvezoDialogService)
        {
            _Logger = logger;

            // Registers the IDs so the dialog's strings can be looked up for this view model.
            base.AddStrings(typeof(StringIDs));

            // Handle the dialog button clicks.
            ExtendedRangeCommand = new DelegateCommand<CommandParamArgs?>(p => ExtendedRangeCommandArg(p).Await());
        }

        #endregion Ctor

        #region Private Methods

        /// <summary>
        /// A null argument or a missing InSituAudiometryViewModel context throws before the try
        /// block, so the finally block is not reached and this method does not close the dialog.
        /// </summary>
        private async Task ExtendedRangeCommandArg(CommandParamArgs? arg)
        {
            // Get the view model within which this dialog is being used
            if (arg == null || (DialogContext as ModalDialogContext)?.Context is not InSituAudiometryViewModel vm)
            {
                throw new ArgumentNullException(nameof(arg));
            }

            try
            {
                if (arg != null)
                {
                    // arg is either OK or Cancel
                    switch (arg)
                    {
                        // Sets acceptance first and then copies the checkbox state, so a caller
                        // sees both values set together.
                        case CommandParamArgs.EXTENDED_RANGE_OK_COMMAND:
                            vm.WasExtendedRangeAccepted = true;
                            vm.IsExtendedRiskAcknowledged = IsExtendedRiskAcknowledged;
                            break;

                        // Cancel leaves the caller's IsExtendedRiskAcknowledged unchanged.
                        case CommandParamArgs.EXTENDED_RANGE_CANCEL_COMMAND:
                            vm.WasExtendedRangeAccepted = false;
                            break;

                        // An unknown command is logged by the catch below, leaves the caller's
                        // values unchanged, and the dialog still closes.
                        default:
                            throw new ArgumentException($"{nameof(InSituAudiometryViewModel)}.{nameof(ExtendedRangeCommandArg)}: Dialog command arg not handled");
                    }
                }
            }
            catch (Exception ex)
            {
                _Logger.Log(ex.Message, Category.Exception);
            }
            finally
            {
                // Runs on success and on a caught exception alike.
                await RaiseRequestClose(null); // Close the dialog
            }
        }

        #endregion Private Methods

        #region Members

        private readonly ICyveZoLogger _Logger;
        private bool _IsExtendedRiskAcknowledged;

        #endregion Members
    }
}
