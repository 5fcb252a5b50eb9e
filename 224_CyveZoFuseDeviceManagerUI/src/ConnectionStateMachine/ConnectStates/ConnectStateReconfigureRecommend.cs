/*
 * Offers reconfiguration of products when the validator recommends it. The state is skipped while
 * reconfiguration is completed or in reconfiguration mode. Express-fit and test modes use their
 * own validator check. The shared FilterSide collects every side offered here. HandleStateEvent
 * calls SetReconfigurationParameters for any event before returning the default next state.
 */
using CyveZo.Fuse.Common;
using CyveZo.Fuse.DeviceManager.UI.ViewModels;
using CyveZo.Fuse.DeviceManager.UI.Common;
using CyveZo.Fuse.Domain.Interfaces;
using CyveZo.Fuse.FrameWorkController.Interfaces;
using CyveZo.Fuse.Support;

namespace CyveZo.Fuse.DeviceManager.UI.ConnectionStateMachine.ConnectStates
{
    public class ConnectStateReconfigureRecommend : IConnectState
    {
        /// <summary>
        /// Recomputed, starting from NO_EARS, on every ShouldExecute call and read by
        /// ExecuteAction.
        /// </summary>
        private EarSide _ReconfigureSide;
        public override ConnectionStates State
        {
            get { return ConnectionStates.ReconfigureRecommend; }
        }

        public ConnectStateReconfigureRecommend(ConnectionDialogViewModel connectionDialogViewModel, ISession session, IFrameWorkController frameworkController)
            : base(connectionDialogViewModel, session, frameworkController)
        {
        }

        public override bool ShouldExecute()
        {
            _ReconfigureSide = EarSide.NO_EARS;
            if (!StateMachine.IsReconfigurationCompleted && !StateMachine.IsReconfigurationMode)
            {
                // check if the products require uppdating
                if (StateMachine.IsInExpressFitMode || StateMachine.IsInTestMode)
                {
                    _ReconfigureSide = Validator.ReconfigurationRecommendedExpressFit();
                }
                else
                {
                    _ReconfigureSide = Validator.ReconfigurationRecommended();
                }

                // The recommendation is filtered by FilterSide, and the remaining sides are
                // combined into FilterSide, so FilterSide builds up across passes.
                _ReconfigureSide = _ReconfigureSide.GetFilteredSide(StateMachine.FilterSide);
                StateMachine.FilterSide = StateMachine.FilterSide.GetCombinedSide(_ReconfigureSide);
            }

            return _ReconfigureSide != EarSide.NO_EARS;
        }

        public override ConnectionViewModelStates GetViewModelState()
        {
            return ConnectionViewModelStates.Connect;
        }

        public override void ExecuteAction()
        {
            Logger.NlogUserWait(State.ToString());
            base.ExecuteAction();
            this.ConnectionViewModel.PrepareRecommendedReconfiguration(_ReconfigureSide);
        }

        public override ConnectionStates HandleStateEvent(ConnectionStates defaultNextState, ConnectionStateEvents connectionStateEvent)
        {
            Logger.NlogUserContinue(State.ToString());
            // Runs for every event, with no check of which one arrived.
            this.StateMachine.SetReconfigurationParameters();
            return defaultNextState;
        }
    }
}
