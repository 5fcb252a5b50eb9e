/*
 * Holds one subscription to ReceiverConnectionStatusChangedEvent and, on each event while
 * monitoring, starts the connection-lost flow through a container-resolved invoker. The flag makes
 * repeated Monitor or Stop calls no-ops. The context calls Stop when the flow starts and Monitor
 * when it terminates.
 */
using Prism.Ioc;
using CyveZo.Fuse2.ContextClient;
using CyveZo.Fuse2.UICommon;
using CyveZo.Fuse3.Logging.Interfaces;
using Prism.Events;

using CyveZo.XPlatform.Common;
using CyveZo.XPlatform.Logging.Interfaces;


namespace CyveZo.Fuse2.ReceiverConnectionLost
{
    public class ReceiverConnectionMonitor: IReceiverConnectionMonitor
    {
        private readonly IEventAggregator _EventAggregator;

        public bool IsMonitoringReceiverConnectionLoss { get; private set; }

        public ReceiverConnectionMonitor(IEventAggregator eventAggregator)
        {
            _EventAggregator = eventAggregator;
        }

        public void MonitorReceiverConnectionLoss()
        {
            if (IsMonitoringReceiverConnectionLoss == false)
            {
                _EventAggregator.GetEvent<ReceiverConnectionStatusChangedEvent>().Subscribe(HandleReceiverLostConnection);
                IsMonitoringReceiverConnectionLoss = true;
            }
        }

        public void StopMonitoringReceiverConnectionLoss()
        {
            if (IsMonitoringReceiverConnectionLoss)
            {
                _EventAggregator.GetEvent<ReceiverConnectionStatusChangedEvent>().Unsubscribe(HandleReceiverLostConnection);
                IsMonitoringReceiverConnectionLoss = false;
            }
        }

        private void HandleReceiverLostConnection(EarSide e)
        {
            // The flag is checked again so the flow starts only while monitoring is on. The
            // invoker is resolved from ContainerLocator on each event rather than injected.
            if (IsMonitoringReceiverConnectionLoss)
            {
                var receiverConnectionLostInvoker = ContainerLocator.Container.Resolve<IReceiverConnectionLostInvoker>();
                receiverConnectionLostInvoker.BeginReceiverConnectionLost().Await();
               
            }
        }
    }
}
