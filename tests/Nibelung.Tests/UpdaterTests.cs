using System.Linq;
using CyveZo.Nibelung;
using CyveZo.Nibelung.Core;
using CyveZo.Nibelung.Updater;
using NoahLinkDongle;
using Xunit;

namespace Nibelung.Tests
{
    public class UpdaterTests
    {
        [Fact]
        public void FirmwareImageIsErasedWrittenAndReadBackInPages()
        {
            var dongle = new SimulatedDongle(new byte[] { 6, 5, 4, 3, 2, 1 }, new byte[1024]);
            using (var factory = NibelungAbstractFactory.Create(dongle, false))
            {
                factory.Start();
                Assert.True(factory.Controller.ConnectAndInitialize());
                var updater = new AirlinkHciUpdaterCommands(factory.Controller);
                var image = Enumerable.Range(0, 300).Select(i => (byte)i).ToArray();

                Assert.True(updater.ErasePages(256, 512).IsSuccess);
                Assert.True(updater.Write(256, image).IsSuccess);
                var read = updater.Read(256, 320);

                Assert.True(read.IsSuccess);
                Assert.Equal(image.Concat(Enumerable.Repeat((byte)0xFF, 20)), read.Data);
                Assert.False(updater.Read(250, 10).IsSuccess);
            }
        }

        [Fact]
        public void FirmwareChunksEndAtTheRequestedRange()
        {
            var updates = new[] { new UpdateData(new byte[16], 0x100), new UpdateData(new byte[16], 0x120) };

            var chunks = UpdateData.GetFirmwareChunksToWrite(updates, 0x100, 0x20);

            Assert.Equal(0x100, chunks.Single().Address);
        }
    }
}
