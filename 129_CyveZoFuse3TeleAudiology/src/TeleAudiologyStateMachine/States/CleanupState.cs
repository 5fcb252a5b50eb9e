/*
 * Ends a tele-audiology connection. On activation it announces ConnectionTerminatedEvent through
 * the event aggregator and then routes the main content regions back to the fitting page. Its
 * single transition always leads on to CleanupSuperState, and the view shown while it runs is
 * named CleanupView.
 */
using CyveZo.Fuse2.ContextClient;
using CyveZo.Fuse2.StateMachineCore;
using CyveZo.Fuse2.UICommon;
using CyveZo.Fuse3.Logging.Interfaces;
using CyveZo.Fuse3.Presentation.Interfaces;
using CyveZo.Fuse3.Shared.Common;
using Prism.Events;
using Prism.Regions;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace CyveZo.Fuse3.TeleAudiology.TeleAudiologyStateMachine.States
{
    public class CleanupState : TeleAudiologyViewState
    {
        /// <summary>
        /// Set by the constructor and used only to publish the termination event on activation.
        /// </summary>
        private readonly IEventAggregator _EventAggregator;

        public CleanupState(ITeleAudiologyContext context, ICyveZoLogger logger, IRegionManager regionManager, IEventAggregator eventAggregator)
            : base(context, logger, regionManager)
        {
            _EventAggregator = eventAggregator;

        }

        protected override async Task HandleStateActivation()
        {
            await base.HandleStateActivation().ConfigureAwait(false);

            // Published with no payload, after base activation and before the region navigation
            // below.
            _EventAggregator.GetEvent<ConnectionTerminatedEvent>().Publish();

            // Two-step navigation: MainSystemContentView goes into the MainSystemContent region,
            // then FittingPage goes into MainContent.
            RegionManager
               .NavigateTo("MainSystemContentView")
               .In("MainSystemContent")
               .ThenTo("FittingPage")
               .In("MainContent");
        }

        /// <summary>
        /// Adds no behaviour; each external action goes straight to the base handler.
        /// </summary>
        protected override Task OnExternalActionPerformed(ParameterCollection parameters)
        {
            return base.OnExternalActionPerformed(parameters);
        }

        protected override SortedSet<Transition> BuildTransitions()
        {
            return new SortedSet<Transition>()
            {
                new Transition(1)
                {
                    Condition = Transition.Always,
                    State = typeof(CleanupSuperState)
                }
            };
        }

        protected override string ViewName() => "CleanupView";
    }
}
