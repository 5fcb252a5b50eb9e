using System.Collections.Generic;
using System.Threading.Tasks;
using CyveZo.Fuse2.ContextClient;
using CyveZo.Fuse2.HIFirmwareUpdate.Common;
using CyveZo.Fuse2.StateMachineCore;
using CyveZo.Fuse2.StatemachinePresentation.States;
using CyveZo.Fuse2.UICommon;
using CyveZo.Fuse3.Logging.Interfaces;
using Prism.Regions;
using CyveZo.Fuse3.FittingFrameworkAPI.Interfaces;

namespace CyveZo.Fuse2.HIFirmwareUpdate.States
{
    /// <summary>
    /// State that displays the successful firmware update.
    /// </summary>
    /// <seealso cref="CyveZo.Fuse2.StatemachinePresentation.States.BaseViewState{CyveZo.Fuse2.HIFirmwareUpdate.IHIFirmwareUpdateContext}" />
    public class HIFirmwareUpdateSuccessfulState : BaseViewState<IHIFirmwareUpdateContext>
    {
        #region Private Fields

        private ISystemStateService _SystemStateService;

        #endregion Private Fields

        #region Public Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="HIFirmwareUpdateSuccessfulState"/> class.
        /// </summary>
        /// <param name="context">The context.</param>
        /// <param name="logger">The logger.</param>
        /// <param name="regionManager">The region manager.</param>
        /// <param name="systemStateService">The system state service.</param>
        /// <param name="sessionHandler">The session handler.</param>
        public HIFirmwareUpdateSuccessfulState(IHIFirmwareUpdateContext context, ICyveZoLogger logger, IRegionManager regionManager, ISystemStateService systemStateService,
            IFittingAPISessionPropertiesHandler sessionHandler) : base(context, logger, regionManager)
        {
            _SystemStateService = systemStateService;
        }

        #endregion Public Constructors

        #region Protected Methods

        /// <summary>
        /// Builds the transitions.
        /// </summary>
        protected override SortedSet<Transition> BuildTransitions()
        {
            var result = new SortedSet<Transition>
            {
                new Transition(1)
                {
                    // Always returns to the super state, whose conditions decide what follows.
                    Condition = Transition.Always,
                    State = typeof(HIFirmwareUpdateSuperState)
                }
            };

            return result;
        }

        /// <summary>
        /// Views the name.
        /// </summary>
        protected override string ViewName()
        {
            // The view name is a literal string, so renaming the view means changing it here as
            // well.
            return "HIFirmwareUpdateSuccessfulView";
        }

        /// <summary>
        /// Handles the action performed from the view.
        /// </summary>
        /// <param name="parameters">The parameters.</param>
        protected override async Task OnExternalActionPerformed(ParameterCollection parameters)
        {
            // Any action from the success view ends the workflow without inspecting the
            // parameters.
            await Context.RequestTermination();
            // The fitting session is activated only after termination has been requested.
            await _SystemStateService.ActivateFittingSession();
        }

        #endregion Protected Methods
    }
}
