using CyveZo.Fuse.Charting;
using Xunit;

namespace Fuse.Devices.Tests
{
    /// <summary>
    /// The chart's axes map chart values to plot-area pixels and back, as Chart, ChartCanvas and the
    /// chart shapes set them up (physical range from 0 to the plot area's extent).
    /// </summary>
    public class ChartAxisTests
    {
        [Fact]
        public void LinearAxisMapsBothWaysInEachOrientation()
        {
            var axis = new LinearAxis { LogicalMinimum = -10, LogicalMaximum = 120, PhysicalMinimum = 0, PhysicalMaximum = 260, Orientation = AxisOrientation.TopToBottom };
            Assert.Equal(40, axis.LogicalToPhysical(10), 9);
            Assert.Equal(10, axis.PhysicalToLogical(40), 9);

            axis.Orientation = AxisOrientation.BottomToTop;
            Assert.Equal(220, axis.LogicalToPhysical(10), 9);
            Assert.Equal(10, axis.PhysicalToLogical(220), 9);
            Assert.Equal(120, axis.PhysicalToLogical(0), 9);
        }

        [Fact]
        public void LogarithmicAxisGivesEqualRatiosEqualPixels()
        {
            var axis = new LogarithmicAxis { LogicalMinimum = 125, LogicalMaximum = 8000, PhysicalMinimum = 0, PhysicalMaximum = 600, Orientation = AxisOrientation.LeftToRight };
            Assert.Equal(100, axis.LogicalToPhysical(250), 9);
            Assert.Equal(300, axis.LogicalToPhysical(1000), 9);
            Assert.Equal(1000, axis.PhysicalToLogical(300), 6);
            Assert.Equal(125, axis.PhysicalToLogical(0), 6);

            axis.Orientation = AxisOrientation.RightToLeft;
            Assert.Equal(500, axis.LogicalToPhysical(250), 9);
            Assert.Equal(8000, axis.PhysicalToLogical(0), 6);
        }

        [Fact]
        public void AxesFallBackWhereNoMappingExists()
        {
            var linear = new LinearAxis { LogicalMinimum = 50, LogicalMaximum = 20, PhysicalMaximum = 100 };
            Assert.Equal(50, linear.LogicalMaximum);
            Assert.Equal(0, linear.LogicalToPhysical(30));
            Assert.Equal(0, new LinearAxis { LogicalMaximum = 10, PhysicalMaximum = 100 }.LogicalToPhysical(double.NaN));

            var logarithmic = new LogarithmicAxis { LogicalMinimum = 0, LogicalMaximum = 1000, PhysicalMaximum = 300 };
            Assert.Equal(1, logarithmic.LogicalToPhysical(10));
            Assert.Equal(1, logarithmic.PhysicalToLogical(100));
        }
    }
}
