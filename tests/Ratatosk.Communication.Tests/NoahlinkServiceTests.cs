using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using CyveZo.Ratatosk.Communication.ServiceContracts;
using Google.Protobuf;
using Grpc.Core;
using Xunit;

namespace Ratatosk.Communication.Tests
{
    public class NoahlinkServiceTests
    {
        [Fact]
        public void TheServiceStartedWithAPortAnswersEchoAndSendsAndReceivesThroughItsDriver()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();

            var start = new ProcessStartInfo("dotnet", Path.Combine(AppContext.BaseDirectory, "CyveZo.Ratatosk.Communication.Noahlink.Service.dll") + " " + port)
            {
                RedirectStandardOutput = true,
                UseShellExecute = false,
            };
            using var process = Process.Start(start);
            process.OutputDataReceived += (_, _) => { };
            process.BeginOutputReadLine();
            var channel = new Grpc.Core.Channel("127.0.0.1", port, ChannelCredentials.Insecure);
            try
            {
                var client = new NoahlinkServiceProtocol.NoahlinkServiceProtocolClient(channel);
                var options = new CallOptions(deadline: DateTime.UtcNow.AddSeconds(20)).WithWaitForReady();
                using var events = client.RequestNoahlinkEvents(new NoahlinkEventRequest(), options);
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
                Assert.True(process.WaitForExit(20000));
            }
            finally
            {
                channel.ShutdownAsync().Wait();
                if (!process.HasExited)
                    process.Kill(true);
            }
        }
    }
}
