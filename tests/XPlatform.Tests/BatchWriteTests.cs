using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using CyveZo.XPlatform.Ble.Contracts;
using CyveZo.XPlatform.Ble.Contracts.Exceptions;
using CyveZo.XPlatform.Logging;
using CyveZo.XPlatform.RemoteCommunication.Contracts;
using CyveZo.XPlatform.RemoteCommunication.Domain;
using CyveZo.XPlatform.RemoteCommunication.Domain.BaseClasses;
using CyveZo.XPlatform.RemoteCommunication.Domain.Central;
using CyveZo.XPlatform.RemoteCommunication.JALVIVIK.BleExtensionsProvider.Central;
using Xunit;

namespace XPlatform.Tests
{
    public class BatchWriteTests
    {
        /// <summary>Answers the interface's property reads from a table.</summary>
        public class Fake : DispatchProxy
        {
            public Dictionary<string, object> Values;

            public static T Of<T>(Dictionary<string, object> values)
            {
                var proxy = Create<T, Fake>();
                ((Fake)(object)proxy).Values = values;
                return proxy;
            }

            protected override object Invoke(MethodInfo method, object[] args) => Values[method.Name.Replace("get_", "")];
        }

        private class Commands : ICommandManager
        {
            public readonly List<CommandBase> Sent = new List<CommandBase>();
            public bool FailNext;

            public Task<T> SendAsync<T>(CommandBase command) where T : ResponseBase => SendAsync<T>(command, TimeSpan.Zero);

            public Task<T> SendAsync<T>(CommandBase command, TimeSpan timeout) where T : ResponseBase
            {
                if (FailNext)
                {
                    FailNext = false;
                    throw new TimeoutException();
                }
                Sent.Add(command);
                return Task.FromResult<T>(null);
            }
        }

        private class Channel : IRemoteChannel, IRemoteChannelCapabilities
        {
            public string ChannelType => "test";
            public int MaxBatchSize => 4096;
            public event EventHandler<DataReceivedEventArgs> DataReceived { add { } remove { } }
            public Task SendAsync(string data) => Task.CompletedTask;
        }

        [Fact]
        public async Task PacketsGoOutInBatchesUnderTheLimitThenOneExecute()
        {
            var device = Fake.Of<IBleDevice>(new Dictionary<string, object> { ["DeviceId"] = Guid.NewGuid(), ["MtuSize"] = 2048 });
            var service = Fake.Of<IBleService>(new Dictionary<string, object> { ["Device"] = device, ["Uuid"] = new Uuid(0x180F) });
            var characteristic = Fake.Of<IBleCharacteristic>(new Dictionary<string, object> { ["Service"] = service, ["Uuid"] = new Uuid(0x2A19), ["CanWrite"] = true });
            var commands = new Commands();
            var provider = new CentralBleExtensionsProvider(commands, new Channel(), new NullLoggerFactory());

            await provider.WriteCharacteristicBatch(characteristic, new[] { new byte[2000], new byte[2000], new byte[500] }, true, TimeSpan.FromSeconds(1));

            var batches = commands.Sent.OfType<PrepareWriteCharacteristicBatchCommand>().Select(c => c.Parameters.Value.Count);
            Assert.Equal(new[] { 2, 1 }, batches);
            Assert.True(Assert.IsType<ExecuteWriteCharacteristicBatchCommand>(commands.Sent.Last()).Parameters.WriteWithOutResponse);
            await Assert.ThrowsAsync<ArgumentOutOfRangeException>(() => provider.WriteCharacteristicBatch(characteristic, new[] { new byte[3000] }, false, TimeSpan.FromSeconds(1)));
            Assert.Equal(3, commands.Sent.Count);
        }

        [Fact]
        public async Task LaterBatchesStayUnderTheLimitAndAFailedWriteLeavesNoPacketsBehind()
        {
            var device = Fake.Of<IBleDevice>(new Dictionary<string, object> { ["DeviceId"] = Guid.NewGuid(), ["MtuSize"] = 2048 });
            var service = Fake.Of<IBleService>(new Dictionary<string, object> { ["Device"] = device, ["Uuid"] = new Uuid(0x180F) });
            var characteristic = Fake.Of<IBleCharacteristic>(new Dictionary<string, object> { ["Service"] = service, ["Uuid"] = new Uuid(0x2A19), ["CanWrite"] = true });
            var commands = new Commands();
            var provider = new CentralBleExtensionsProvider(commands, new Channel(), new NullLoggerFactory());

            await provider.WriteCharacteristicBatch(characteristic, Enumerable.Range(0, 5).Select(_ => new byte[2000]), true, TimeSpan.FromSeconds(1));

            var batches = commands.Sent.OfType<PrepareWriteCharacteristicBatchCommand>().Select(c => c.Parameters.Value.Count);
            Assert.Equal(new[] { 2, 2, 1 }, batches);

            commands.Sent.Clear();
            commands.FailNext = true;
            await Assert.ThrowsAsync<BleCommandException>(() => provider.WriteCharacteristicBatch(characteristic, new[] { new byte[2000], new byte[2000], new byte[2000] }, true, TimeSpan.FromSeconds(1)));
            await provider.WriteCharacteristicBatch(characteristic, new[] { new byte[] { 7 } }, true, TimeSpan.FromSeconds(1));

            var sent = Assert.Single(commands.Sent.OfType<PrepareWriteCharacteristicBatchCommand>());
            Assert.Equal(new byte[] { 7 }, Assert.Single(sent.Parameters.Value));
        }
    }
}
