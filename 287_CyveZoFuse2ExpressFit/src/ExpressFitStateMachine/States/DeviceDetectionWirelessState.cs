/*
 * Shows DeviceDetectionWirelessView, but drives the main view through a web page navigation
 * request instead of the base navigation. After that, a single transition marked Transition.Always
 * moves on to ConnectionSuperState.
 */
using System.Collections.Generic;
using Prism.Regions;
using CyveZo.Fuse3.Logging.Interfaces;
using CyveZo.Fuse2.StateMachineCore;
using CyveZo.Fuse2.UICommon;
using CyveZo.Fuse2.UICommon.Interfaces;
using CyveZo.Fuse3.FittingFrameworkAPI.Interfaces;

namespace CyveZo.Fuse2.ExpressFit.ExpressFitStateMachine.States
{
    public class DeviceDetectionWirelessState : ExpressFitViewState
    {
        /// <summary>
        /// Sends the navigation request to the web page that replaces the base main-view
        /// navigation.
        /// </summary>
        private IWebpageActionRequest _WebpageActionRequest;
        private IFittingAPISessionPropertiesHandler _SessionHandler;

        public DeviceDetectionWirelessState(IExpressFitContext context, ICyveZoLogger logger, IRegionManager regionManager,ISyneNia navigation, IWebpageActionRequest webpageActionRequest, IFittingAPISessionPropertiesHandler sessionHandler)
            : base(context, logger, regionManager,navigation)
        {
            _WebpageActionRequest = webpageActionRequest;
            _SessionHandler = sessionHandler;
        }

        /// <summary>
        /// This is the only transition, logged as "Devices selected", so leaving wireless detection
        /// always continues to ConnectionSuperState.
        /// </summary>
        protected override SortedSet<Transition> BuildTransitions()
        {
            var transitions = new SortedSet<Transition> {
                                                            new Transition(1)
                                                            {
                                                                Condition = Transition.Always,
                                                                State = typeof (ConnectionSuperState),
                                                                TrailLog = "Devices selected"
                                                            },
                                                        };
            return transitions;
        }

        protected override string ViewName()
        {
            return "DeviceDetectionWirelessView";
        }

        /// <summary>
        /// Replaces the base main-view navigation. The web page is asked to navigate to
        /// WebNavigation.AutofitDetection, and nothing here navigates a region directly.
        /// </summary>
        protected override void HandleMainViewNavigation()
        {
            _WebpageActionRequest.NavigateTo(WebNavigation.AutofitDetection, false, null);
        }
    }
}
