/*
 * Error view state for a problem with the selected wireless device. It shows
 * SelectedWirelessDeviceErrorView, and its only transition goes back to
 * InitiateExpressFitSuperState, so the ExpressFit start sequence runs again.
 */
using System.Collections.Generic;
using Prism.Regions;
using CyveZo.Fuse2.StateMachineCore;
using CyveZo.Fuse3.Logging.Interfaces;
using CyveZo.Fuse2.UICommon;

namespace CyveZo.Fuse2.ExpressFit.ExpressFitStateMachine.States
{
    public class SelectedWirelessDeviceErrorState : ExpressFitViewState
    {
        #region Constructor

        public SelectedWirelessDeviceErrorState(IExpressFitContext context, ICyveZoLogger logger, IRegionManager regionManager, ISyneNia navigation) : base(context, logger, regionManager, navigation)
        {
        }

        #endregion

        #region Overrides

        protected override SortedSet<Transition> BuildTransitions()
        {
            var transitions = new SortedSet<Transition> { new Transition(1)
                    {
                    // The "Retry Detection" trail log marks this return to the start super state,
                    // which re-evaluates audiogram selection and connection.
                    Condition = Transition.Always,
                    State = typeof(InitiateExpressFitSuperState),
					TrailLog = "Retry Detection"
                    }
            };
            return transitions;
        }

        protected override string ViewName() => "SelectedWirelessDeviceErrorView";
        #endregion
    }
}
