using Prism.Regions;
using CyveZo.Fuse2.ContextClient;
using CyveZo.Fuse2.FittingFrameWorkAPI.Interfaces;
using CyveZo.Fuse2.StateMachineCore;
using CyveZo.Fuse3.FittingFrameworkAPI.Interfaces;
using CyveZo.Fuse3.Logging.Interfaces;
using System.Collections.Generic;

namespace CyveZo.Fuse2.Connection.ConnectionStateMachine.States
{
    /// <summary>
    /// State representing the scenario where the detected hearing instrument are from another market.
    /// The user must acknowledge that the device is from another market and can continue fitting with settings spaces reflecting the device market.
    /// </summary>
    public class DeviceOtherMarketWarningState : ConnectionViewState
    {
        public DeviceOtherMarketWarningState(IConnectionContext context, ICyveZoLogger logger, IFittingAPIConnectionHandler connectionHandler, IFittingAPIHostHandler hostHandler, IRegionManager regionManager, ISystemStateService systemStateService, IFittingAPISessionPropertiesHandler sessionHandler) : base(context, logger, regionManager, systemStateService, sessionHandler, connectionHandler, hostHandler)
        {
        }

        protected override System.Collections.Generic.SortedSet<CyveZo.Fuse2.StateMachineCore.Transition> BuildTransitions()
        {
            return new SortedSet<Transition>
            {
                new Transition(1)
                {
                    // Acknowledging the warning is the only exit. It continues to device
                    // evaluation rather than retrying detection, so the device from another market
                    // stays in use.
                    Condition = Transition.Always,
                    State = typeof(DeviceEvaluationSuperState),
                    TrailLog = "Proceed with Display on connect"
                },
            };
        }

        protected override string ViewName()
        {
            // This string names the warning screen and must match that view's name.
            return "DeviceOtherMarketWarningView";
        }
    }
}
