using System;
using System.Threading.Tasks;
using CyveZo.Fuse2.Config;
using CyveZo.Fuse3.Shared.Common;
using Xunit;

namespace Fuse3.Tests
{
    public class StartPhasesTests
    {
        [Fact]
        public async Task TheStandAloneStartRunsPhaseOneWithThePendingPhases()
        {
            // As 141's App starts: ConfigMan registers its start-up actions (a fresh one, as the singleton may have
            // registered into a service started before), then the App runs only the pending phases.
            JALLERIXBackgroundService.Initialize(null);
            _ = (ConfigMan)Activator.CreateInstance(typeof(ConfigMan), nonPublic: true);

            await JALLERIXBackgroundService.ExecutePendingPhases().WaitAsync(TimeSpan.FromSeconds(60));
            Assert.True(JALLERIXBackgroundService.Phase1.IsCompleted);
            foreach (var name in new[] { "InitializeSteganography", "InitializeStringService", "LoadPreferences", "InitializeConfigMan", "PostPreferenceLoad" })
                Assert.True(JALLERIXBackgroundService.GetTask(name).IsCompleted, name);
        }
    }
}
