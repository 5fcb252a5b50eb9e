using System.Collections.Generic;
using System.Linq;
using CyveZo.Algorithm.Dooku2;
using CyveZo.Ratatosk.Numeric;
using MathNet.Numerics.LinearAlgebra;
using Xunit;

namespace Algorithm.Dooku23.Tests
{
    public class DfsCalibrationTests
    {
        [Fact]
        public void MeasuredCalibrationRoundTripsThroughItsSerializer()
        {
            var calibration = new DfsCalibration
            {
                Mode = DfsInitProp.DfsType.TypeOmniAndDual,
                Bandwidth = 10000,
                ScaleA = 4,
                BulkDelays = new Vector(new double[] { 7, -3 }),
                MaximumStableGainDual = new Curve(new SortedList<double, double> { { 0, 10 }, { 10000, 30 } })
            };
            calibration.CoefficientsC[1] = -0.5;
            calibration.DirGainBte[135] = 0.125;
            var serializer = new DfsCalibrationSerializer();

            var text = serializer.ToString(calibration);
            var read = serializer.FromString(text);

            Assert.Equal(DfsCalibration.Size * 2, text.Length);
            Assert.Equal((DfsInitProp.DfsType.TypeOmniAndDual, 10000, 4.0), (read.Mode, read.Bandwidth, read.ScaleA));
            Assert.Equal(-0.5, read.CoefficientsC[1], 6);
            Assert.Equal(0.125, read.DirGainBte[135], 6);
            Assert.Equal(new double[] { 7, -3 }, read.BulkDelays.ToArray());
            // The packed gain keeps the curve to within its quantisation step.
            Assert.InRange(read.MaximumStableGainDual.Decibels.First(), 10, 11.5);
            Assert.InRange(read.MaximumStableGainDual.Decibels.Last(), 28.5, 30);
        }
    }
}
