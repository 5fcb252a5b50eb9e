using CyveZo.Fuse2.Connection.ConnectLostStateMachine;
using CyveZo.Fuse2.ContextClient;
using CyveZo.Fuse2.UICommon;
using System.Threading.Tasks;
using CyveZo.XPlatform.Common;
using Prism.Events;
using Prism.Ioc;

namespace CyveZo.Fuse2.Connection
{
    /// <summary>
    /// Watches for a lost instrument connection while a fitting session runs (the connection flow starts it
    /// when it completes and stops it while it runs), and starts the connection-lost flow on a fresh context.
    /// </summary>
    public class ConnectionMonitor : IConnectionMonitor
    {
        private readonly IEventAggregator _EventAggregator;

        public bool IsMonitoringConnectionLoss { get; private set; }

        public ConnectionMonitor(IEventAggregator eventAggregator)
        {
            _EventAggregator = eventAggregator;
        }

        public void MonitorConnectionLoss()
        {
            if (!IsMonitoringConnectionLoss)
            {
                _EventAggregator.GetEvent<ConnectionLostEvent>().Subscribe(HandleConnectionLost);
                IsMonitoringConnectionLoss = true;
            }
        }

        public void StopMonitoringConnectionLoss()
        {
            if (IsMonitoringConnectionLoss)
            {
                _EventAggregator.GetEvent<ConnectionLostEvent>().Unsubscribe(HandleConnectionLost);
                IsMonitoringConnectionLoss = false;
            }
        }

        private void HandleConnectionLost(EarSide side)
        {
            if (IsMonitoringConnectionLoss)
            {
                // Each loss gets its own transient context.
                ContainerLocator.Container.Resolve<IConnectionLostContext>().InitiateConnectionLoss().Await();
            }
        }
    }
}
