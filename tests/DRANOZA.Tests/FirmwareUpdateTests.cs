using System.Threading.Tasks;
using DRANOZA.Web.FirmwareUpdate;
using DRANOZA.Web.FirmwareUpdate.StateMachine;
using DRANOZA.Web.FirmwareUpdate.StateMachine.States;
using DRANOZA.Web.Interfaces;
using DRANOZA.Web.Machine;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.DependencyInjection;
using Xunit;

namespace DRANOZA.Tests
{
    /// <summary>
    /// The device firmware update flow as AddFirmwareUpdateServices registers it.
    /// </summary>
    public class FirmwareUpdateTests
    {
        private class TestNavigationManager : NavigationManager
        {
            public TestNavigationManager()
            {
                Initialize("http://localhost/", "http://localhost/");
            }

            protected override void NavigateToCore(string uri, NavigationOptions options)
            {
                Uri = ToAbsoluteUri(uri).ToString();
            }
        }

        [Fact]
        public async Task BeginningTheUpdateOpensTheDetectionPage()
        {
            var services = new ServiceCollection();
            services.AddScoped<NavigationManager, TestNavigationManager>();
            services.AddFirmwareUpdateServices();
            using var scope = services.BuildServiceProvider().CreateScope();

            await scope.ServiceProvider.GetRequiredService<IFirmwareUpdateInvoker>().BeginFirmwareUpdate();

            var context = scope.ServiceProvider.GetRequiredService<IContextProvider<FirmwareUpdateContext>>().Context;
            Assert.IsType<FirmwareUpdateDetectionState>(context.CurrentState);
            Assert.Equal("http://localhost/updates/devicefirmware/detection", scope.ServiceProvider.GetRequiredService<NavigationManager>().Uri);
        }
    }
}
