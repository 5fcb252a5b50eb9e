using System.Linq;
using CyveZo.Hybrid.Dooku2.Controls.Shared;
using Xunit;

namespace Algorithm.Dooku23.Tests
{
    public class BluetoothDataLayoutItemTests
    {
        [Fact]
        public void BluetoothDataAtALargerOffsetKeepsItsSizeAndReadsItsKeysBack()
        {
            var written = new BluetoothDataLayoutItem();
            written.LayoutItemDataOffsetInBytes = 10;
            var read = new BluetoothDataLayoutItem();
            read.LayoutItemDataOffsetInBytes = 10;

            read.Read(written.ToMemoryBlock());

            Assert.Equal(42, written.Size);
            Assert.Equal(written.BTDataIR, read.BTDataIR);
            Assert.Equal(written.BTDataER, read.BTDataER);
            Assert.Equal(written.BTDataIR.Concat(written.BTDataER), written.RawContent.Skip(10).Take(32));
        }
    }
}
