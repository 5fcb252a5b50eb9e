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

        [Fact]
        public void VBatLimiterAtItsMinimumIsPackedIntoTwoBytes()
        {
            // 950 mV: release round(50 * 0.232) = 12 in the low byte, decay round(2048 / 12) = 171 in the high byte.
            Func<int, string, int?> setter = (value, key) => value;
            Assert.Equal(0xAB0C, (ushort)new VBatRegulator().TriggerCommandLimiterCalc(950, setter));
            Assert.Equal(0xAB0C, (ushort)new CyveZo.OperatingSystem.Dooku3.Controls.VBatRegulator().TriggerCommandLimiterCalc(950, setter));
        }
    }
}
