/*
 * Leaves the current session for the restore screen. It stops watching for connection loss, waits
 * for the system state service to enter its void state, and only then sends the shell content
 * region to the restore instrument view.
 */
using System;
using System.Threading.Tasks;
using Prism.Ioc;
using Prism.Regions;
using CyveZo.Fuse2.ContextClient;
using CyveZo.Fuse2.UICommon;

namespace Cyvezo.Fuse2.Instruments
{
    public class RestoreHearingInstrumentInvoker : IRestoreHearingInstrumentInvoker
    {
        private readonly IConnectionMonitor _ConnectionMonitor;
        private readonly ISystemStateService _SystemStateService;

        public RestoreHearingInstrumentInvoker(
            IConnectionMonitor connectionMonitor,
            ISystemStateService systemStateService)
        {
            _ConnectionMonitor = connectionMonitor;
            _SystemStateService = systemStateService;
        }

        public async Task RestoreInstruments()
        {
            _ConnectionMonitor.StopMonitoringConnectionLoss();
            // The region manager is resolved from the global container on each call rather than
            // injected.
            var regionManager = ContainerLocator.Container.Resolve<IRegionManager>();
            await _SystemStateService.ActivateVoidState();
            regionManager.NavigateTo("RestoreInstrumentView").In("ShellContent");
        }
    }
}
