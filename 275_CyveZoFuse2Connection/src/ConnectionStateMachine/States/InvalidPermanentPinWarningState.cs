/*
 * Backs the warning view for an invalid stored PIN and always forwards external actions to the
 * base handler with no parameters. A Back request first calls Context.EnablePreviousTransition.
 * The state's only transition leads to PinCodeSuperState.
 */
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
    /// Shows a warning that the permanently stored pin code in the current device is not valid.
    /// </summary>
    public class InvalidPermanentPinWarningState : ConnectionViewState
    {
        public InvalidPermanentPinWarningState(IConnectionContext context, ICyveZoLogger logger, IRegionManager regionManager, ISystemStateService systemStateService, IFittingAPISessionPropertiesHandler sessionHandler, IFittingAPIConnectionHandler connectionHandler, IFittingAPIHostHandler hostHandler)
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
            return "InvalidPermanentPinWarningView";
        }

        protected override Task OnExternalActionPerformed(ParameterCollection parameters)
        {
            // Comparing with == true treats a null collection as "no Back request" instead of
            // throwing.
            if (parameters?.Has("Back") == true)
            {
                Context.EnablePreviousTransition();
            }

            // Passing null instead of parameters means the base handler never sees Back or any
            // other key sent by the view.
            return base.OnExternalActionPerformed(null);
        }
    }
}
