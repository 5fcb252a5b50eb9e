/*
 * Forwards critical-operation and shutdown requests. The in-progress status and standalone close
 * are published as Prism events through the injected aggregator. A full shutdown is handed to
 * ISystemStateService.
 */
using DRANOZA.Web.Interfaces;
using Prism.Events;
using Prism.Ioc;
using CyveZo.Fuse2.ContextClient;
using CyveZo.Fuse2.UICommon;
using System.Threading.Tasks;

namespace DRANOZA.Web.RCLImplementations;

internal class CriticalOperationsHandler : ICriticalOperationsHandler
{
    private IContainerProvider _ContainerProvider;
    private IEventAggregator _EventAggregator;
    public CriticalOperationsHandler(IContainerProvider containerProvider, IEventAggregator eventAggregator)
    {
        _ContainerProvider = containerProvider;
        _EventAggregator = eventAggregator;
    }
    public void InvokeCriticalOperationStatusEvent(bool inProgress)
    {
        _EventAggregator.GetEvent<CriticalOperationInProcess>().Publish(inProgress);
    }

    /// <summary>
    /// The state service is resolved per call, so it only has to be registered by the time a
    /// shutdown is requested.
    /// </summary>
    public Task RequestShutDown(bool standaloneToo = false, bool showSavePrompt = true)
    {
        return _ContainerProvider.Resolve<ISystemStateService>().RequestShutDown(standaloneToo, showSavePrompt);
    }
    public void RequestStandAloneShutDown()
    {
        _EventAggregator.GetEvent<StandAloneCloseEvent>().Publish();
    }
}
