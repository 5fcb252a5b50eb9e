using System.Threading.Tasks;
using CyveZo.Fuse2.ContextClient;
using CyveZo.Fuse2.ReceiverConnectionLost;
using CyveZo.Fuse2.UICommon;
using CyveZo.XPlatform.Common;
using Prism.Events;
using Prism.Ioc;
using Prism.Unity;
using Unity;
using Xunit;

namespace JALLERIX.Tests
{
    [Collection(nameof(ContainerLocator))]
    public class ReceiverConnectionLostTests
    {
        private class CountingInvoker : IReceiverConnectionLostInvoker
        {
            public int Begun;

            public Task BeginReceiverConnectionLost()
            {
                Begun++;
                return Task.CompletedTask;
            }
        }

        [Fact]
        public void AReceiverDropStartsTheRecoveryFlowOnlyWhileMonitoring()
        {
            ContainerLocator.ResetContainer();
            ContainerLocator.SetContainerExtension(() => new UnityContainerExtension());
            var invoker = new CountingInvoker();
            ContainerLocator.Container.GetContainer().RegisterInstance<IReceiverConnectionLostInvoker>(invoker);
            var events = new EventAggregator();
            var monitor = new ReceiverConnectionMonitor(events);

            events.GetEvent<ReceiverConnectionStatusChangedEvent>().Publish(EarSide.Left);
            monitor.MonitorReceiverConnectionLoss();
            monitor.MonitorReceiverConnectionLoss();
            events.GetEvent<ReceiverConnectionStatusChangedEvent>().Publish(EarSide.Left);
            Assert.Equal(1, invoker.Begun);

            monitor.StopMonitoringReceiverConnectionLoss();
            events.GetEvent<ReceiverConnectionStatusChangedEvent>().Publish(EarSide.Right);
            Assert.Equal(1, invoker.Begun);
        }
    }
}
