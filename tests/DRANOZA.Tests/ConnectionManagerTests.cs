using System;
using System.Collections.Generic;
using System.Reflection;
using System.Threading.Tasks;
using CyveZo.Ratatosk;
using CyveZo.Ratatosk.Communication;
using CyveZo.XPlatform.Common;
using DRANOZA.Fitting.Core;
using DRANOZA.Fitting.Core.Interfaces;
using DRANOZA.Fitting.Core.Interfaces.Models;
using DRANOZA.Fitting.DeviceAccess;
using DRANOZA.Markets.Products;
using DRANOZA.ProductCatalog.Interfaces;
using Microsoft.Extensions.DependencyInjection;
using Xunit;

namespace DRANOZA.Tests
{
    /// <summary>
    /// The connection engine as the web host registers it, detecting on the simulated
    /// communication device; the session and the catalogue answer only what detection asks.
    /// </summary>
    public class ConnectionManagerTests
    {
        public class Answering<T> : DispatchProxy
        {
            public Func<MethodInfo, object[], object> Answer;

            protected override object Invoke(MethodInfo method, object[] args)
                => Answer(method, args) ?? (method.ReturnType.IsValueType && method.ReturnType != typeof(void) ? Activator.CreateInstance(method.ReturnType) : null);

            public static T With(Func<MethodInfo, object[], object> answer)
            {
                var proxy = Create<T, Answering<T>>();
                ((Answering<T>)(object)proxy).Answer = answer;
                return proxy;
            }
        }

        [Fact]
        public async Task DetectedInstrumentsInTheCatalogueBecomeHearingDevices()
        {
            var fittingSession = new GNFittingSession();
            fittingSession.Options.ShouldEnableFittingMode = false;
            var communicator = new DeviceCommunicatorTests.SimulatedCommunicator(
                new FittingNetworkNode { SerialNumber = "1001", Side = Side.Left, DetectedSide = Side.Left, Protocol = Protocols.Legacy, DeviceName = "Known", Mode = FittingNetworkNodeMode.Dfu },
                new FittingNetworkNode { SerialNumber = "1002", Side = Side.Right, DetectedSide = Side.Right, Protocol = Protocols.Legacy, DeviceName = "Unknown" });
            await communicator.Initialize(fittingSession);

            var deviceSession = Answering<IDeviceSession>.With((method, args) => method.Name == nameof(IDeviceSession.Detect)
                ? communicator.Detect((Func<FittingNetworkNode, Task>)args[0], ((DetectionOptions)args[1]).ExpectedNodes, 1, false, null)
                : null);
            var catalogue = Answering<IProductCatalog>.With((method, args) => method.Name == nameof(IProductCatalog.GetProduct) && $"{args[0]}" == "Known"
                ? new Product { ProductId = "Known" }
                : null);
            var connectionManager = new ServiceCollection().AddLogging().AddSingleton(deviceSession).AddSingleton(catalogue)
                .UseFittingEngine().BuildServiceProvider().CreateScope().ServiceProvider.GetRequiredService<IConnectionManager>();

            var found = new List<HearingDevice>();
            await connectionManager.DetectDevices(device => { lock (found) found.Add(device); return Task.CompletedTask; }, new DeviceDetectionOptions(default));

            var hearingDevice = Assert.Single(found);
            Assert.Equal(("1001", EarSide.Left, DeviceState.InDFUMode, "Known"), (hearingDevice.SerialNumber, hearingDevice.Side, hearingDevice.DeviceState, hearingDevice.Product.ProductId));
            Assert.Same(communicator.GetChannelFor(Side.Left).Device, fittingSession.CommunicationDevice);
            await communicator.DisposeAsync();
        }
    }
}
