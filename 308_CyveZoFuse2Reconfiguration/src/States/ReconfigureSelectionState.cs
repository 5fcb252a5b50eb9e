/*
 * Shows ReconfigureSelectionView, returns to PreReconfigurationSuperState, and filters the action
 * raised from the view.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Prism.Regions;
using CyveZo.Fuse2.StateMachineCore;
using CyveZo.Fuse2.StatemachinePresentation.States;
using CyveZo.Fuse3.Logging.Interfaces;

namespace CyveZo.Fuse2.Reconfiguration.States
{
    public class ReconfigureSelectionState : BaseViewState<IReconfigurationContext>
    {
        public ReconfigureSelectionState(IReconfigurationContext context, ICyveZoLogger logger, IRegionManager regionManager)
			: base(context, logger, regionManager) { }

        protected override SortedSet<Transition> BuildTransitions()
        {
            return new SortedSet<Transition>
            {
                new Transition(1)
                {
                    Condition = Transition.Always,
                    State = typeof(PreReconfigurationSuperState),
                }
            };
        }

        protected override string ViewName()
        {
            return "ReconfigureSelectionView";
        }

        /// <summary>
        /// Forwards to the base handler only when parameters hold LeftDeviceCalibration or
        /// RightDeviceCalibration. A null collection gives false through ??, and like a collection
        /// with neither key it makes the context request termination.
        /// ReconfigureSelectionViewModel.OnContinue adds a calibration key only for a side whose
        /// selection is not null, so continuing with nothing selected ends the flow.
        /// </summary>
        protected override async Task OnExternalActionPerformed(ParameterCollection parameters)
        {
            var hasParameter = parameters?.HasAnyOfTheseParameters("LeftDeviceCalibration", "RightDeviceCalibration") ?? false;
            if (hasParameter)
            {
                await base.OnExternalActionPerformed(parameters);
            }
            else
            {
				await Context.RequestTermination();
            }
        }
	}
}
