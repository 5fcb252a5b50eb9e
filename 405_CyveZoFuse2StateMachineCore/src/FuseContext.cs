using System;
using System.Linq;
using System.Threading.Tasks;
using Prism.Ioc;
using CyveZo.Fuse3.Logging.Interfaces;
using CyveZo.XPlatform.Logging.Analytics.Interfaces;
using CyveZo.XPlatform.Logging.Interfaces;
using Unity;
using Unity.Resolution;

namespace CyveZo.Fuse2.StateMachineCore
{
    /// <summary>
    /// Base of the contexts of the state machines: holds the parameters and the current state, and
    /// moves from state to state. A state is built by the application's container, with this
    /// context handed to it; going back to the previous state's type resumes that state.
    /// </summary>
    public abstract class FuseContext : IFuseContext, IDisposable
    {
        protected FuseContext(ICyveZoLogger logger, IAnalyticsLogger analyticsLogger)
        {
            Logger = logger;
            AnalyticsLogger = analyticsLogger;
            Parameters = new ParameterCollection();
        }

        protected ICyveZoLogger Logger { get; }

        protected IAnalyticsLogger AnalyticsLogger { get; }

        public ParameterCollection Parameters { get; private set; }

        public IFuseState CurrentState { get; protected set; }

        public IFuseState PreviousState { get; protected set; }

        /// <summary>
        /// The first state the machine entered since it was initialised.
        /// </summary>
        public IFuseState InitialState { get; private set; }

        /// <summary>
        /// Starts afresh: no parameters and no states.
        /// </summary>
        public virtual void Initialize()
        {
            Parameters = new ParameterCollection();
            PreviousState = null;
            CurrentState = null;
            InitialState = null;
        }

        public Task TransitionToState(Transition transition)
        {
            return SetCurrentState(transition);
        }

        /// <summary>
        /// Leaves the current state, then initializes and activates the transition's state.
        /// </summary>
        protected virtual async Task SetCurrentState(Transition transition)
        {
            if (transition?.State == null)
            {
                return;
            }

            Logger?.Log($"{GetType().Name}: {CurrentState?.GetType().Name} -> {transition.State.Name} ({transition.TrailLog})", Category.Info);

            var leaving = CurrentState;
            if (leaving != null)
            {
                await leaving.Exit().ConfigureAwait(false);
            }

            var state = PreviousState != null && PreviousState.GetType() == transition.State ? PreviousState : CreateState(transition.State);
            if (PreviousState != null && PreviousState != state && PreviousState != leaving)
            {
                PreviousState.Dispose();
            }

            PreviousState = leaving;
            CurrentState = state;
            InitialState ??= state;
            state.ActivatingTransition = transition;

            await state.Initialize().ConfigureAwait(false);
            await state.Activate().ConfigureAwait(false);
        }

        /// <summary>
        /// Hands an action to the current state.
        /// </summary>
        public Task RaiseActionPerformed(ParameterCollection parameters)
        {
            // The action's parameters join the context's first, so a view state, which only moves
            // on, leaves them for the super state's conditions to read.
            Parameters.Merge(parameters);
            return CurrentState?.ActionPerformed(parameters) ?? Task.CompletedTask;
        }

        /// <summary>
        /// Leaves the current state and ends the machine; the state it ended in stays current, as the
        /// contexts' own terminations read it afterwards.
        /// </summary>
        public virtual async Task RequestTermination()
        {
            var state = CurrentState;
            if (state != null)
            {
                await state.Exit().ConfigureAwait(false);
            }

            Logger?.Log($"{GetType().Name}: Terminated", Category.Info);
            PreviousState?.Dispose();
            state?.Dispose();
            PreviousState = null;
        }

        private IFuseState CreateState(Type stateType)
        {
            var container = ((IContainerExtension<IUnityContainer>)ContainerLocator.Current).Instance;
            var overrides = GetType().GetInterfaces().Append(GetType())
                                     .Select(x => (ResolverOverride)new DependencyOverride(x, this)).ToArray();
            return (IFuseState)container.Resolve(stateType, overrides);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                PreviousState?.Dispose();
                CurrentState?.Dispose();
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
    }
}
