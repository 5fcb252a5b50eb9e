using System.Collections.Generic;
using System.Threading.Tasks;
using Prism.Regions;
using CyveZo.Fuse2.StateMachineCore;
using CyveZo.Fuse3.Logging.Interfaces;

namespace CyveZo.Fuse2.Save.SaveStateMachine.States
{
    /// <summary>
    /// State that handles buffering when the status about the cloud upload is checked
    /// Can be from either Cloud unavailable and user skip or changes before cloub upload
    /// </summary>
    public class CloudStatusCheckState : SaveViewState
    {
        #region Fields
        /// <summary>
        /// Set from the last external action; it keeps its previous value when an action arrives
        /// without parameters.
        /// </summary>
        private bool _IsCloudUnavailable;
        #endregion Fields

        #region Construction and Destruction

        public CloudStatusCheckState(ISaveContext context, ICyveZoLogger logger, IRegionManager regionManager)
            : base(context, logger, regionManager)
        {
        }

        #endregion Construction and Destruction

        #region State handling

        /// <inheritdoc />
        protected override SortedSet<Transition> BuildTransitions()
        {
            SortedSet<Transition> transitions = new SortedSet<Transition>();

            //SaveHandlingSuperState remains the same is cloud is not available
            transitions.Add(new Transition(1)
            {
                Condition = () => _IsCloudUnavailable,
                State = typeof(SaveHandlingSuperState),
                TrailLog = "Cloud unavailable or user skipped cloud save"
            });

            // Fallback when the cloud is available: continue to remote service handling.
            transitions.Add(new Transition(2)
            {
                Condition = Transition.Always,
                State = typeof(RemoteServiceHandlingSuperState),
                TrailLog = "Continue"
            });

            return transitions;
        }

        /// <inheritdoc />
        protected override string ViewName()
        {
            return "CloudStatusCheckView";
        }

        /// <inheritdoc />
        protected override Task OnExternalActionPerformed(ParameterCollection parameters)
        {
            if (parameters != null)
            {
                // Has returns false when the key is absent, so each action with parameters resets
                // the flag.
                _IsCloudUnavailable = parameters.Has("CloudUnavailable");
            }

            // Every external action moves the state on; there is no way to stay in the check view.
            return PerformCurrentActiveTransition();
        }

        #endregion State handling
    }
}
