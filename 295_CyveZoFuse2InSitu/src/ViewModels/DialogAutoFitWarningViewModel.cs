/*
 * Confirms whether to run auto fit. Yes closes the dialog, sets each ear's in-situ audiogram type
 * from whether its active product supports in-situ, and publishes RequestAutoFitEvent with true.
 * No only closes the dialog. The constructor registers the strings and the button command inside a
 * try block, and IsInitialized ends true only when no step throws.
 */
using Prism.Commands;
using Prism.Events;
using Prism.Services.Dialogs;
using CyveZo.Fuse2.ContextClient;
using CyveZo.Fuse2.InSitu.Models;
using CyveZo.Fuse2.StringService.Interfaces;
using CyveZo.Fuse2.UICommon;
using CyveZo.Fuse3.Dialogs.Interfaces;
using CyveZo.Fuse3.FittingFrameworkAPI.Interfaces;
using CyveZo.Fuse3.Logging.Interfaces;
using CyveZo.XPlatform.Common;
using CyveZo.XPlatform.Logging.Interfaces;
using System;
using System.Threading.Tasks;
using System.Windows.Input;

namespace CyveZo.Fuse2.InSitu.ViewModels
{
    // View model for in situ autofit warning dialog.
    public class DialogAutoFitWarningViewModel : BaseViewModel
    {
        #region Members

        private readonly ICyveZoLogger _Logger;
        private readonly IFittingAPISessionPropertiesHandler _SessionHandler;
        private readonly IExpressFitInvoker _ExpressFitInvoker;
        private readonly IEventAggregator _EventAggregator;
        public ICommand DialogButtonCommand { get; set; }

        #endregion Members

        #region Strings
        
        internal static class StringIDs
        {
            public const string AutoFitWarningTitle = "9257";
            public const string AutoFitWarningReset = "2176"; //Reset to recommended.
            public const string ApplyToFitting = "7545";
            public const string AudiogramChangeSaved = "9235";
            public const string Yes = "874";
            public const string No = "875";
        }

        #endregion Strings

        #region Ctor

        public DialogAutoFitWarningViewModel(ICyveZoLogger logger, 
                                             IStringServiceManager stringServiceManager,
                                             ICyveZoDialogService cyvezoDialogService,
                                             IFittingAPISessionPropertiesHandler sessionHandler,
                                             IExpressFitInvoker expressFitInvoker,
                                             IEventAggregator eventAggregator)
        : base(stringServiceManager, cyvezoDialogService)
        {
            try
            {
                // Set false first so that an exception later in the constructor leaves the view
                // model marked as not initialized.
                IsInitialized = false;

                _Logger = logger;
                _SessionHandler = sessionHandler;
                _ExpressFitInvoker = expressFitInvoker;
                _EventAggregator = eventAggregator;
                // Add the required strings to the string provider so that we can
                // retrieve them for this view model.
                base.AddStrings(typeof(StringIDs));

                // Handle the dialog button clicks.
                DialogButtonCommand = new DelegateCommand<CommandParamArgs?>(c => DialogButtonCommandArg(c).Await());

                IsInitialized = true;

            }
            catch (Exception ex)
            {
                _Logger.Log("DialogAutoFitWarningViewModel.Constructor Exception: " + ex.Message, Category.Exception);
            }
        }

        #endregion Ctor

        #region Private Methods

        /// <summary>
        /// A null argument throws before the try block; every other argument closes the dialog
        /// before it is examined.
        /// </summary>
        private async Task DialogButtonCommandArg(CommandParamArgs? arg)
        {
            if (arg == null)
            {
                 throw new ArgumentNullException(nameof(arg));
            }

            try
            {
                // Close the dialog first
                await RaiseRequestClose(null);

                // The is-patterns test the nullable enum against each constant; any value other
                // than these two throws.
                if (arg is CommandParamArgs.AUTOFITYES_COMMAND)
                {
                    HandleAutoFitRequested();
                }
                else if (arg is CommandParamArgs.AUTOFITNO_COMMAND)
                    return;
                else
                    throw new ArgumentException("Dialog Button CommandParameter not handled");
            }
            catch (Exception ex)
            {
                _Logger.Log(ex.Message, Category.Exception);
            }
        }

        /// <summary>
        /// A side is updated only when it has both an audiogram and an active product store;
        /// otherwise that side's setting stays unchanged. The flag copies IsInSituSupported and
        /// does not look at the curve contents.
        /// </summary>
        private void HandleAutoFitRequested()
        {
            if (_SessionHandler.RightAudiogram != null)
                if (_SessionHandler.RightActiveProduct?.ProductStore != null)
                    _SessionHandler.SetInSituAudiogramTypeToUse(EarSide.Right, _SessionHandler.RightActiveProduct.ProductStore.IsInSituSupported);

            if (_SessionHandler.LeftAudiogram != null)
                if (_SessionHandler.LeftActiveProduct?.ProductStore != null)
                    _SessionHandler.SetInSituAudiogramTypeToUse(EarSide.Left, _SessionHandler.LeftActiveProduct.ProductStore.IsInSituSupported);

            // Published even when neither side met the conditions above.
            _EventAggregator.GetEvent<RequestAutoFitEvent>().Publish(true);
        }
      

        #endregion Private Methods
    }
}
