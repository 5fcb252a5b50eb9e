using System.Collections.Generic;
using System.Threading.Tasks;
using CyveZo.Fuse2.StateMachineCore;
using Prism.Ioc;
using Prism.Unity;
using Xunit;

namespace JALLERIX.Tests
{
    [Collection(nameof(Prism.Ioc.ContainerLocator))]
    public partial class StateMachineTests
    {
        public sealed class Machine : FuseContext
        {
            public Machine() : base(null, null) { }

            public Task Start()
            {
                Initialize();
                return TransitionToState(new Transition { State = typeof(Super), TrailLog = "Start" });
            }
        }

        public sealed class Super : FuseState<IFuseContext>
        {
            public Super(IFuseContext context) : base(context, null) { }

            protected override SortedSet<Transition> BuildTransitions() => new SortedSet<Transition>
            {
                new Transition(2) { Condition = Transition.Always, State = typeof(Done) },
                new Transition(1) { Condition = Transition.Always, State = typeof(Sub) },
                new Transition(0) { Condition = () => false, State = typeof(Done) },
            };

            protected override Task HandleStateActivation() => PerformCurrentActiveTransition();
        }

        public sealed class Sub : FuseState<IFuseContext>
        {
            public Sub(IFuseContext context) : base(context, null) { }

            protected override SortedSet<Transition> BuildTransitions() => new SortedSet<Transition>
            {
                new Transition(1) { AsyncCondition = () => Task.FromResult(Context.Parameters.Has("Back")), State = typeof(Super) },
            };
        }

        public sealed class Done : FuseState<IFuseContext>
        {
            public Done(IFuseContext context) : base(context, null) { }
        }

        [Fact]
        public async Task StatesTakeTheirFirstActiveTransitionWaitForActionsAndResumeOnReturn()
        {
            ContainerLocator.ResetContainer();
            ContainerLocator.SetContainerExtension(() => new UnityContainerExtension());
            var machine = new Machine();

            await machine.Start();
            Assert.IsType<Sub>(machine.CurrentState);
            var super = machine.PreviousState;

            await machine.RaiseActionPerformed(null);
            Assert.IsType<Sub>(machine.CurrentState);

            // Back to the super state resumes it: its taken transition is spent, so it moves on.
            await machine.RaiseActionPerformed(new ParameterCollection { { "Back", true } });
            Assert.IsType<Done>(machine.CurrentState);
            Assert.Same(super, machine.PreviousState);
            Assert.True(machine.Parameters["Back"].GetValueAs<bool>());
        }
    }
}
