using System.Linq;
using CyveZo.Ratatosk;
using CyveZo.Ratatosk.Communication;
using CyveZo.Ratatosk.Communication.LolaServiceClient;
using Xunit;

namespace Ratatosk.Communication.Tests
{
    public class LolaCommandTests
    {
        // Memory type Nvram, protocol 0, address depth 1, address and length alignment 1, page size 256,
        // max write and read length 64, total size 4096.
        private static readonly MemoryInfo Nvram = MemoryInfo.Parse(
            new byte[] { (byte)SpaceMarker.Nvram, 0, 1, 1, 1, 0, 0, 1, 64, 0, 64, 0, 0, 16, 0, 0 }, 0);

        [Fact]
        public void WriteIsSplitIntoAHeaderPacketAndContinuationPackets()
        {
            var data = Enumerable.Range(1, 10).Select(i => (byte)i).ToArray();

            var chunks = new CommandWrite(Nvram, 0x1234, data).GetChunks(12).ToArray();

            Assert.Equal(2, chunks.Length);
            Assert.Equal(new byte[] { 0x42, (byte)SpaceMarker.Nvram, 10, 0, 0x34, 0x12, 0, 0, 1, 2, 3, 4 }, chunks[0].Data);
            Assert.Equal(8, chunks[0].HeaderSize);
            Assert.Equal(new byte[] { 0x80, 0, 5, 6, 7, 8, 9, 10 }, chunks[1].Data);
            Assert.Equal(2, chunks[1].HeaderSize);
        }

        [Fact]
        public void ReadIsOneHeaderPacketAndTooSmallChunksAreRefused()
        {
            var chunks = new CommandRead(Nvram, 0x20, 5).GetChunks(20).ToArray();

            Assert.Equal(new byte[] { 0x41, (byte)SpaceMarker.Nvram, 5, 0, 0x20, 0, 0, 0 }, Assert.Single(chunks).Data);
            Assert.Throws<LolaException>(() => new CommandRead(Nvram, 0, 1).GetChunks(8).ToArray());
        }
    }
}
