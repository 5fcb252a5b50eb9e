/*
 * Handles the user's action on the DeviceDFUModeErrorView screen by ending the firmware update
 * flow and returning the user to where they came from. Any external action, whatever its
 * parameters, requests termination of the context, then activates the fitting session if one is
 * open and otherwise asks for the launch pad.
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

namespace CyveZo.Fuse2.HIFirmwareUpdate.States
{
    public class DeviceDFUModeErrorState : BaseViewState<IHIFirmwareUpdateContext>
    {
        private ISystemStateService _SystemStateService;

        public DeviceDFUModeErrorState(IHIFirmwareUpdateContext context, ICyveZoLogger logger, IRegionManager regionManager, ISystemStateService systemStateService) : base(context, logger, regionManager)
        {
            _SystemStateService = systemStateService;
        }

        /// <summary>
        /// Returns null instead of a set, so this state declares no outgoing transitions of its
        /// own.
        /// </summary>
        protected override SortedSet<Transition> BuildTransitions()
        {
            return null;
        }

        protected override string ViewName()
        {
            return "DeviceDFUModeErrorView";
        }

        protected override async Task OnExternalActionPerformed(ParameterCollection parameters)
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
    }
}
