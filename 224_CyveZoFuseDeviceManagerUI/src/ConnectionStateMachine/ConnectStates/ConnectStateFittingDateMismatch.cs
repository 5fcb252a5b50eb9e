/*
 * Stops the connection flow for the user when a fitting date change is needed on some ear.
 * ShouldExecute computes that ear set from Validator and three state-machine side settings, then
 * stores it in _FittingDateNeededSide. ExecuteAction hands that set to the view model together
 * with the pin-validation skip flag. When the user continues, HandleStateEvent folds the view
 * model's read-needed side into StateMachine.ReadDeviceNeededSide, which ConnectStateRead checks,
 * and keeps the default next state.
 */
using CyveZo.Fuse.Common;
using CyveZo.Fuse.DeviceManager.UI.Common;
using CyveZo.Fuse.DeviceManager.UI.ViewModels;
using CyveZo.Fuse.Domain.Interfaces;
using CyveZo.Fuse.FrameWorkController.Interfaces;
using System.Security.Policy;

namespace CyveZo.Fuse.DeviceManager.UI.ConnectionStateMachine.ConnectStates
{
    public class ConnectStateFittingDateMismatch : IConnectState
    {        
		/// <summary>
		/// Written by ShouldExecute and read by ExecuteAction, so ShouldExecute has to run first
		/// for ExecuteAction to see the current side.
		/// </summary>
		EarSide _FittingDateNeededSide;
		public override ConnectionStates State => ConnectionStates.FittingDateMismatch;
        public ConnectStateFittingDateMismatch(ConnectionDialogViewModel connectionDialogViewModel, ISession session, IFrameWorkController frameworkController) : base(connectionDialogViewModel, session, frameworkController)	{
        }

        public override bool ShouldExecute()
        {
            // The validator is asked with reportError: true. Its result is then passed through
            // GetFilteredSide three times in this order: FilterSide, UseConnectedSide,
            // ReconnectingSide.
            _FittingDateNeededSide = Validator.FittingDateChangeNeeded(reportError: true);
            _FittingDateNeededSide = _FittingDateNeededSide.GetFilteredSide(StateMachine.FilterSide);
            _FittingDateNeededSide = _FittingDateNeededSide.GetFilteredSide(StateMachine.UseConnectedSide);
            _FittingDateNeededSide = _FittingDateNeededSide.GetFilteredSide(StateMachine.ReconnectingSide);
            // The state runs only if some ear remains after all three passes.
            return _FittingDateNeededSide != EarSide.NO_EARS;
        }
        public override ConnectionViewModelStates GetViewModelState()
        {
            return ConnectionViewModelStates.Connect;
        }
        public override void ExecuteAction()
        {
            // The wait log here and the continue log in HandleStateEvent mark the start and end of
            // the user's interaction by state name.
            Support.Logger.NlogUserWait(State.ToString());
            base.ExecuteAction();
            ConnectionViewModel.PrepareFittingDateMismatch(_FittingDateNeededSide, StateMachine.SkipPinValidation);			
        }

        public override ConnectionStates HandleStateEvent(ConnectionStates defaultNextState, ConnectionStateEvents connectionStateEvent)
        {
            Support.Logger.NlogUserContinue(State.ToString());
            // Merged with the existing value through GetCombinedSide rather than assigned, so
            // sides already set by earlier states are carried into the read step.
            StateMachine.ReadDeviceNeededSide = StateMachine.ReadDeviceNeededSide.GetCombinedSide(ConnectionViewModel.IsReadNeededSide);
            return defaultNextState;
        }
    }
}
