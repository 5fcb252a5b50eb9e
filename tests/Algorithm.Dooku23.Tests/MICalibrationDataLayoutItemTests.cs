using System.Linq;
using Xunit;
using Dooku2Calibration = CyveZo.OperatingSystem.Dooku2.Controls.MICalibrationDataLayoutItem;
using Dooku3Calibration = CyveZo.OperatingSystem.Dooku3.Controls.MICalibrationDataLayoutItem;

namespace Algorithm.Dooku23.Tests
{
    public class MICalibrationDataLayoutItemTests
    {
        [Fact]
        public void CalibrationDataAtALargerOffsetKeepsItsSizeAndIsCutAtTheItemsEnd()
        {
            var dooku2 = new Dooku2Calibration { LayoutItemDataOffsetInBytes = 8 };
            var dooku3 = new Dooku3Calibration { LayoutItemDataOffsetInBytes = 8 };

            Assert.Equal(14, dooku2.Size);
            Assert.Equal(14, dooku3.Size);
            Assert.Equal(new Dooku2Calibration().RawContent.Take(6), dooku2.RawContent.Skip(8));
            Assert.Equal(new Dooku3Calibration().RawContent.Take(6), dooku3.RawContent.Skip(8));
        }
    }
}
