/*
 * View state for the save step. It shows SaveView under the "ExpressFitSave" navigation id and
 * moves on to SaveSuperState through one always-true transition.
 */
using System.Collections.Generic;
using Prism.Regions;
using CyveZo.Fuse2.StateMachineCore;
using CyveZo.Fuse3.Logging.Interfaces;
using CyveZo.Fuse2.UICommon;

namespace CyveZo.Fuse2.ExpressFit.ExpressFitStateMachine.States
{
    public class SaveState : ExpressFitViewState
    {
        #region Constructor

        public SaveState(IExpressFitContext context, ICyveZoLogger logger, IRegionManager regionManager, ISyneNia navigation) : base(context, logger, regionManager, navigation)
        {
        }

        #endregion

        #region Overrides

        protected override SortedSet<Transition> BuildTransitions()
        {
            // The set is returned directly with one unconditional transition, so the save super
            // state always follows this view.
            return new SortedSet<Transition>
            {
                new Transition(1)
                {
                    Condition = Transition.Always,
                    State = typeof(SaveSuperState)
                }
            };
        }

        protected override string ViewName() => "SaveView";

        /// <summary>
        /// This id is passed to the ExpressFitViewState base along with the view name.
        /// </summary>
        protected override string NavigationId() => "ExpressFitSave";
        #endregion

    }
}
