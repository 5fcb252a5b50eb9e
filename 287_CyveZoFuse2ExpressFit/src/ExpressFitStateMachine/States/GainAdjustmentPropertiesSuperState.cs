/*
 * Groups the gain adjustment step. The gain adjustment properties state comes first, followed by
 * DFSCalibrationSuperState. Neither transition checks anything, and activation runs the base
 * handling before performing the current transition.
 */
using Prism.Ioc;
using Prism.Regions;
using CyveZo.Fuse2.FittingFrameWorkAPI.Interfaces;
using CyveZo.Fuse2.StateMachineCore;
using CyveZo.Fuse3.Logging.Interfaces;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace CyveZo.Fuse2.ExpressFit.ExpressFitStateMachine.States
{
    [Milestone(50)]
    public class GainAdjustmentPropertiesSuperState : FuseState<IExpressFitContext>
    {
        private IRegionManager _RegionManager;
        private IFittingAPIConnectionHandler _ConnectionHandler;

        public GainAdjustmentPropertiesSuperState(IExpressFitContext context, ICyveZoLogger logger, IRegionManager regionManager,
                                                 IFittingAPIConnectionHandler connectionHandler) : base(context, logger)
        {
            _RegionManager = regionManager;
            _ConnectionHandler = connectionHandler;
        }

        protected override SortedSet<Transition> BuildTransitions()
        {
            var sortedSet = new SortedSet<Transition>();

            // Proceed to gain adjustment propeties
            sortedSet.Add(new Transition(1)
            {
                Condition = Transition.Always,
                State = typeof(GainAdjustmentPropertiesState),
                TrailLog = $"Proceed to Gain Adjustment Properties"
            });

            // Always true and numbered after the gain adjustment page, so DFS calibration follows
            // it.
            sortedSet.Add(new Transition(2)
            {
                Condition = Transition.Always,
                State = typeof(DFSCalibrationSuperState),
                TrailLog = $"Proceed to DFSCalibration State"
            });

            return sortedSet;
        }

        /// <summary>
        /// The base activation is awaited before the current transition is performed.
        /// </summary>
        protected async override Task HandleStateActivation()
        {
            await base.HandleStateActivation().ConfigureAwait(false);
            await PerformCurrentActiveTransition().ConfigureAwait(false);
        }
    }
}
