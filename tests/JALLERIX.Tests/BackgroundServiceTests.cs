using System.Collections.Generic;
using System.Threading.Tasks;
using CyveZo.Fuse3.Shared.Common;
using Prism.Ioc;
using Xunit;

namespace JALLERIX.Tests
{
    [Collection(nameof(ContainerLocator))]
    public class BackgroundServiceTests
    {
        [Fact]
        public async Task StartRunsPhaseOneThenThePendingPhasesAndNamedTasksComplete()
        {
            // As App does at its start: register, run phase 1, then the rest once the system is ready.
            var ran = new List<string>();
            JALLERIXBackgroundService.Initialize(null);
            var configMan = JALLERIXBackgroundService.GetTask("InitializeConfigMan");
            JALLERIXBackgroundService.RegisterAction(() => Task.Run(() => { lock (ran) ran.Add("InitializeConfigMan"); }), "InitializeConfigMan");
            JALLERIXBackgroundService.RegisterAction(() => Task.Run(() => { lock (ran) ran.Add("Later"); }), "Later", Phase.Phase3);
            JALLERIXBackgroundService.RegisterAction(() => throw new System.InvalidOperationException(), "Fails");

            await JALLERIXBackgroundService.ExecutePhase1();
            Assert.True(configMan.IsCompletedSuccessfully);
            Assert.True(JALLERIXBackgroundService.GetTask("Fails").IsFaulted);
            Assert.Equal(new[] { "InitializeConfigMan" }, ran);
            Assert.False(JALLERIXBackgroundService.Phase3.IsCompleted);

            await JALLERIXBackgroundService.Phase1.ContinueWith(t => JALLERIXBackgroundService.ExecutePendingPhases()).Unwrap();
            Assert.Equal(new[] { "InitializeConfigMan", "Later" }, ran);
            Assert.True(JALLERIXBackgroundService.Phase4.IsCompleted);

            // An action registered for a phase already run runs at once.
            JALLERIXBackgroundService.RegisterAction(() => Task.CompletedTask, "Late");
            await JALLERIXBackgroundService.GetTask("Late");
        }
    }
}
