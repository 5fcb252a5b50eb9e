/*
 * Drives the screen shown when a hearing instrument firmware update is available. Its one
 * transition has the Transition.Always condition and targets HIFirmwareUpdateSuperState. A Back
 * action leaves the flow: the context is asked to terminate and the fitting session is activated.
 * Every other action, including a null parameter collection, is passed to the base class.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Prism.Regions;
using CyveZo.Fuse2.ContextClient;
using CyveZo.Fuse2.FittingFrameWorkAPI.Interfaces;
using CyveZo.Fuse2.StateMachineCore;
using CyveZo.Fuse2.StatemachinePresentation.States;
using CyveZo.Fuse3.FittingFrameworkAPI.Interfaces;
using CyveZo.Fuse3.Logging.Interfaces;
using CyveZo.Fuse3.Shared.Common;

namespace CyveZo.Fuse2.HIFirmwareUpdate.States
{
    public class HIFirmwareUpdateAvailableState : BaseViewState<IHIFirmwareUpdateContext>
    {
        private ISystemStateService _SystemStateService;

        public HIFirmwareUpdateAvailableState(IHIFirmwareUpdateContext context, ICyveZoLogger logger, IRegionManager regionManager, ISystemStateService systemStateService, IFittingAPISessionPropertiesHandler sessionHandler) : base(context, logger, regionManager)
        {
            _SystemStateService = systemStateService;
        }

        protected override SortedSet<Transition> BuildTransitions()
        {
            // The single transition uses Condition set to Transition.Always, so no condition
            // restricts moving to HIFirmwareUpdateSuperState.
            var transitions = new SortedSet<Transition>()
            {
                new Transition(1)
                {
                    Condition = Transition.Always,
                    State = typeof(HIFirmwareUpdateSuperState)
                }
            };

            return transitions;
        }

        protected override string ViewName()
        {
            return "HIFirmwareUpdateAvailableView";
        }

        protected override async Task OnExternalActionPerformed(ParameterCollection parameters)
        {
            // Comparing with true maps a null collection to false: null?.Has yields null, and null
            // == true is false, so null parameters take the base path rather than Back.
            if (parameters?.Has("Back") == true)
            {
                await Context.RequestTermination();
                await _SystemStateService.ActivateFittingSession().ConfigureAwait(false);
            }
            else
            {
                await base.OnExternalActionPerformed(parameters).ConfigureAwait(false);
            }
        }
    }
}
