/*
 * View state for choosing what to reconfigure. It shows ReconfigureSelectionView under the
 * "ExpressFitReconfiguration" navigation id and always transitions to ReconfigurationSuperState
 * when it proceeds.
 */
using System.Collections.Generic;
using System.Collections.Immutable;
using CyveZo.Fuse3.Shared.Common;
using Unity;
using CyveZo.XPlatform.HardwareExtensions;
using Prism.Regions;
using CyveZo.Fuse2.StateMachineCore;
using CyveZo.Fuse3.Logging.Interfaces;
using CyveZo.Fuse2.UICommon;

namespace CyveZo.Fuse2.ExpressFit.ExpressFitStateMachine.States
{
    public class ReconfigureSelectionState : ExpressFitViewState
    {
        #region Constructor

        public ReconfigureSelectionState(IExpressFitContext context, ICyveZoLogger logger, IRegionManager regionManager, ISyneNia navigation) : base(context, logger, regionManager, navigation)
        {
        }

        #endregion

        #region Overrides

        protected override SortedSet<Transition> BuildTransitions()
        {
            // A single Transition.Always entry, so the super state decides what follows the
            // selection.
            var transitions = new SortedSet<Transition> { new Transition(1)
                    {
                    Condition = Transition.Always,
                    State = typeof(ReconfigurationSuperState)
                    }
            };
            return transitions;
        }

        protected override string ViewName() => "ReconfigureSelectionView";

        /// <summary>
        /// ReconfigureState returns the same id, so both reconfiguration views share one navigation
        /// entry.
        /// </summary>
        protected override string NavigationId() => "ExpressFitReconfiguration";
        #endregion
    }
}
