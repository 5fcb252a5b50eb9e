/*
 * Connection state for wireless device detection. It has one unconditional order-1 transition back
 * into DeviceDetectionSuperState, and it picks its main view navigation by session type: the
 * device detection web page outside a TA session, the base ConnectionViewState navigation during
 * one.
 */
using System.Collections.Generic;
using Prism.Regions;
using CyveZo.Fuse2.ContextClient;
using CyveZo.Fuse2.FittingFrameWorkAPI.Interfaces;
using CyveZo.Fuse2.StateMachineCore;
using CyveZo.Fuse3.FittingFrameworkAPI.Interfaces;
using CyveZo.Fuse3.Logging.Interfaces;
using CyveZo.Fuse2.UICommon;
using CyveZo.Fuse2.UICommon.Interfaces;

namespace CyveZo.Fuse2.Connection.ConnectionStateMachine.States
{
    public class DeviceDetectionWirelessState : ConnectionViewState
    {
        /// <summary>
        /// Injected web page navigator, used only when no TA session is active.
        /// </summary>
        IWebpageActionRequest _WebpageActionRequest;
        public DeviceDetectionWirelessState(IConnectionContext context, ICyveZoLogger logger, IFittingAPIConnectionHandler connectionHandler,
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
                    TrailLog = "Devices selected"
                }
            };
        }

        protected override string ViewName()
        {
            return "DeviceDetectionWirelessView";
        }

        /// <summary>
        /// Outside a TA session the device detection web page is used; during a TA session the base
        /// navigation runs instead.
        /// </summary>
        protected override void HandleMainViewNavigation()
        {
            bool isTAInSession = SessionHandler.IsTAInSession;
            if (!isTAInSession)
            {
                _WebpageActionRequest.NavigateTo(WebNavigation.DeviceDetection);
            }
            else
            {
                base.HandleMainViewNavigation();
            }
        }
    }
}
