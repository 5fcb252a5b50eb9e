using System;
using CyveZo.Ratatosk.Communication.HiPro.Service;
using CyveZo.Ratatosk.Communication.ServiceContracts;
using CyveZo.XPlatform.Logging;
using Google.Protobuf;
using Grpc.Core;
using Xunit;

namespace Ratatosk.Communication.Tests
{
    public class HiProServiceTests
    {
        // The service program refuses a 64-bit process, so the test hosts its service the way
        // its Main does, on a port of this machine, and talks to it as HiProContract does.
        [Fact]
        public void TheServiceAnswersEchoAndSendsAndReceivesThroughTheHiProDriver()
        {
            using var service = new HiProService(LogLevel.Info);
            var server = new Server
            {
                Services = { HiProServiceProtocol.BindService(service) },
                Ports = { new ServerPort("127.0.0.1", 0, ServerCredentials.Insecure) }
            };
            server.Start();
            var channel = new Grpc.Core.Channel("127.0.0.1", FirstPort(server), ChannelCredentials.Insecure);
            try
            {
                var client = new HiProServiceProtocol.HiProServiceProtocolClient(channel);
                var options = new CallOptions(deadline: DateTime.UtcNow.AddSeconds(20));
                Assert.Equal("ping", client.Echo(new EchoRequest { Message = "ping" }, options).Message);

                var id = new DeviceIdentifier { DevicePath = "0", Instance = 1 };
                Assert.True(client.Create(new CreateRequest { DeviceIdentifier = id }, options).Success);
                client.Open(new OpenRequest { DeviceIdentifier = id }, options);
                client.Send(new SendRequest { DeviceIdentifier = id, SendData = new I2CData { Side = 1, Address = 0x40, Array = ByteString.CopyFrom(1, 2, 3, 4), Count = 4 } }, options);
                var received = client.Receive(new ReceiveRequest { DeviceIdentifier = id, ReceiveData = new I2CData { Side = 1, Address = 0x40, Array = ByteString.CopyFrom(new byte[4]), Count = 4 } }, options);
                Assert.Equal(new byte[] { 1, 2, 3, 4 }, received.Array.ToByteArray());

                var unknown = Assert.Throws<RpcException>(() => client.Open(new OpenRequest { DeviceIdentifier = new DeviceIdentifier { DevicePath = "0", Instance = 2 } }, options));
                Assert.Equal(StatusCode.NotFound, unknown.StatusCode);
                Assert.True(client.Dispose(new DisposeRequest { DeviceIdentifier = id }, options).Success);
            }
            finally
            {
                channel.ShutdownAsync().Wait();
                server.KillAsync().Wait();
            }
        }

        private static int FirstPort(Server server)
        {
            foreach (var port in server.Ports)
                return port.BoundPort;
            return 0;
        }
    }
}
