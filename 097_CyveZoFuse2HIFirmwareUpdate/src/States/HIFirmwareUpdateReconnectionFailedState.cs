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
    /// State that displays the reconnection failure after a firmware update.
    /// </summary>
    /// <seealso cref="CyveZo.Fuse2.StatemachinePresentation.States.BaseViewState{CyveZo.Fuse2.HIFirmwareUpdate.IHIFirmwareUpdateContext}" />
    public class HIFirmwareUpdateReconnectionFailedState : BaseViewState<IHIFirmwareUpdateContext>
    {
        #region Private Fields

        private readonly ISystemStateService _SystemStateService;
        /// <summary>
        /// Used only on the reconnect path to start a fresh connection after this workflow ends.
        /// </summary>
        private readonly IConnectionInvoker _ConnectionInvoker;

        #endregion Private Fields

        #region Public Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="HIFirmwareUpdateReconnectionFailedState"/> class.
        /// </summary>
        /// <param name="context">The context.</param>
        /// <param name="logger">The logger.</param>
        /// <param name="regionManager">The region manager.</param>
        /// <param name="systemStateService">The system state service.</param>
        /// <param name="sessionHandler">The session handler.</param>
        /// <param name="connectionInvoker">The connection invoker.</param>
        public HIFirmwareUpdateReconnectionFailedState(IHIFirmwareUpdateContext context, ICyveZoLogger logger, IRegionManager regionManager, ISystemStateService systemStateService,
            IFittingAPISessionPropertiesHandler sessionHandler, IConnectionInvoker connectionInvoker) : base(context, logger, regionManager)
        {
            _SystemStateService = systemStateService;
            _ConnectionInvoker = connectionInvoker;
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
                    // The only way out leads back to the super state, and its conditions decide
                    // what comes next.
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
            return ConnectionViewNames.HIFirmwareUpdateReconnectionFailedView;
        }

        /// <summary>
        /// Handles the action performed from the view.
        /// </summary>
        /// <param name="parameters">The parameters.</param>
        protected override async Task OnExternalActionPerformed(ParameterCollection parameters)
        {
            // Back from the view takes priority over a reconnect request. With neither present,
            // the action does nothing and this screen stays.
            if (parameters?.Has("Back") == true)
            {
                // The workflow is terminated before the fitting session is activated, so control
                // returns to fitting only after it has ended.
                await Context.RequestTermination();
                await _SystemStateService.ActivateFittingSession().ConfigureAwait(false);
            }
            else if (Context.Parameters?.Has(HIFirmwareUpdateParameter.Reconnect) == true)
            {
                // Reconnect is read from the context parameters, not from the view's action
                // parameters. Termination is requested first and the new connection attempt starts
                // afterwards.
                await Context.RequestTermination();
                await _ConnectionInvoker.BeginConnection();
            }
        }

        #endregion Protected Methods
    }
}
