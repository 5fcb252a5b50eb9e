/*
 * Runs on activation the activities the system context holds for the concrete state type, after
 * base activation has finished. For each activity it invokes its action, then removes single
 * activities from the context. It also offers a helper that queues work on the WPF application
 * dispatcher.
 */
using CyveZo.Fuse2.EllaTor.Support;
using CyveZo.Fuse2.StateMachineCore;
using CyveZo.Fuse3.Logging.Interfaces;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;

namespace CyveZo.Fuse2.EllaTor.States
{
    public abstract class SystemState : FuseState<ISystemContext>
    {
        protected SystemState(ISystemContext context, ICyveZoLogger logger)
            : base(context, logger)
        { }

        /// <summary>
        /// Nothing is posted when there is no Application.Current. A null operation is then not
        /// awaited.
        /// </summary>
        protected async Task PostOnMainThread(Action action,
            DispatcherPriority? priority = DispatcherPriority.Normal)
        {
            var dispatcher = Application.Current?.Dispatcher;
            if (dispatcher != null)
            {
                await dispatcher.BeginInvoke(action, priority.Value);
            }
        }

        public override async Task Activate()
        {
            // Activities are looked up by the runtime type, so each derived state gets its own
            // set.
            var stateActivities = (Context as SystemContext).GetStateActivities(GetType());

            // With ConfigureAwait(false), the activity actions below may run off the calling
            // thread, so UI work in them can go through PostOnMainThread.
            await base.Activate().ConfigureAwait(false);

            InvokeStateActivityActions(stateActivities);
        }

        private void InvokeStateActivityActions(IEnumerable<StateActivity> stateActivities)
        {
            // A null or empty set of activities means nothing runs.
            if (stateActivities != null && stateActivities.Any())
            {
                foreach (var stateActivity in stateActivities)
                {
                    stateActivity.Action?.Invoke();

                    // A single activity is removed right after its action has run once.
                    if (stateActivity.IsSingleActivity)
                    {
                        (Context as SystemContext).RemoveActivity(stateActivity);
                    }
                }
            }
        }
    }
}
