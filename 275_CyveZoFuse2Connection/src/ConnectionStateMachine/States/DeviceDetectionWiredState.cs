/*
 * Connection state for wired device detection. It has a single unconditional order-1 transition
 * back into DeviceDetectionSuperState, and its main view navigation goes to the device detection
 * web page through IWebpageActionRequest instead of the base navigation.
 */
using System.Collections.Generic;
using Prism.Regions;
using CyveZo.Fuse2.ContextClient;
using CyveZo.Fuse2.FittingFrameWorkAPI.Interfaces;
using CyveZo.Fuse2.StateMachineCore;
using CyveZo.Fuse3.FittingFrameworkAPI.Interfaces;
using CyveZo.Fuse3.Logging.Interfaces;
using CyveZo.Fuse2.UICommon;
using CyveZo.XPlatform.Common;
using CyveZo.Fuse2.UICommon.Interfaces;

namespace CyveZo.Fuse2.Connection.ConnectionStateMachine.States
{
    public class DeviceDetectionWiredState : ConnectionViewState
    {
        /// <summary>
        /// Injected web page navigator used in place of the base main view navigation.
        /// </summary>
        IWebpageActionRequest _WebpageActionRequest;

        public DeviceDetectionWiredState(IConnectionContext context, ICyveZoLogger logger, IFittingAPIConnectionHandler connectionHandler,
            IFittingAPIHostHandler hostHandler, IRegionManager regionManager, ISystemStateService systemStateService,
            IFittingAPISessionPropertiesHandler sessionHandler, IWebpageActionRequest webpageActionRequest)
            : base(context, logger, regionManager, systemStateService, sessionHandler, connectionHandler, hostHandler) 
        { 
            _WebpageActionRequest = webpageActionRequest;
        }

        /// <summary>
        /// The only transition is unconditional, so this state always leads back into
        /// DeviceDetectionSuperState.
        /// </summary>
        protected override SortedSet<Transition> BuildTransitions()
        {
            return new SortedSet<Transition>
            {
                new Transition(1)
                {
                    Condition = Transition.Always,
                    State = typeof(DeviceDetectionSuperState),
                    TrailLog = "Devices detected"
                }
            };
        }

        protected override string ViewName()
        {
            return "DeviceDetectionWiredView";
        }

        /// <summary>
        /// Replaces the base navigation entirely: the device detection web page is shown and
        /// base.HandleMainViewNavigation is never called.
        /// </summary>
        protected override void HandleMainViewNavigation()
        {
            _WebpageActionRequest.NavigateTo(WebNavigation.DeviceDetection);
        }
    }
}
