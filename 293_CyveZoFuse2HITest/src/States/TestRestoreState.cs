/*
 * View state that shows TestRestoreView and, once the base activation has finished, asks the
 * connection handler to verify the receivers after reconnect. It leads back to StartSuperState
 * when the Back parameter has a value, and to TestSuperState otherwise.
 */
#nullable enable
using System.Collections.Generic;
using System.Threading.Tasks;
using Prism.Regions;
using CyveZo.Fuse2.FittingFrameWorkAPI.Interfaces;
using CyveZo.Fuse2.HITest.Views;
using CyveZo.Fuse2.StateMachineCore;
using CyveZo.Fuse2.StatemachinePresentation.States;
using CyveZo.Fuse3.Logging.Interfaces;

namespace CyveZo.Fuse2.HITest.States
{
    public class TestRestoreState : BaseViewState<IHITestContext>
    {
        private IFittingAPIConnectionHandler _ConnectionHandler;

        public TestRestoreState(
            IHITestContext context, ICyveZoLogger logger, IFittingAPIConnectionHandler connectionHandler, IRegionManager regionManager)
            : base(context, logger, regionManager)
        {
            _ConnectionHandler = connectionHandler;
        }

        protected override SortedSet<Transition> BuildTransitions()
        {
            return new SortedSet<Transition>
            {
                new Transition(1)
                {
                    Condition = IsBackRequested,
                    State = typeof(StartSuperState),
                    TrailLog = "Transition to DeviceTest SelectionSuperState",
                },
                new Transition(2)
                {
                    Condition = Transition.Always,
                    State = typeof(TestSuperState),
                    TrailLog = "Transition to Test SuperState",
                }
            };
        }

        protected override string ViewName() => nameof(TestRestoreView);

        protected override async Task HandleStateActivation()
        {
            await base.HandleStateActivation().ConfigureAwait(false);
            // Runs only after the base activation has been awaited, so verification starts once
            // the view state's own activation is complete.
            _ConnectionHandler.VerifyReceiversAfterReconnect();
        }

        /// <summary>
        /// Uses HasValue rather than Has. A null Parameters collection gives false, so the fallback
        /// to TestSuperState applies.
        /// </summary>
        private bool IsBackRequested() => Context.Parameters?.HasValue(Constants.Back) ?? false;
    }
}
