/*
 * Ends the firmware update flow as soon as this state is activated, since, as its log message
 * says, firmware cannot be upgraded in half connection mode. Activation first runs the base
 * handling and requests termination of the context. It then logs an informational message and
 * activates the fitting session if one is open, otherwise requesting the launch pad. The state
 * shows no view of its own.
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
using CyveZo.XPlatform.Logging.Interfaces;

namespace CyveZo.Fuse2.HIFirmwareUpdate.States
{
    public class HIFirmwareUpdateHalfConnectionState : FuseState<IHIFirmwareUpdateContext>
    {
        private ISystemStateService _SystemStateService;

        public HIFirmwareUpdateHalfConnectionState(IHIFirmwareUpdateContext context, ICyveZoLogger logger, IRegionManager regionManager, ISystemStateService systemStateService) : base(context, logger)
        {
            _SystemStateService = systemStateService;
        }

        /// <summary>
        /// Returning null defines no transitions here, because leaving this state is handled by its
        /// activation.
        /// </summary>
        protected override SortedSet<Transition> BuildTransitions()
        {
            return null;
        }

        protected override async Task HandleStateActivation()
        {
            await base.HandleStateActivation().ConfigureAwait(false);
            await Context.RequestTermination();

            Logger.Log("Cannot upgrade firmware in half connection mode", Category.Info);

            if (_SystemStateService.IsInFittingSession)
            {
                await _SystemStateService.ActivateFittingSession().ConfigureAwait(false);
            }
            else
            {
                await _SystemStateService.RequestLaunchPad().ConfigureAwait(false);
            }
        }
    }
}
