/*
 * Shows LostConnectionView and, when an external action arrives, chooses between going back,
 * moving on or ending the run. A "Back" entry in the action's own parameters wins. Otherwise a
 * "WarningRequired" entry in the shared context parameters makes it follow its one transition,
 * which always targets LostConnectionSuperState. With neither entry present, it asks the context
 * to terminate.
 */
namespace CyveZo.Fuse2.HITest.States
{
    using CyveZo.Fuse2.StateMachineCore;
    using CyveZo.Fuse2.StatemachinePresentation.States;
    using CyveZo.Fuse3.Logging.Interfaces;
    using System.Collections.Generic;
    using System.Threading.Tasks;
    using Prism.Regions;

    public class LostConnectionState : BaseViewState<IHITestContext>
    {
        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="LostConnectionState"/> class.
        /// </summary>
        /// <param name="context">The context.</param>
        /// <param name="logger">The <see cref="ICyveZoLogger"/> used to log debugging information.</param>
        public LostConnectionState(IHITestContext context, ICyveZoLogger logger, IRegionManager regionManager)
            : base(context, logger, regionManager)
        {
        }

        #endregion

        #region Methods

        /// <summary>
        /// Builds the transitions.
        /// </summary>
        /// <returns></returns>
        protected override SortedSet<Transition> BuildTransitions()
        {
            var transitions = new SortedSet<Transition>();
            // PerformCurrentActiveTransition below relies on this always-true transition, so the
            // warning path always ends in LostConnectionSuperState.
            transitions.Add(new Transition() { Condition = Transition.Always, State = typeof(LostConnectionSuperState), TrailLog = "Going to LostConnectionSuperState" });

            return transitions;
        }

        private bool ShouldWarn()
        {
            // Absent context parameters count as no warning: the null-conditional chain yields
            // null, which becomes false instead of throwing.
            return Context.Parameters?.Has("WarningRequired") ?? false;
        }

        protected override string ViewName()
        {
            return "LostConnectionView";
        }

        /// <summary>
        /// Called when [external action performed].
        /// </summary>
        /// <param name="parameters">The parameters.</param>
        /// <returns></returns>
        protected override async Task OnExternalActionPerformed(ParameterCollection parameters)
        {
            // The order matters. Back is read from the action's parameters before the
            // context-level warning flag is checked, so a Back press goes back even while a
            // warning is pending. Null action parameters fall through to the warning check.
            if (parameters?.Has("Back") ?? false)
            {
                await Context.GoBack();
            } 
            else if (ShouldWarn())
            {
                await PerformCurrentActiveTransition();
            }
            else
            {
                await Context.RequestTermination();
            }
        }

        #endregion
    }
}
