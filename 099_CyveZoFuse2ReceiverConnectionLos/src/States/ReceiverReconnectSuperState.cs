/*
 * Checks first whether the receiver connection was lost and routes there, or to troubleshooting,
 * or on to mismatch evaluation. Its three transitions carry ids 1 to 3, and the last one has a
 * condition that holds in every case. The conditions query the connection validator and the
 * connection handler each time they run, so they see the current connection state instead of a
 * stored snapshot. A set TroubleshootRequested or NotCompatibleReceiver parameter blocks the
 * connection-lost route.
 */
using CyveZo.Fuse2.StateMachineCore;
using CyveZo.Fuse3.Logging.Interfaces;
using CyveZo.XPlatform.Common;
using System.Collections.Generic;
using System.Threading.Tasks;
using FittingApiConnection = CyveZo.Fuse2.FittingFrameWorkAPI.Interfaces;

namespace CyveZo.Fuse2.ReceiverConnectionLost.States
{
    /// <summary>
    /// This state checks whether the receiver connection is lost and routes to the matching state.
    /// </summary>
    [Milestone(100)]
    public class ReceiverReconnectSuperState : FuseState<IReceiverConnectionLostContext>
    {
        #region Private Fields

        /// <summary>
        /// Gives the side the handler treats as connected, and the per-ear device information.
        /// </summary>
        private FittingApiConnection.IFittingAPIConnectionHandler _ConnectionHandler;
        /// <summary>
        /// Gives the receiver side the validator currently detects.
        /// </summary>
        private FittingApiConnection.IFittingAPIConnectionValidation _ConnectionValidator;

        #endregion Private Fields

        #region Public Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="ReceiverReconnectSuperState"/> class.
        /// </summary>
        /// <param name="context">The context.</param>
        /// <param name="logger">The logger.</param>
        public ReceiverReconnectSuperState(
            IReceiverConnectionLostContext context,
            ICyveZoLogger logger,
            FittingApiConnection.IFittingAPIConnectionHandler connectionHandler,
            FittingApiConnection.IFittingAPIConnectionValidation connectionValidator) : base(context, logger)
        {
            _ConnectionHandler = connectionHandler;
            _ConnectionValidator = connectionValidator;
        }

        #endregion Public Constructors

        #region Protected Methods

        protected override SortedSet<Transition> BuildTransitions()
        {
            return new SortedSet<Transition>
            {
                new Transition(1)
                {
                    Condition = IsReceiverConnectionLost,
                    State = typeof(ReceiverLostConnectionState),
                    TrailLog = "Receiver Lost State Requested",
                },
                new Transition(2)
                {
                    Condition = IsTroubleshootRequested,
                    State = typeof(TroubleshootRequestedState),
                    TrailLog = "Receiver Re-Detection Requested",
                },
                new Transition(3)
                {
                    Condition = Transition.Always,
                    State = typeof(ReceiverMismatchEvaluationSuperState),
                    TrailLog = "Transition to Receiver Connection Evaluation SuperState",
                },
            };
        }

        /// <summary>
        /// Handles the state activation.
        /// </summary>
        /// <returns></returns>
        protected override Task HandleStateActivation()
        {
            return PerformCurrentActiveTransition();
        }
        #endregion Protected Methods

        #region Private Methods
        private bool IsReceiverConnectionLost()
        {
            // A disconnection or a changed receiver counts as a loss only when neither blocking
            // flag is set. For example, a disconnect with TroubleshootRequested set returns false,
            // while the troubleshoot condition then holds.
            if (IsReceiverDisconnected() || IsReceiverChangedWhileHIDisconnected())
            {
                if (!Context.Parameters.Has(ReceiverConnectionLost.Common.ReceiverConnectionLostParameter.TroubleshootRequested))
                {
                    return !Context.Parameters.Has(ReceiverConnectionLost.Common.ReceiverConnectionLostParameter.NotCompatibleReceiver);
                }
            }

            return false;
        }

        private bool IsTroubleshootRequested()
        {
            return Context.Parameters.Has(ReceiverConnectionLost.Common.ReceiverConnectionLostParameter.TroubleshootRequested);
        }

        private bool IsReceiverDisconnected()
        {
            // Any inequality between the side the validator detects and the handler's connected
            // side counts as disconnected.
            return !(_ConnectionValidator.GetConnectedReceiverSide() == _ConnectionHandler.ConnectedSide);
        }

        private bool IsReceiverChangedWhileHIDisconnected()
        {
            var isChanged = false;

            // An ear counts only when both the handler and the validator include it. Because &&
            // short-circuits, device information is fetched only for such a side.
            if (_ConnectionHandler.ConnectedSide.ContainsSide(EarSide.Right)
                                && _ConnectionValidator.GetConnectedReceiverSide().ContainsSide(EarSide.Right)
                                && _ConnectionHandler.GetDeviceInformation(EarSide.Right).ReceiverData.IsReceiverChanged())
            {
                isChanged = true;
            }

            // The left ear is checked even when the right has already set the result, because
            // there is no early return.
            if (_ConnectionHandler.ConnectedSide.ContainsSide(EarSide.Left)
                                && _ConnectionValidator.GetConnectedReceiverSide().ContainsSide(EarSide.Left)
                                && _ConnectionHandler.GetDeviceInformation(EarSide.Left).ReceiverData.IsReceiverChanged())
            {
                isChanged = true;
            }

            return isChanged;
        }

        #endregion
    }
}
