using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using CyveZo.Ratatosk.Communication.Authentication;
using CyveZo.Ratatosk.Communication.Authentication.MicMonitor;
using CyveZo.XPlatform.Security;
using Xunit;

namespace Ratatosk.Communication.Tests
{
    public class MessageTransformerTests
    {
        private sealed class RecordingMicMonitor : IMicMonitorSignalling
        {
            public readonly List<MicErrorType> Errors = new List<MicErrorType>();

            public Task SignalMicError(MicErrorType micErrorType, string message)
            {
                Errors.Add(micErrorType);
                return Task.CompletedTask;
            }

            public void Dispose()
            {
            }
        }

        private static byte[] Bytes(byte seed) => Enumerable.Range(seed, 16).Select(i => (byte)i).ToArray();

        private static MessageTransformer Create(byte[] encKey, byte[] encCounter, byte[] decKey, byte[] decCounter, IMicMonitorSignalling monitor) =>
            new MessageTransformer(new AuthEncryptionFactory().CreateEncryptionInstance(encKey, encCounter, decKey, decCounter, false, null), false, monitor);

        [Fact]
        public void MessageSentWithMicIsReadByThePeerAndATamperedOneIsSignalled()
        {
            var hostMonitor = new RecordingMicMonitor();
            var host = Create(Bytes(1), Bytes(40), Bytes(80), Bytes(120), hostMonitor);
            var instrument = Create(Bytes(80), Bytes(120), Bytes(1), Bytes(40), new RecordingMicMonitor());

            var message = new byte[] { 0x10, 0x20, 0x30, 0x40, 0x50 };
            var sent = host.TransformOutgoingMessage(message);
            Assert.NotEqual(message, sent.Take(message.Length));
            Assert.Equal(message, instrument.TransformIncomingMessage(sent));

            var reply = instrument.TransformOutgoingMessage(new byte[] { 1, 2, 3 });
            reply[reply.Length - 1] ^= 0xFF;
            Assert.Throws<MicException>(() => host.TransformIncomingMessage(reply));
            Assert.Equal(new[] { MicErrorType.MasterDetectedMicError }, hostMonitor.Errors);
        }

        [Fact]
        public void StructPackWritesLittleEndianAndUnpacksIntoValues()
        {
            var packed = StructPack.Pack("BHI", (byte)1, (ushort)0x0203, 0x04050607u);
            Assert.Equal(new byte[] { 1, 3, 2, 7, 6, 5, 4 }, packed);

            var values = StructPack.Unpack("BHI", packed);
            Assert.Equal(new object[] { (byte)1, (ushort)0x0203, 0x04050607u }, values);

            Assert.Equal(new byte[] { 0, 0, 9, 8 }, StructPack.Pack("2-rH", (ushort)0x0908));
        }

        [Fact]
        public void StructPackUnpacksAReversedValueAsItWasPacked()
        {
            Assert.Equal(new object[] { (ushort)0x0908, (byte)7 }, StructPack.Unpack("2-rHB", new byte[] { 0, 0, 9, 8, 7 }));
        }
    }
}
