using System.Collections.Generic;
using Prism.Regions;
using CyveZo.Fuse2.Config;
using CyveZo.Fuse2.StateMachineCore;
using CyveZo.Fuse3.Logging.Interfaces;
using CyveZo.XPlatform.Helpers;

namespace CyveZo.Fuse2.Save.SaveStateMachine.States
{
    /// <summary>
    /// State when a patient item is added/deleted/modified in the local database but not updated in the cloud database
    /// </summary>
    public class CloudDataMismatchedState : SaveViewState
    {
        public CloudDataMismatchedState(ISaveContext context, ICyveZoLogger logger, IRegionManager regionManager)
            : base(context, logger, regionManager)
        {
        }

        /// <inheritdoc />
        protected override SortedSet<Transition> BuildTransitions()
        {
            // No transitions are built here, so this state defines no exit of its own.
            return null;
        }

        /// <inheritdoc />
        protected override string ViewName()
        {
            return "CloudDataMismatchedView";
        }
    }
}
