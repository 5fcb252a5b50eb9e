/*
 * Shows the in-situ preparation view with an IsExpressFit navigation parameter and reacts to one
 * in-situ transition event from the event aggregator. The event's string decides the outcome.
 * Cancel requests termination. Back raises an action with Back set to true, so the base goes back.
 * Any other value raises an action with no parameters, which runs the transition to the in-situ
 * audiometry super state. Initialize has to run first, because it creates the subscription.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

using Prism.Events;
using Prism.Regions;

using CyveZo.Fuse2.StateMachineCore;
using CyveZo.Fuse2.UICommon;
using CyveZo.Fuse3.Logging.Interfaces;

namespace CyveZo.Fuse2.ExpressFit.ExpressFitStateMachine.States
{
    public class InsituAudiometryState : ExpressFitViewState
    {
        private const string Back = "Back";
        private const string Cancel = "Cancel";
        private const string Continue = "Continue";
        private const string IsExpressFit = "IsExpressFit";

        private readonly IEventAggregator _EventAggregator;

        public InsituAudiometryState(
            IExpressFitContext context,
            ICyveZoLogger logger,
            IRegionManager regionManager,
            ISyneNia navigation,
            IEventAggregator eventAggregator)
            : base(context, logger, regionManager, navigation) =>
            _EventAggregator = eventAggregator;

        public async override Task Initialize()
        {
            await base.Initialize().ConfigureAwait(false);
            // The subscription is made after base initialization, and the handler removes it on
            // the first call. Each Initialize therefore lets one event through.
            _EventAggregator.GetEvent<InsituTransitionEvent>().Subscribe(OnInsituTransitionEvent);
        }

        protected override SortedSet<Transition> BuildTransitions()
        {
            SortedSet<Transition> result = new SortedSet<Transition>()
            {
                new Transition(1)
                {
                    Condition = Transition.Always,
                    State = typeof(InsituAudiometrySuperState),
                },
            };
            return result;
        }

        protected override string ViewName() => "InSituMainPreparationView";
        protected override string NavigationId() => "ExpressFitInsitu";

        protected override NavigationParameters GetNavigationParameters()
        {
            NavigationParameters result = base.GetNavigationParameters();
            // Added to whatever the base supplies, so the view receives IsExpressFit = true
            // alongside the base parameters.
            result.Add(IsExpressFit, true);
            return result;
        }

        private void OnInsituTransitionEvent(string parameter)
        {
            // Unsubscribing before acting means a later event published before the next Initialize
            // is not handled.
            _EventAggregator.GetEvent<InsituTransitionEvent>().Unsubscribe(OnInsituTransitionEvent);
            if (parameter == Cancel)
            {
                Context.RequestTermination().Await();
                // Cancel ends here, so no action is raised and no transition runs.
                return;
            }
            // Stays null for anything but Back, e.g. "Continue", so the base reads Back as false
            // and runs the current transition.
            ParameterCollection parameters = null;
            if (parameter == Back)
            {
                parameters = new ParameterCollection();
                parameters.Add(Back, true);
            }
            Context.RaiseActionPerformed(parameters).Await();
        }
    }
}
