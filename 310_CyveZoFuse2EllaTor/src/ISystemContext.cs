using System;
using System.Threading.Tasks;
using CyveZo.Fuse2.ContextClient.Support;
using CyveZo.Fuse2.EllaTor.States;
using CyveZo.Fuse2.StateMachineCore;

namespace CyveZo.Fuse2.EllaTor
{
    /// <summary>
    /// The state machine's context contract; the states use it for parameters, the Ready
    /// notification and shutdown requests.
    /// </summary>
    public interface ISystemContext : IFuseContext, IDisposable
    {
        #region Public Events

        /// <summary>
        /// The ready event
        /// </summary>
        event EventHandler Ready;

        #endregion Public Events

        #region Public Methods

        /// <summary>
        /// Starts the system with the raw launch argument, which is one of the values in
        /// LaunchArguments.
        /// </summary>
        Task Launch(string launchArgument);
        /// <summary>
        /// By default a save prompt is shown and standalone is not shut down too.
        /// </summary>
        Task RequestShutDown(bool standaloneToo = false, bool showSavePrompt = true);
        Task RequestLegacySystem(LegacyRequestArguments requestArguments);
        Task RequestLaunchPad();
        Task ActivateFittingSession();
        Task LoadPatient();
        /// <summary>
        /// Instructs the Context to execute a given action when ever states changes.
        /// </summary>
        /// <param name="action"></param>
        /// <param name="keepAlive"></param>
        /// <returns>The SystemContext</returns>
        /// <remarks>
        /// The Context will onlye exectute the action once in any given state.
        /// If keepAlive is true, the Context holds a reference to the object, so mind
        /// your garbage.
        /// </remarks>
        ISystemContext Perform(Action action, bool keepAlive = false);

        /// <summary>
        /// Runs the given action once.
        /// </summary>
        ISystemContext PerformOnce(Action action);

        /// <summary>
        /// Tells EllaTor that the coming actions only should be performed when moving to any of these
        /// states.
        /// </summary>
        /// <param name="states">The states.</param>
        void WhenInAnyOfTheseState(params Type[] states);

        /// <summary>
        /// The requests below return tasks, so callers can await the state change.
        /// </summary>
        Task RequestInstrumentsChange();
        Task ActivateVoidState();

        /// <summary>
        /// CancelShutDown, IsCancelShutDownRequested and EnableShutDown act together to hold back
        /// or permit a requested shutdown.
        /// </summary>
        void CancelShutDown();

        bool IsCancelShutDownRequested();
        void EnableShutDown();

        /// <summary>
        /// Fires the Ready event; WebUpdateState calls it only after setting its launch flag.
        /// </summary>
        void RaiseReadyEvent();

        /// <summary>
        /// The standalone shutdown check and message go together with the standaloneToo option of
        /// RequestShutDown.
        /// </summary>
        bool IsStandaloneShutDownRequested();
        void PostStandaloneShutDownMessage();

        /// <summary>
        /// Registers the RS window messages.
        /// </summary>
        void RegisterCyveZoWindowMessages();

        #endregion Public Methods
    }
}
