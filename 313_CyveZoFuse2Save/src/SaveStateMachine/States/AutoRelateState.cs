using System;
using System.Collections.Generic;
using CyveZo.Fuse2.StateMachineCore;
using CyveZo.Fuse2.Config;
using CyveZo.Fuse3.Logging.Interfaces;
using System.Threading.Tasks;
using Prism.Regions;
using Prism.Events;
using CyveZo.Fuse2.UICommon;

namespace CyveZo.Fuse2.Save.SaveStateMachine.States
{
    /// <summary>
    /// AutoRelateState class
    /// Manage AutoRelate view and the transition to SaveHandlingSuperState when Autorelate completed
    /// </summary>
    public class AutoRelateState : SaveViewState
    {

        #region State commands

        /// <summary>
        /// Unique identifier for the fullscreen layout to show autorelate state
        /// </summary>
        private const string AutoRelateFullScreen = "AutoRelateFullScreen";

        #endregion

        private readonly IEventAggregator _EventAggregator;
        #region Construction and Destruction

        public AutoRelateState(ISaveContext context, ICyveZoLogger logger, IRegionManager regionManager, IEventAggregator eventAggregator) : base(context, logger, regionManager)
        {
            _EventAggregator = eventAggregator;
        }

        #endregion Construction and Destruction

        #region State handling

        /// <summary>
        /// Show AutoRelateState
        /// </summary>
        public override async Task Initialize()
        {
            await base.Initialize().ConfigureAwait(false);

            // The single transition out of this state fires only when the auto-relate event
            // arrives.
            _EventAggregator.GetEvent<AutoRelateEvent>().Subscribe(OnAutoRelateEvent);
        }


        /// <summary>
        /// Build a collection of Transitions for saving state
        /// </summary>
        /// <returns>A sorted collection of all transitions</returns>
        protected override SortedSet<Transition> BuildTransitions()
        {
            SortedSet<Transition> transitions = new SortedSet<Transition>();

            // Always true, so completion of auto-relate leads to save handling whether or not
            // relating succeeded.
            transitions.Add(new Transition(1)
            {
                Condition = Transition.Always,
                State = typeof(SaveHandlingSuperState),
                TrailLog = "AutoRelate completed"
            });

            return transitions;
        }

        /// <summary>
        /// Gets the name of the view
        /// </summary>
        /// <returns></returns>
        protected override string ViewName()
        {
            return AutoRelateFullScreen;
        }
        #endregion State handling

        #region Event Handlers
        private void OnAutoRelateEvent(bool success)
        {
            // Unsubscribes before transitioning so a repeated event cannot trigger the transition
            // twice.
            _EventAggregator.GetEvent<AutoRelateEvent>().Unsubscribe(OnAutoRelateEvent);
            // Blocks the event handler until the transition has finished.
            PerformCurrentActiveTransition().Await();
        }
        #endregion
    }
}
