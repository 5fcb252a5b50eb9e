using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using CyveZo.Fuse3.Logging.Interfaces;
using Prism.Regions;

namespace CyveZo.Fuse2.StateMachineCore
{
    /// <summary>
    /// Base of the states of a state machine. On activation a state does its work and then, or on
    /// an action raised through its context, takes the first active transition whose condition holds.
    /// </summary>
    /// <typeparam name="TContext">The context the state belongs to</typeparam>
    public abstract class FuseState<TContext> : IFuseState where TContext : IFuseContext
    {
        private SortedSet<Transition> _Transitions;

        protected FuseState(TContext context, ICyveZoLogger logger)
        {
            Context = context;
            Logger = logger;
        }

        public TContext Context { get; }

        protected ICyveZoLogger Logger { get; }

        public SortedSet<Transition> Transitions
        {
            get { return _Transitions ??= BuildTransitions() ?? new SortedSet<Transition>(); }
        }

        public Transition ActivatingTransition { get; set; }

        protected virtual SortedSet<Transition> BuildTransitions()
        {
            return new SortedSet<Transition>();
        }

        public virtual Task Initialize()
        {
            return Task.CompletedTask;
        }

        public virtual Task Activate()
        {
            return HandleStateActivation();
        }

        protected virtual Task HandleStateActivation()
        {
            return Task.CompletedTask;
        }

        /// <summary>
        /// Takes the first active transition, in order, whose condition holds; none taken leaves the
        /// machine in this state.
        /// </summary>
        protected async Task PerformCurrentActiveTransition()
        {
            foreach (var transition in Transitions.Where(x => x.IsActive).ToList())
            {
                if (await transition.CanTransit().ConfigureAwait(false))
                {
                    transition.IsActive = false;
                    await Context.TransitionToState(transition).ConfigureAwait(false);
                    return;
                }
            }
        }

        /// <summary>
        /// Takes the action's parameters into the context and moves on.
        /// </summary>
        protected virtual Task OnExternalActionPerformed(ParameterCollection parameters)
        {
            Context.Parameters.Merge(parameters);
            return PerformCurrentActiveTransition();
        }

        /// <summary>
        /// Makes every transition of this state active again, so a retry can take any of them.
        /// </summary>
        protected void ResetState()
        {
            foreach (var transition in Transitions)
            {
                transition.IsActive = true;
            }
        }

        protected virtual Task OnExit()
        {
            return Task.CompletedTask;
        }

        Task IFuseState.Exit()
        {
            return OnExit();
        }

        Task IFuseState.ActionPerformed(ParameterCollection parameters)
        {
            return OnExternalActionPerformed(parameters);
        }

        /// <summary>
        /// The parameters a state's view is navigated with: every parameter of the context.
        /// </summary>
        protected virtual NavigationParameters GetNavigationParameters()
        {
            var navigationParameters = new NavigationParameters();
            foreach (Parameter parameter in Context.Parameters)
            {
                navigationParameters.Add(parameter.Name, parameter.Value);
            }

            return navigationParameters;
        }

        protected virtual void Dispose(bool disposing)
        {
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
    }
}
