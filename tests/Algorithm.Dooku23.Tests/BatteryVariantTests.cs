using System;
using CyveZo.OperatingSystem.Dooku2.Controls;
using CyveZo.Ratatosk;
using Xunit;

namespace Algorithm.Dooku23.Tests
{
    public class BatteryVariantTests
    {
        [Fact]
        public void BatteryVariantSurvivesTheDeviceMemoryAndUnknownIdsAreRefused()
        {
            var written = new BatteryVariantLayoutItem { Batteryvariant = BatteryVariant.Bulk1200675p27Con };
            var memory = written.ToMemoryBlock();

            var read = new BatteryVariantLayoutItem();
            read.Read(memory);

            Assert.Equal((ushort)11, read.BatteryVariantId);
            Assert.Equal(BatteryVariant.Bulk1200675p27Con, read.Batteryvariant);
            Assert.Equal(written.Checksum, read.Checksum);
            Assert.Throws<ArgumentOutOfRangeException>(() => read.BatteryVariantId = 7);
        }
    }
}
