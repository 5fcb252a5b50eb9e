/*
 * Handles actions on the screen shown after a firmware update has failed, with one Always
 * transition to HIFirmwareUpdateSuperState. Back, or no parameters at all, terminates the context
 * and returns to the fitting session or, outside one, to the launch pad. A skip request terminates
 * and activates the fitting session, and anything else goes to the base class.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Prism.Regions;
using CyveZo.Fuse2.ContextClient;
using CyveZo.Fuse2.StateMachineCore;
using CyveZo.Fuse2.StatemachinePresentation.States;
using CyveZo.Fuse3.FittingFrameworkAPI.Interfaces;
using CyveZo.Fuse3.Logging.Interfaces;
using CyveZo.Fuse3.Shared.Common;

namespace CyveZo.Fuse2.HIFirmwareUpdate.States
{
    public class HIFirmwareUpdateFailedState : BaseViewState<IHIFirmwareUpdateContext>
    {
        private ISystemStateService _SystemStateService;

        public HIFirmwareUpdateFailedState(IHIFirmwareUpdateContext context, ICyveZoLogger logger, IRegionManager regionManager, ISystemStateService systemStateService, IFittingAPISessionPropertiesHandler sessionHandler) : base(context, logger, regionManager)
        {
            _SystemStateService = systemStateService;
        }

        protected override SortedSet<Transition> BuildTransitions()
        {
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
            return "HIFirmwareUpdateFailedView";
        }

        protected override async Task OnExternalActionPerformed(ParameterCollection parameters)
        {
            // Unlike the available state, null coalesces to true here: with parameters null, null
            // ?? true gives true, so a missing collection is treated as Back. The else-if below
            // therefore only runs with a non-null collection.
            if (parameters?.Has("Back") ?? true)
            {
                await Context.RequestTermination();

                if (_SystemStateService.IsInFittingSession)
                {
                    await _SystemStateService.ActivateFittingSession().ConfigureAwait(false);
                }
                else
                {
                    await _SystemStateService.RequestLaunchPad().ConfigureAwait(false);
                }

            }
            else if (parameters.Has("FirmwareUpdateSkipRequested"))
            {
                // A skip request activates the fitting session directly, without the
                // IsInFittingSession check used for Back.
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
