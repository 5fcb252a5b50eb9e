/*
 * Shows the reconfiguration step, where the base view model carries out the reconfiguration and
 * calls back into this class when it finishes. This class notes whether compression selection is
 * part of the current flow, decides whether the base should update compression, and raises the
 * workflow action with a failure flag when the result is anything other than success. Back and
 * Continue are both disabled, so the screen leaves only through the completion callback.
 */
using System.Linq;
using System.Threading.Tasks;
using CyveZo.Fuse2.Connection.ViewModels.Interfaces;
using CyveZo.Fuse2.ContextClient;
using CyveZo.Fuse2.Domain;
using CyveZo.Fuse2.FittingFrameWorkAPI.Interfaces;
using CyveZo.Fuse2.StateMachineCore;
using CyveZo.Fuse2.StatemachinePresentation;
using CyveZo.Fuse2.StatemachinePresentation.ViewModels;
using CyveZo.Fuse2.StringService.Interfaces;
using CyveZo.Fuse3.Component;
using CyveZo.Fuse3.Component.Interfaces;
using CyveZo.Fuse3.Dialogs.Interfaces;
using CyveZo.Fuse3.DomainSupport;
using CyveZo.Fuse3.DomainSupport.Interfaces;
using CyveZo.Fuse3.FittingFrameworkAPI.Interfaces;
using CyveZo.Fuse3.Presentation;
using CyveZo.Fuse3.Shared.Common;
using CyveZo.XPlatform.BleIdentifier;
using CyveZo.XPlatform.Common;

namespace CyveZo.Fuse2.Connection.ViewModels
{
    /// <summary>
    /// Represents the Reconfiguration ViewModel
    /// </summary>
    public class ReconfigureViewModel : ReconfigureBaseViewModel, IReconfigureViewModel
    {
        /// <summary>
        /// Decides, together with the fields below, whether compression has to be updated.
        /// </summary>
        readonly IFittingAPISatisfyHandler _SatisfyHandler;
        readonly IFittingAPISessionPropertiesHandler _SessionHandler;
        /// <summary>
        /// Set once in InitializeParametersAsync and read by ShouldUpdateCompression.
        /// </summary>
        bool _IsCompressionSelected = false;

        ///<inheritdoc/>
        public ReconfigureViewModel(IStringServiceManager stringService, ICyveZoDialogService cyvezoDialogService,
                                    IStateMachineScreenLayout screenLayout, IInstrumentSideContentProvider sideContentProvider,
                                    IFittingAPISatisfyHandler satisfyHandler, IFittingAPIConnectionValidation connectionValidator,
                                    IFittingAPIReconfigurationHandler reconfigureHandler, IStatemachinePresentationFactory presentationFactory, IFittingAPISessionPropertiesHandler sessionHandler)
            : base(stringService, cyvezoDialogService, screenLayout, sideContentProvider, connectionValidator, reconfigureHandler, presentationFactory)
        {
            this._SatisfyHandler = satisfyHandler;
            this._SessionHandler = sessionHandler;
        }

        protected override async Task InitializeParametersAsync()
        {
            await base.InitializeParametersAsync();

            // True whenever a parameter named "CompressionSelectionSide" exists, whatever its
            // value.
            _IsCompressionSelected = Context.Parameters.Any(x => x.Name == "CompressionSelectionSide");
        }

        /// <summary>
        /// Method to be executed when reconfiguration is completed
        /// </summary>
        /// <param name="reconfigurationResult">Reconfiguration success/failure</param>
        protected override void OnReconfigurationCompleted(CommunicationStatusMessage reconfigurationResult)
        {
            ParameterCollection parameters = null;
            // On success the parameters stay null; any other status adds "ReconfigurationFailed".
            if (reconfigurationResult != CommunicationStatusMessage.Success)
            {
                parameters = new ParameterCollection();
                parameters.Add("ReconfigurationFailed", true);
            }

            // Waits here until the workflow has handled the action.
            this.Context.RaiseActionPerformed(parameters).Await();
        }

        protected override bool ShouldUpdateCompression()
        {
            // A null satisfy handler, or satisfy not enabled for both sides, makes an update
            // needed; if satisfy is enabled, no update is needed.
            bool isNeeded = !(_SatisfyHandler?.IsSatisfyEnabled(EarSide.Both) ?? false);
            if (isNeeded)
            {
                // Even then, no update is needed when compression selection is already in the flow
                // or the session is changing from monaural to binaural.
                isNeeded = !_IsCompressionSelected;
                isNeeded &= !_SessionHandler.IsMonauralToBinaural; // Connect from compression page, but connect new instrument to change from monaural to binaural
            }
            return isNeeded;
        }

        protected override bool CanContinue()
        {
            // Both buttons are disabled, so the step advances only through
            // OnReconfigurationCompleted.
            return false;
        }

        protected override bool CanExit()
        {
            return false;
        }
    }
}
