using System.Collections.Generic;
using System.Linq;
using CyveZo.Algorithm.Dooku3;
using CyveZo.Ratatosk.Numeric;
using Xunit;

namespace Algorithm.Dooku23.Tests
{
    public class Dooku3DfsInitTests
    {
        [Fact]
        public void MeasuredCalibrationRoundTripsThroughTheDeviceRecord()
        {
            var msg = new Curve(new SortedList<double, double> { { 0, 20 }, { 10000, 30 } });
            var calibration = new DfsCalibration { Mode = DfsType.TypeOmniAndDual, SampleRate = 20833, Bandwidth = 8000, MaximumStableGainOmni = msg };

            var record = calibration.Serialization();
            var read = new DfsCalibration().DeSerialization(record);

            Assert.Equal(DfsCalibration.Size, record.Length);
            Assert.Equal(DfsType.TypeOmniAndDual, read.Mode);
            Assert.Equal(8000, read.Bandwidth);
            // The packed gain keeps the curve to within its quantisation step.
            Assert.InRange(read.MaximumStableGainOmni.Decibels.First(), 20, 21.5);
            Assert.InRange(read.MaximumStableGainOmni.Decibels.Last(), 28.5, 30);
        }

        [Fact]
        public void ModesTheRecordCannotHoldAreStoredAsTheirBaseMode()
        {
            // An empty record (mode 0) reads back, as DfsInit's stable-gain limiting needs.
            var empty = new DfsCalibration().DeSerialization(new DfsCalibration().Serialization());
            Assert.Equal(DfsType.TypeEmpty, empty.Mode);

            Assert.Equal(DfsType.TypeOmni, new DfsCalibration { Mode = DfsType.TypeTeleCoil }.Mode);
            Assert.Equal(DfsType.TypeEmpty, new DfsCalibration { Mode = DfsType.TypeDualAndAocc }.Mode);
        }

        [Fact]
        public void MeasuredFilterBecomesTheFirmwareCoefficients()
        {
            var calibration = new DfsCalibration { ScaleA = 1, ScaleB = 1, ScaleAMie = 1, ScaleBMie = 1, ScaleOut = 1, ScaleC = 2 };
            calibration.CoefficientsA[0] = 0.5;
            calibration.CoefficientsA[1] = 0.25;

            var variables = AfxdfsCoefficientsRecipe.AfxdfsCoefficientsEncoder("Enable", calibration, 2, 2, 2).ToDictionary(v => v.Name, v => v.Value);
            calibration.ScaleC = 1;
            var oneShift = AfxdfsCoefficientsRecipe.AfxdfsCoefficientsEncoder("Enable", calibration, 2, 2, 2).Single(v => v.Name == "afxdfs_cscale").Value;

            // The poles are sent reversed and negated.
            Assert.Equal(new[] { (-0.25).ToFix24(), (-0.5).ToFix24() }, ((int[])variables["afxdfs_iircoeff"]).Take(2));
            Assert.NotEqual(oneShift, variables["afxdfs_cscale"]);
            Assert.Null(AfxdfsCoefficientsRecipe.AfxdfsCoefficientsEncoder("Disable", calibration, 2, 2, 2));
        }
    }
}
