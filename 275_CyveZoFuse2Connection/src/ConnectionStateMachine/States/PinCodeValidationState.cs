using System.Collections.Generic;
using System.Threading.Tasks;
using Prism.Regions;
using CyveZo.Fuse2.ContextClient;
using CyveZo.Fuse2.FittingFrameWorkAPI.Interfaces;
using CyveZo.Fuse2.StateMachineCore;
using CyveZo.Fuse3.FittingFrameworkAPI.Interfaces;
using CyveZo.Fuse3.Logging.Interfaces;
using CyveZo.XPlatform.Common;

namespace CyveZo.Fuse2.Connection.ConnectionStateMachine.States
{
    /// <summary>
    /// Used to collect the wanted pin code from the user. If the collected pin code does not match the entire setup device, the user can decide
    /// if PAS (Public Access Session is wanted or not. The sellection here has pressedence over the PIN Lock selection from the person setup menu).
    /// </summary>
    public class PinCodeValidationState : ConnectionViewState
    {
        public PinCodeValidationState(IConnectionContext context, ICyveZoLogger logger, IFittingAPIConnectionHandler connectionHandler, IFittingAPIHostHandler hostHandler, IRegionManager regionManager, ISystemStateService systemStateService, IFittingAPISessionPropertiesHandler sessionHandler)
            : base(context, logger, regionManager, systemStateService, sessionHandler, connectionHandler, hostHandler)
        {
        }

        protected override SortedSet<Transition> BuildTransitions()
        {
            var transitions = new SortedSet<Transition>();

            transitions.Add(new Transition(1)
            {
                Condition = Transition.Always,
                State = typeof(PinCodeSuperState)
            });

            return transitions;
        }

        protected override string ViewName()
        {
            return "PinCodeValidationView";
        }

        /// <summary>
        /// Back is handled by OnBackRequested and never reaches the base handling.
        /// </summary>
        protected override Task OnExternalActionPerformed(ParameterCollection parameters)
        {
            var task = Task.CompletedTask;

            if (parameters != null && parameters.Has("Back"))
            {
                task = OnBackRequested(parameters);
            }
            else
            {
                // The invalid permanent PIN flag is cleared only when the view sends no
                // parameters, so the warning is not shown again on re-entry.
                if (Context.Parameters.Has("IsPermanentPinInValid") && parameters == null)
                {
                    Context.Parameters.Remove("IsPermanentPinInValid");
                }

                task = base.OnExternalActionPerformed(parameters);
            }

            return task;
        }
    }
}
