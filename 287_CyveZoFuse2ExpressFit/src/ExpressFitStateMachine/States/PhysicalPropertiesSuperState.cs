/*
 * Drives the physical properties step. The physical properties state comes first. The gain
 * adjustment stage follows only when an active product on either side carries a band quantity
 * list, and DFSCalibrationSuperState comes last. On activation the base handling runs before the
 * current transition is performed.
 */
using Prism.Ioc;
using Prism.Regions;
using CyveZo.Fuse2.FittingFrameWorkAPI.Interfaces;
using CyveZo.Fuse2.StateMachineCore;
using CyveZo.Fuse3.FittingFrameworkAPI.Interfaces;
using CyveZo.Fuse3.Logging.Interfaces;
using CyveZo.XPlatform.Common;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace CyveZo.Fuse2.ExpressFit.ExpressFitStateMachine.States
{
    [Milestone(40)]
    public class PhysicalPropertiesSuperState : FuseState<IExpressFitContext>
    {
        private IRegionManager _RegionManager;
        private IFittingAPIConnectionHandler _ConnectionHandler;
        private IFittingAPISessionPropertiesHandler _SessionHandler;

        public PhysicalPropertiesSuperState(IExpressFitContext context, ICyveZoLogger logger, IRegionManager regionManager,
                                            IFittingAPIConnectionHandler connectionHandler, IFittingAPISessionPropertiesHandler sessionHandler) : base(context, logger)
        {
            _RegionManager = regionManager;
            _ConnectionHandler = connectionHandler;
            _SessionHandler = sessionHandler;
        }

        /// <summary>
        /// The first two transitions set ShouldReEvaluationCondition to false, while the DFS
        /// calibration transition keeps the default.
        /// </summary>
        protected override SortedSet<Transition> BuildTransitions()
        {
            var sortedSet = new SortedSet<Transition>();

            // Proceed to physical propeties
            sortedSet.Add(new Transition(1)
            {
                Condition = Transition.Always,
                State = typeof(PhysicalPropertiesState),
                ShouldReEvaluationCondition = false,
                TrailLog = $"Proceed to Physical Properties"
            });

            // Proceed to gaian adjustment propeties
            sortedSet.Add(new Transition(2)
            {
                Condition = ShouldDisplayGainAdjustmentPropertiesPage,
                State = typeof(GainAdjustmentPropertiesSuperState),
                ShouldReEvaluationCondition = false,
                TrailLog = $"Proceed to Gain Adjustment"
            });

            // Always true, so the flow reaches DFS calibration whether or not the gain adjustment
            // stage was offered.
            sortedSet.Add(new Transition(3)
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

        /// <summary>
        /// True when either active product has a non-null BandQtyList. A side with no active
        /// product counts as false, so with only a left product the left list alone decides.
        /// </summary>
        private bool ShouldDisplayGainAdjustmentPropertiesPage()
        {
            return _SessionHandler.LeftActiveProduct?.ProductStore.BandQtyList is not null ||
                  _SessionHandler.RightActiveProduct?.ProductStore.BandQtyList is not null;
        }
    }
}
