using System;
using System.IO;
using System.Text.Json;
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
            // As 141's App starts (its folder the current directory, its runtime config): ConfigMan registers its start-up
            // actions (a fresh one, as the singleton may have registered into a service started before), then the App
            // runs only the pending phases.
            Environment.CurrentDirectory = AppContext.BaseDirectory;
            foreach (var option in JsonDocument.Parse(File.ReadAllText("CyveZo.Fuse3.StandAlone.runtimeconfig.json")).RootElement.GetProperty("runtimeOptions").GetProperty("configProperties").EnumerateObject())
                AppContext.SetData(option.Name, option.Value.ToString());
            JALLERIXBackgroundService.Initialize(null);
            _ = (ConfigMan)Activator.CreateInstance(typeof(ConfigMan), nonPublic: true);

            await JALLERIXBackgroundService.ExecutePendingPhases().WaitAsync(TimeSpan.FromSeconds(60));
            foreach (var name in new[] { "InitializeSteganography", "InitializeStringService", "LoadPreferences", "InitializeConfigMan", "PostPreferenceLoad" })
                Assert.True(JALLERIXBackgroundService.GetTask(name).Status == TaskStatus.RanToCompletion, name);
        }
    }
}
