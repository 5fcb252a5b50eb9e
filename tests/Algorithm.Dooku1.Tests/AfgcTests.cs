using System.Collections.Generic;
using System.Linq;
using CyveZo.Algorithm.Dooku1;
using CyveZo.Ratatosk.Numeric;
using MathNet.Numerics.LinearAlgebra;
using Xunit;

namespace Algorithm.Dooku1.Tests
{
    public class AfgcTests
    {
        [Fact]
        public void InitializationModelMakesRoomAfterSpikeCancellation()
        {
            // The peak sits past one block (index 6, block 4) and the first block holds signal.
            var front = new Vector(16) { [1] = 0.1, [6] = 1 };
            var modeler = new AfgcModeler
            {
                BlockSize = 4,
                DfsType = DfsInitProp.DfsType.TypeOmniAndDual,
                RawFront = front,
                RawRear = new Vector(16) { [6] = 0.5 },
                BulkDelays = new Vector(new double[] { 2, 3 })
            };

            modeler.InitializationDfsInit();

            // One block of zeros goes in front of both paths; each bulk delay grows by it, less one.
            Assert.Equal(20, modeler.RawFront.Length);
            Assert.Equal(1, modeler.RawFront[4 + 2]);
            Assert.Equal(0.5, modeler.RawRear[4 + 2]);
            Assert.Equal(new double[] { 5, 6 }, modeler.BulkDelays.ToArray());
        }

        [Fact]
        public void DfsCalibrationRecordRoundTripsThroughItsSerializer()
        {
            var calibration = new DfsCalibration
            {
                Mode = DfsInitProp.DfsType.TypeOmniAndDual,
                Bandwidth = 8000,
                ScaleA = 2,
                BulkDelays = new Vector(new double[] { 7, -3 }),
                MaximumStableGainOmni = new Curve(new SortedList<double, double> { { 0, 10 }, { 10000, 30 } })
            };
            calibration.CoefficientsA[0] = 0.25;
            var serializer = new DfsCalibrationSerializer();

            var read = serializer.FromString(serializer.ToString(calibration));

            Assert.Equal(DfsInitProp.DfsType.TypeOmniAndDual, read.Mode);
            Assert.Equal(8000, read.Bandwidth);
            Assert.Equal(2, read.ScaleA);
            Assert.Equal(0.25, read.CoefficientsA[0], 6);
            Assert.Equal(new double[] { 7, -3 }, read.BulkDelays.ToArray());
            // The packed gain keeps the curve to within its quantisation step.
            var gain = read.MaximumStableGainOmni;
            Assert.InRange(gain.Decibels.First(), 10, 11.5);
            Assert.InRange(gain.Decibels.Last(), 28.5, 30);
        }
    }
}
