using System;
using System.Collections.Generic;
using System.Reflection;
using System.Threading;
using CyveZo.Nibelung.Communication.Base;
using CyveZo.Nibelung.Communication.Base.L2CAP;
using CyveZo.Nibelung.Communication.Base.L2CAP.Response;
using CyveZo.Nibelung.Core.Domain;
using CyveZo.Nibelung.HCI;
using CyveZo.Nibelung.L2CAP.Signalling;
using CyveZo.Nibelung.L2CAP.Signalling.Handlers;
using Nibelung.Domain;
using Xunit;

namespace Nibelung.Tests
{
    public class L2CapSignallingTests
    {
        /// <summary>Records every call made on the interface it stands for; one made through Of answers through its Answer,
        /// an unanswered call giving its type's default.</summary>
        public class Recorder : DispatchProxy
        {
            public static readonly List<(string Name, object[] Args)> Calls = new List<(string, object[])>();
            public static readonly ManualResetEventSlim Called = new ManualResetEventSlim();
            public Func<string, object> Answer;

            public static T Of<T>(Func<string, object> answer) where T : class
            {
                var recorder = Create<T, Recorder>();
                ((Recorder)(object)recorder).Answer = answer;
                return recorder;
            }

            protected override object Invoke(MethodInfo targetMethod, object[] args)
            {
                lock (Calls) Calls.Add((targetMethod.Name, args));
                Called.Set();
                if (Answer == null) return null;
                var answer = Answer(targetMethod.Name);
                if (answer is Exception e) throw e;
                var type = targetMethod.ReturnType;
                return answer ?? (type.IsValueType && type != typeof(void) ? Activator.CreateInstance(type) : null);
            }
        }

        [Fact]
        public void ATimedOutConnectionRequestGivesBackTheChannelIdItReserved()
        {
            Recorder.Calls.Clear();
            var handler = Recorder.Of<ILeCreditBasedConnectionHandler>(name => name == nameof(ILeCreditBasedConnectionHandler.SendLeCreditBasedConnectionRequest) ? new LeCreditBasedTimeoutException("timeout") : null);
            var connection = Recorder.Of<IConnectionInfo>(name => name == "get_Address" ? new Address(AddressType.PublicDeviceAddress, new byte[6]) : name == "get_ConnectionHandle" ? new ConnectionHandle(0x40) : null);
            var layer = Recorder.Of<IL2CapLayer>(name => name == nameof(IL2CapLayer.ReserveNextAvailableChannel) ? (ushort)0x41 : null);
            var controller = new L2CapSignallingController(connection, layer, Recorder.Of<IL2CapSignalling>(_ => handler), Recorder.Of<IDynamicChannelDispatcher>(_ => null));

            Assert.Throws<LeCreditBasedTimeoutException>(() => controller.SendLeCreditBasedConnectionRequest((ushort)0x80, 0, 23, 23, 1, TimeSpan.FromSeconds(1)));

            Assert.Contains(Recorder.Calls, call => call.Name == nameof(IL2CapLayer.RemoveReservedChannel) && (ushort)call.Args[0] == 0x41);
        }

        [Theory]
        [InlineData(L2CapSignallingMode.AlwaysReject, 12)]
        [InlineData(L2CapSignallingMode.On, 8)]
        public void ConnectionParameterUpdateIsRejectedInRejectModeOrWhenTooShort(L2CapSignallingMode mode, int size)
        {
            Recorder.Calls.Clear();
            Recorder.Called.Reset();
            var handler = new ConnectionParameterUpdateHandler(DispatchProxy.Create<IControllerFactory, Recorder>(), DispatchProxy.Create<IHciLayer, Recorder>(),
                DispatchProxy.Create<IRemovedConnectionCache, Recorder>(), DispatchProxy.Create<IL2CapSignallingLink, Recorder>(), mode);

            handler.HandleOpcode(L2CapSignallingOpcode.ConnectionParameterUpdateRequest, new ConnectionHandle(0x40), 7, size - 4, new byte[size]);

            Assert.True(Recorder.Called.Wait(5000));
            var call = Assert.Single(Recorder.Calls);
            Assert.Equal(nameof(IL2CapSignallingLink.SendConnectionParameterUpdateResponse), call.Name);
            Assert.Equal(false, call.Args[2]);
        }

        [Fact]
        public void ADisconnectionRequestAnsweredAtOnceGetsItsResponse()
        {
            Recorder.Calls.Clear();
            var queue = new L2CapSignallingResponseQueue();
            DisconnectionRequestHandler handler = null;
            var link = Recorder.Of<IL2CapSignallingLink>(name =>
            {
                if (name == nameof(IL2CapSignallingLink.SendDisconnectRequest))
                {
                    byte identifier;
                    lock (Recorder.Calls) identifier = (byte)Recorder.Calls[Recorder.Calls.Count - 1].Args[1];
                    handler.HandleOpcode(L2CapSignallingOpcode.DisconnectionResponse, new ConnectionHandle(0x40), identifier, 4, new byte[] { 0, 0, 0, 0, 0x42, 0, 0x41, 0 });
                }
                return null;
            });
            handler = new DisconnectionRequestHandler(Recorder.Of<IL2CapLayer>(_ => null), link, queue);

            Assert.True(handler.SendDisconnectionRequest(new ConnectionHandle(0x40), 0x41, 0x42, TimeSpan.FromSeconds(1)));
        }

        [Fact]
        public void AConnectionRequestAnsweredAtOnceGetsItsResponse()
        {
            Recorder.Calls.Clear();
            var queue = new L2CapSignallingResponseQueue();
            LeCreditBasedConnectionHandler handler = null;
            var link = Recorder.Of<IL2CapSignallingLink>(name =>
            {
                if (name == nameof(IL2CapSignallingLink.SendLeCreditBasedConnectionRequest))
                {
                    byte identifier;
                    lock (Recorder.Calls) identifier = Convert.ToByte(Recorder.Calls[Recorder.Calls.Count - 1].Args[1]);
                    handler.HandleOpcode(L2CapSignallingOpcode.LeCreditBasedConnectionResponse, new ConnectionHandle(0x40), identifier, 10, new byte[] { 0, 0, 0, 0, 0x42, 0, 23, 0, 23, 0, 1, 0, 0, 0 });
                }
                return null;
            });
            handler = new LeCreditBasedConnectionHandler(link, queue, Recorder.Of<IDynamicChannelDispatcher>(_ => null));

            var response = handler.SendLeCreditBasedConnectionRequest(new ConnectionHandle(0x40), 0x80, 0x41, 23, 23, 1, TimeSpan.FromSeconds(1));

            Assert.Equal(0x42, response.DestinationCid);
        }

        [Fact]
        public void AReplyArrivingAfterTheDisconnectionRequestTimedOutFindsNoListener()
        {
            Recorder.Calls.Clear();
            var queue = new L2CapSignallingResponseQueue();
            var handler = new DisconnectionRequestHandler(Recorder.Of<IL2CapLayer>(_ => null), Recorder.Of<IL2CapSignallingLink>(_ => null), queue);

            Assert.Throws<L2CapWaitTimeoutException>(() => handler.SendDisconnectionRequest(new ConnectionHandle(0x40), 0x41, 0x42, TimeSpan.FromMilliseconds(50)));

            var identifier = Convert.ToByte(Assert.Single(Recorder.Calls, call => call.Name == nameof(IL2CapSignallingLink.SendDisconnectRequest)).Args[1]);
            Assert.False(queue.FindSignalCommand(new ConnectionHandle(0x40), identifier, L2CapSignallingOpcode.DisconnectionResponse, new L2CapSignallingDisconnectResponse(identifier, 0x41, 0x42)));
        }
    }
}
