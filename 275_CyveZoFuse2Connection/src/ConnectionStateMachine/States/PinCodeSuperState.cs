/*
 * Decides where the connection flow goes once the pin-code stage is reached, then leaves at once.
 * It defines three numbered transitions: pin-code validation when the validator reports a side
 * that needs it, a warning when an invalid-permanent-pin flag is in the context parameters, and
 * otherwise session initialization. The first condition is not pure, because checking it can write
 * the side to validate into the shared context parameters.
 */
using Prism.Ioc;
using CyveZo.Fuse2.FittingFrameWorkAPI.Interfaces;
using CyveZo.Fuse2.StateMachineCore;
using CyveZo.Fuse2.StringService.Interfaces;
using CyveZo.Fuse3.DomainSupport.Interfaces;
using CyveZo.Fuse3.FittingFrameworkAPI.Interfaces;
using CyveZo.Fuse3.Logging.Interfaces;
using CyveZo.XPlatform.Common;
using System;
using System.Collections.Generic;
using System.ComponentModel.Design;
using System.Resources;
using System.Threading.Tasks;

namespace CyveZo.Fuse2.Connection.ConnectionStateMachine.States
{
    [Milestone(60)]
    public class PinCodeSuperState : FuseState<IConnectionContext>
    {
        private const int MinimumPoints = 2;

        private IFittingAPIConnectionValidation _ConnectionValidator;
        private IFittingAPIConnectionHandler _ConnectionHandler;
        private IFittingAPISessionPropertiesHandler _SessionHandler;
        private IFittingAPISatisfyHandler _SatisfyHandler;

        public PinCodeSuperState(
           IConnectionContext context,
           ICyveZoLogger logger,
            IFittingAPIConnectionValidation connectionValidator,
            IFittingAPIConnectionHandler connectionHandler,
            IFittingAPISessionPropertiesHandler sessionHandler,
            IFittingAPISatisfyHandler satisfyHandler)
           : base(context, logger)
        {
            _ConnectionValidator = connectionValidator;
            _ConnectionHandler = connectionHandler;
            _SessionHandler = sessionHandler;
            _SatisfyHandler = satisfyHandler;
        }

        protected override SortedSet<Transition> BuildTransitions()
        {
            var transitions = new SortedSet<Transition>();

            // Checking this condition is not read-only, since ShouldValidatePinCode may add
            // ValidatePinCodeSide to Context.Parameters.
            transitions.Add(new Transition(1)
            {
                Condition = ShouldValidatePinCode,
                State = typeof(PinCodeValidationState),
                TrailLog = "Validate pin code"
            });

            transitions.Add(new Transition(2)
            {
                Condition = IsPermanentPinCodeInvalid,
                State = typeof(InvalidPermanentPinWarningState),
                TrailLog = "Invalid permanent pin entered"
            });

            // Transition.Always makes session initialization the fallback for when neither earlier
            // condition holds.
            transitions.Add(new Transition(3)
            {
                Condition = Transition.Always,
                State = typeof(SessionInitializationSuperState),
                TrailLog = nameof(SessionInitializationSuperState)
            });

            return transitions;
        }

        protected override async Task HandleStateActivation()
        {
            // Activation waits for no input and hands straight over to whichever transition is
            // active.
            await PerformCurrentActiveTransition();
        }

        /// <summary>
        /// Returns true if the pinCode has not been validated yet.
        /// </summary>
        private bool ShouldValidatePinCode()
        {
            // A missing parameter falls back to 0 through ?. and ??, which is the default EarSide
            // value.
            var readSide = Context.Parameters["ReadSide"]?.GetValueAs<EarSide>() ?? 0;
            var connectSide = Context.Parameters["ConnectSide"]?.GetValueAs<EarSide>() ?? 0;

            // The validator combines both sides into the single side that still needs a pin check,
            // and EarSide.None means no check is needed.
            var result = _ConnectionValidator.GetValidatePinCodeSide(readSide, connectSide);
            if (result != EarSide.None)
            {
                // The side is stored only when it is real, so later states can see which ear to
                // validate.
                Context.Parameters.Add("ValidatePinCodeSide", result);
            }

            return result != EarSide.None;
        }

        /// <summary>
        /// Returns true if the permanent pin code has been marked as invalid
        /// </summary>
        private bool IsPermanentPinCodeInvalid()
        {
            // Only the key's presence matters here, not the value stored under it.
            return Context.Parameters.Has("IsPermanentPinInValid");
        }
    }
}
