/*
 * Classifies how much usable data the connected instruments hold before an explicit read and
 * stores the result in the state machine's ExplicitReadState. ExecuteAction passes the session's
 * connected side to GetReadState. GetReadState checks each ear's instrument status and, for both
 * ears, whether the active product is HiFresh. The state always executes, shows the ExplicitRead
 * view and sends every event to the default next state.
 */
namespace CyveZo.Fuse.DeviceManager.UI.ConnectionStateMachine.ConnectStates
{
    public class ConnectStateInitializeExplicitRead : IConnectState
    {
        #region Public Constructors

        public ConnectStateInitializeExplicitRead(ViewModels.ConnectionDialogViewModel connectionDialogViewModel, Domain.Interfaces.ISession session, FrameWorkController.Interfaces.IFrameWorkController frameworkController) : base(connectionDialogViewModel, session, frameworkController)
        {
        }

        #endregion

        #region Public Properties

        public override Common.ConnectionStates State => Common.ConnectionStates.InitializeExplicitRead;

        #endregion

        #region Private Methods

        /// <summary>
        /// Function that maps the current state based on the provided EarSide 
        /// </summary>
        private Common.ReadStates GetReadState(Fuse.Common.EarSide side)
        {
            // A null session skips the switch, so this initial value, BothSidesNoDataBoth, is
            // returned.
            Common.ReadStates returnState = Common.ReadStates.BothSidesNoDataBoth;
            if (Session != null)
            {
                switch (side)
                {
                    case Fuse.Common.EarSide.BOTH_EARS:
                        // An ear lacks data when its status is not OK or its active product is
                        // HiFresh; a null product counts as not HiFresh. Both ears lacking data,
                        // or both carrying InvalidPin or ClientMismatch, gives
                        // BothSidesNoDataBoth. Otherwise the right ear is tested before the left,
                        // so a right ear with data and a left ear without gives
                        // BothSidesNoDataLeft.
                        if ((((Session.RightInstrumentStatus != Fuse.Common.InstrumentStatus.OK) || (Session.ActiveProductRight?.IsHiFresh(Fuse.Common.EarSide.RIGHT_EAR) ?? false)) &&
                            ((Session.LeftInstrumentStatus != Fuse.Common.InstrumentStatus.OK) || (Session.ActiveProductLeft?.IsHiFresh(Fuse.Common.EarSide.LEFT_EAR) ?? false))) ||
                            ((Session.RightInstrumentStatus.HasFlag(Fuse.Common.InstrumentStatus.InvalidPin) || Session.RightInstrumentStatus.HasFlag(Fuse.Common.InstrumentStatus.ClientMismatch))
                            && (Session.LeftInstrumentStatus.HasFlag(Fuse.Common.InstrumentStatus.InvalidPin) || Session.LeftInstrumentStatus.HasFlag(Fuse.Common.InstrumentStatus.ClientMismatch))))
                        {
                            returnState = Common.ReadStates.BothSidesNoDataBoth;
                        }
                        else if ((Session.RightInstrumentStatus != Fuse.Common.InstrumentStatus.OK) || (Session.ActiveProductRight?.IsHiFresh(Fuse.Common.EarSide.RIGHT_EAR) ?? false))
                        {
                            returnState = Common.ReadStates.BothSidesNoDataRight;
                        }
                        else if ((Session.LeftInstrumentStatus != Fuse.Common.InstrumentStatus.OK) || (Session.ActiveProductLeft?.IsHiFresh(Fuse.Common.EarSide.LEFT_EAR) ?? false))
                        {
                            returnState = Common.ReadStates.BothSidesNoDataLeft;
                        }        
                        else
                        {
                            returnState = Common.ReadStates.OKBoth;
                        }
                        break;
                    case Fuse.Common.EarSide.RIGHT_EAR:
                        // Single-ear cases test only the status, not HiFresh, so an OK right ear
                        // whose product is HiFresh still yields OKRight.
                        returnState = Session.RightInstrumentStatus == Fuse.Common.InstrumentStatus.OK
                                                          ? Common.ReadStates.OKRight
                                                          : Common.ReadStates.BothSidesNoDataRight;
                        break;
                    case Fuse.Common.EarSide.LEFT_EAR:
                        returnState = Session.LeftInstrumentStatus == Fuse.Common.InstrumentStatus.OK
                                                          ? Common.ReadStates.OKLeft
                                                          : Common.ReadStates.BothSidesNoDataLeft;
                        break;
                    default:
                        // Any side other than the three cases above, such as NO_EARS, is treated
                        // as OKBoth.
                        returnState = Common.ReadStates.OKBoth;
                        break;
                }
            }
            return returnState;
        }

        #endregion

        public override bool ShouldExecute()
        {
            return true;
        }

        public override Common.ConnectionViewModelStates GetViewModelState()
        {
            return Common.ConnectionViewModelStates.ExplicitRead;
        }

        public override void ExecuteAction()
        {
            base.ExecuteAction();
            // The result is stored on the state machine rather than kept here, because
            // HandleStateEvent does not use it.
            StateMachine.ExplicitReadState = GetReadState(Session.GetConnectedSide());
        }

        public override Common.ConnectionStates HandleStateEvent(Common.ConnectionStates defaultNextState, Common.ConnectionStateEvents connectionStateEvent)
        {
            // Every event, failures included, goes to the default next state.
            return defaultNextState;
        }
    }
}
