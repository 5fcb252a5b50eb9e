using Prism.Regions;
using CyveZo.Fuse2.ContextClient;
using CyveZo.Fuse2.FittingFrameWorkAPI.Interfaces;
using CyveZo.Fuse2.StateMachineCore;
using CyveZo.Fuse3.FittingFrameworkAPI.Interfaces;
using CyveZo.Fuse3.Logging.Interfaces;
using CyveZo.XPlatform.Common;
using System.Collections.Generic;

namespace CyveZo.Fuse2.Connection.ConnectionStateMachine.States
{
    /// <summary>
    /// State representing the scenario where the detected hearing instruments exceed the advanced limit, but a binaural hearing instrument is requested, leading to a mismatch.
    /// The user is informed and asked to connect a hearing instrument or remove the fitting to fit a hearing instrument on the opposite side.
    /// </summary>
    public class BinauralMismatchState : ConnectionViewState
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="BinauralMismatchState"/> class.
        /// </summary>
        public BinauralMismatchState(IConnectionContext context, ICyveZoLogger logger, IFittingAPIConnectionHandler connectionHandler, IFittingAPIHostHandler hostHandler, IRegionManager regionManager, ISystemStateService systemStateService, IFittingAPISessionPropertiesHandler sessionHandler) : base(context, logger, regionManager, systemStateService, sessionHandler, connectionHandler, hostHandler)
        {
        }

        protected override System.Collections.Generic.SortedSet<CyveZo.Fuse2.StateMachineCore.Transition> BuildTransitions()
        {
            return new SortedSet<Transition>
            {
                new Transition(1)
                {
                    Condition = Transition.Always,
                    State = typeof(DeviceDetectionSuperState),
                    TrailLog = "Retry Detection"
                },
            };
        }

        protected override string ViewName()
        {
            return "BinauralMismatchView";
        }
    }
}
