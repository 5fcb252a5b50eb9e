/*
 * Decides whether to report a lost receiver or go on to ReceiverMismatchEvaluationSuperState. A
 * receiver counts as lost when the receiver sides seen by the connection validator differ from the
 * handler's ConnectedSide, or when a side connected on both has a changed receiver, unless
 * troubleshooting was requested. When the context holds the Back parameter and nothing is lost, it
 * marks the receivers as connected and returns to the previous state instead of transitioning.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using CyveZo.Fuse2.FittingFrameWorkAPI.Interfaces;
using CyveZo.Fuse2.StateMachineCore;
using CyveZo.Fuse3.Logging.Interfaces;
using CyveZo.XPlatform.Common;

namespace CyveZo.Fuse2.HITest.States
{
    [Milestone(100)]
    public class ReceiverReconnectSuperState : FuseState<IHITestContext>
    {
        private IFittingAPIConnectionHandler _ConnectionHandler;
        private IFittingAPIConnectionValidation _ConnectionValidator;

        public ReceiverReconnectSuperState(IHITestContext context, ICyveZoLogger logger, IFittingAPIConnectionHandler connectionHandler, IFittingAPIConnectionValidation connectionValidator)
           : base(context, logger)
        {
            _ConnectionHandler = connectionHandler;
            _ConnectionValidator = connectionValidator;
        }

        protected override SortedSet<Transition> BuildTransitions()
        {
            return new SortedSet<Transition>
            {
                new Transition(1)
                {
                    Condition = IsReceiverConnectionLost,
                    State = typeof(ReceiverLostConnectionState),
                    TrailLog = $"Receiver Lost State Requested",
                },
                new Transition(2)
                {
                    Condition = Transition.Always,
                    State = typeof(ReceiverMismatchEvaluationSuperState),
                    TrailLog = $"Transition to Receiver Connection Evaluation SuperState",
                },
            };
        }

        protected override Task HandleStateActivation()
        {
            // Back short-cuts only when no receiver is lost. Otherwise the normal transitions run,
            // so the lost-receiver state can still be reached.
            if (Context.Parameters?.Has(Constants.Back) == true && !IsReceiverConnectionLost())
            {
                // Guarded so that a repeated Back pass does not add ReceiversConnected a second
                // time.
                if(!Context.Parameters.Has(Constants.ReceiversConnected))
                {
                    Context.Parameters.Add(Constants.ReceiversConnected, true);
                }
                return Context.GoBack();
            }

            return base.PerformCurrentActiveTransition();
        }

        private bool IsReceiverConnectionLost()
        {
            // The TroubleshootRequested key overrides both checks: while it is present, the
            // receiver is never reported lost from here.
            return (IsReceiverDisconnected() || IsReceiverChangedWhileHIDisconnected()) && !Context.Parameters.Has(Constants.TroubleshootRequested);
        }

        private bool IsTroubleshootRequested()
        {
            return Context.Parameters.Has(Constants.TroubleshootRequested);
        }

        private bool IsReceiverDisconnected()
        {
            return _ConnectionValidator.GetConnectedReceiverSide() != _ConnectionHandler.ConnectedSide;
        }

        /// <summary>
        /// Checks only the sides present both in the handler's ConnectedSide and in the validator's
        /// receiver sides. For example, with Left connected on both and a changed left receiver, it
        /// returns true whatever the right side holds.
        /// </summary>
        private bool IsReceiverChangedWhileHIDisconnected()
        {
            var retVal = false;

            if (_ConnectionHandler.ConnectedSide.ContainsSide(EarSide.Left) && _ConnectionValidator.GetConnectedReceiverSide().ContainsSide(EarSide.Left))
            {
                if (_ConnectionHandler.GetDeviceInformation(EarSide.Left).ReceiverData.IsReceiverChanged())
                {
                    retVal = true;
                }
            }
            if (_ConnectionHandler.ConnectedSide.ContainsSide(EarSide.Right) && _ConnectionValidator.GetConnectedReceiverSide().ContainsSide(EarSide.Right))
            {
                if (_ConnectionHandler.GetDeviceInformation(EarSide.Right).ReceiverData.IsReceiverChanged())
                {
                    retVal = retVal || true;
                }
            }

            return retVal;
        }
    }
}
