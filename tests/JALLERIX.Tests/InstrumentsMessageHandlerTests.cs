using System.Collections.Generic;
using CyveZo.Fuse2.FittingFrameWorkAPI.Interfaces;
using CyveZo.Fuse2.StatemachinePresentation.ViewModels;
using CyveZo.Fuse2.StringService.Interfaces;
using CyveZo.Fuse3.Component;
using CyveZo.Fuse3.Component.Interfaces;
using CyveZo.Fuse3.DomainSupport.Interfaces;
using CyveZo.Fuse3.FittingFrameworkAPI.Interfaces;
using CyveZo.Fuse3.Presentation;
using CyveZo.Fuse3.Shared.Common;
using CyveZo.Fuse3.Theme;
using CyveZo.XPlatform.Common;
using CyveZo.XPlatform.HardwareExtensions;
using Prism.Events;
using Prism.Ioc;
using Prism.Unity;
using Xunit;
using Fake = JALLERIX.Tests.LandingPageViewModelTests.Fake;
using FontWeight = CyveZo.Fuse3.Bindable.Interfaces.FontWeight;

namespace JALLERIX.Tests
{
    [Collection(nameof(ContainerLocator))]
    public class InstrumentsMessageHandlerTests
    {
        private readonly ILayoutViewModel _Message = new ComponentFactory(null, null, new PresentationFactory(), null, null, null, null).CreateLayoutViewModel();

        public InstrumentsMessageHandlerTests()
        {
            // The discovered item's commands look up the analytics logger in the container.
            ContainerLocator.ResetContainer();
            ContainerLocator.SetContainerExtension(() => new UnityContainerExtension());
        }

        /// <summary>
        /// The right ear is connected; the left ear's product comes from its discovered item.
        /// </summary>
        private InstrumentsMessageHandler Evaluate(CanFitBinaural canFit, bool leftAssigned = true)
        {
            var strings = Fake.Of<IStringServiceManager>(new() { ["GetString"] = a => new ObjectName(-1, a[0] as string) });
            var connection = Fake.Of<IFittingAPIConnectionHandler>(new() { ["get_ConnectedSide"] = _ => EarSide.Right });
            var validator = Fake.Of<IFittingAPIConnectionValidation>(new() { ["CanDevicesBeFitBinaurally"] = _ => canFit });
            var session = Fake.Of<IFittingAPISessionPropertiesHandler>();
            var leftItem = new DiscoveredItem(strings, connection, session, null, new EventAggregator(), null) { Product = Fake.Of<IProduct>() };
            var devices = new Dictionary<EarSide, ISelectedDeviceViewModel>
            {
                [EarSide.Left] = Fake.Of<ISelectedDeviceViewModel>(new() { ["get_IsAssigned"] = _ => leftAssigned, ["get_DiscoveredItem"] = _ => leftItem }),
                [EarSide.Right] = Fake.Of<ISelectedDeviceViewModel>(new() { ["get_IsAssigned"] = _ => true }),
            };
            var handler = new InstrumentsMessageHandler(connection, validator, strings, session);
            handler.Initialize(_Message, devices);
            handler.EvaluateInstrumentsMessage();
            return handler;
        }

        [Fact]
        public void DevicesThatCannotBeFitTogetherShowTheirMismatchAsAnError()
        {
            var handler = Evaluate(CanFitBinaural.MisMatchMFI);

            Assert.True(handler.HasError);
            Assert.Equal(ProgressStates.Error, _Message.Thumbnail.Content);
            Assert.Equal("7519", ((ObjectName)_Message.Title.Text).StringValue);
            Assert.Equal(FontWeight.Regular, _Message.Title.FontWeight);
        }

        [Fact]
        public void MatchingDevicesOrAnUnassignedEarKeepThePairingMessage()
        {
            foreach (var handler in new[] { Evaluate(CanFitBinaural.OK), Evaluate(CanFitBinaural.MisMatchMFI, leftAssigned: false) })
            {
                Assert.False(handler.HasError);
                Assert.Equal(ProgressStates.Information, _Message.Thumbnail.Content);
                Assert.Equal("10643", ((ObjectName)_Message.Title.Text).StringValue);
                Assert.Equal(FontWeight.Bold, _Message.Title.FontWeight);
            }
        }

        [Fact]
        public void AReceiverMismatchWarningGoesOnceAnEarIsUnassigned()
        {
            var strings = Fake.Of<IStringServiceManager>(new() { ["GetString"] = a => new ObjectName(-1, a[0] as string) });
            DetectableReceiverData Receiver(ReceiverType type, TransducerSide side) => new(new ReceiverData { ReceiverType = type, Side = side }, new ReceiverStatus());
            var connection = Fake.Of<IFittingAPIConnectionHandler>(new()
            {
                ["get_ConnectedSide"] = _ => EarSide.Right,
                ["GetDetectedReceiver"] = _ => Receiver(ReceiverType.RIE, TransducerSide.Right),
            });
            var validator = Fake.Of<IFittingAPIConnectionValidation>(new() { ["CanDevicesBeFitBinaurally"] = _ => CanFitBinaural.OK });
            var session = Fake.Of<IFittingAPISessionPropertiesHandler>();
            DetectableReceiverSupportedItem Item() => new(strings, connection, session, new StatemachinePresentationFactory(strings, null, null, new CyveZo.Fuse3.Bindable.BindableFactory(), null), new PresentationFactory(), new EventAggregator(), null) { Product = Fake.Of<IProduct>() };
            var leftItem = Item();
            leftItem.SetDeviceInformation(Fake.Of<IDeviceInformation>(new() { ["get_ReceiverData"] = _ => Receiver(ReceiverType.MaRIE, TransducerSide.Left) }));
            var leftAssigned = true;
            var devices = new Dictionary<EarSide, ISelectedDeviceViewModel>
            {
                [EarSide.Left] = Fake.Of<ISelectedDeviceViewModel>(new() { ["get_IsAssigned"] = _ => leftAssigned, ["get_DiscoveredItem"] = _ => leftItem }),
                [EarSide.Right] = Fake.Of<ISelectedDeviceViewModel>(new() { ["get_IsAssigned"] = _ => true, ["get_DiscoveredItem"] = _ => Item() }),
            };
            var handler = new InstrumentsMessageHandler(connection, validator, strings, session);
            handler.Initialize(_Message, devices);

            // Receivers of two types on the two ears: a warning, not an error.
            handler.EvaluateInstrumentsMessage();
            Assert.False(handler.HasError);
            Assert.Equal(ProgressStates.Warning, _Message.Thumbnail.Content);
            Assert.Equal("10555", ((ObjectName)_Message.Title.Text).StringValue);

            // The left instrument leaves its ear: the pairing message is back.
            leftAssigned = false;
            handler.EvaluateInstrumentsMessage();
            Assert.Equal(ProgressStates.Information, _Message.Thumbnail.Content);
            Assert.Equal("10643", ((ObjectName)_Message.Title.Text).StringValue);
        }
    }
}
