using System;
using CyveZo.Ratatosk;
using CyveZo.Ratatosk.NvramLayout;
using Xunit;

namespace Ratatosk.Product.Tests
{
    public class LayoutTests
    {
        private static byte[] Nvram(params LayoutItem[] items)
        {
            var nvram = new byte[256];
            foreach (var item in items)
            {
                item.BeforeWrite();
                item.RawData.CopyTo(nvram, item.StartAddress);
            }
            return nvram;
        }

        private static MemoryBlock Block(byte[] nvram)
        {
            return MemoryBlock.CreateFromData(new MemorySpace("Nvram", 1), 0, nvram);
        }

        [Fact]
        public void LayoutItemsWrittenIntoAMemoryBlockReadBack()
        {
            var id = new StorageIdentifier { LayoutId = Guid.NewGuid(), HostBondingCookie = 0x1234 };
            var fixedItem = new FixedSizeLayoutItem("Settings", 64, 10);
            fixedItem.SetData(0, (short)-2);
            fixedItem.SetData(4, 0x01020304);
            var variableItem = new VariableSizeLayoutItem("Log", 100, 12);
            variableItem.SetRange(0, new byte[] { 9, 8, 7 });

            var block = Block(Nvram(id, fixedItem, variableItem));

            Assert.Equal(id.LayoutId, StorageIdentifier.FastRead(block));
            var idRead = new StorageIdentifier();
            idRead.Read(block);
            Assert.Equal(id.LayoutId, idRead.LayoutId);
            Assert.Equal((short)0x1234, idRead.HostBondingCookie);

            var fixedRead = new FixedSizeLayoutItem("Settings", 64, 10);
            fixedRead.Read(block);
            Assert.Equal((short)-2, fixedRead.GetInt16(0));
            Assert.Equal(0x01020304, fixedRead.GetInt32(4));

            // The length comes from the item's header, not from the size it was made with.
            var variableRead = new VariableSizeLayoutItem("Log", 100, 6);
            variableRead.Read(block);
            Assert.Equal(12, variableRead.Size);
            Assert.Equal(new byte[] { 9, 8, 7 }, variableRead.GetRange(0, 3));
        }

        [Fact]
        public void ReadingAnItemWhoseDataDoesNotMatchItsChecksumFails()
        {
            var item = new FixedSizeLayoutItem("Settings", 64, 10);
            item.SetData(0, (short)5);
            var nvram = Nvram(item);
            nvram[64 + item.MinimumSize] ^= 0xFF;

            Assert.Throws<LayoutException>(() => new FixedSizeLayoutItem("Settings", 64, 10).Read(Block(nvram)));
        }

        [Fact]
        public void AProductIdentificationGoesIntoALayoutThatHasNone()
        {
            var layout = new StorageLayout();
            var item = new ProductIdentificationItem();

            layout.ProductIdentificationItem = item;

            Assert.Same(item, layout.ProductIdentificationItem);
        }
    }
}
