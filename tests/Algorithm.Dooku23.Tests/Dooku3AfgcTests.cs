using System.Linq;
using CyveZo.Algorithm.Dooku3;
using MathNet.Numerics.LinearAlgebra;
using Xunit;

namespace Algorithm.Dooku23.Tests
{
    public class Dooku3AfgcTests
    {
        [Fact]
        public void InitializationModelShiftsAllThreeInputsOfAThreeMicrophoneDfs()
        {
            // The front peak sits past one block (index 6, block 4) and the first block holds signal.
            var modeler = new AfgcModeler
            {
                BlockSize = 4,
                DfsType = DfsType.TypeOmniAndDualAndTriple,
                RawFront = new Vector(16) { [1] = 0.1, [6] = 1 },
                RawRear = new Vector(16) { [6] = 0.5 },
                RawMie = new Vector(16) { [6] = 0.25 },
                BulkDelays = new Vector(new double[] { 2, 3 }),
                BulkDelayMie = new Vector(new double[] { 4 })
            };

            modeler.InitializationDfsInit();

            Assert.Equal(0.5, modeler.RawRear[4 + 2]);
            Assert.Equal(0.25, modeler.RawMie[4 + 2]);
            Assert.Equal(new double[] { 5, 6 }, modeler.BulkDelays.ToArray());
            Assert.Equal(new double[] { 7 }, modeler.BulkDelayMie.ToArray());
        }

        [Fact]
        public void GainRecipeWithoutDfsKeepsZeroLoopGainsAndTheCalibratedBetaMinimum()
        {
            var calibration = new DfsCalibration { BetaMinBte = -6 };
            var bands = new Vector(new double[] { 500, 1000, 2000 });

            var variables = AfgcFixedFeedbackGainRecipe.AfgcFixedDfsParamEncoder("Enable", bands, null, calibration).ToDictionary(v => v.Name, v => v.Value);

            Assert.Null(AfgcFixedFeedbackGainRecipe.AfgcFixedDfsParamEncoder("Disable", bands, null, calibration));
            Assert.Equal(new Vector(3).ToDSPdB24(), variables["afgc_fixed_loop_gain_dfs_bte"]);
            Assert.Equal((-6.0).ToDSPdB(), variables["afgc_beta_min_bte"]);
        }

        [Fact]
        public void BassSystemFollowsTheBassVersionFromEpsilonOn()
        {
            Afgc.CalculateBassSystem("Eta", "Enable", out var system);
            Assert.Equal("BassZeta", system);
            Afgc.CalculateBassSystem("Delta", "Enable", out system);
            Assert.Equal("None", system);
            Afgc.CalculateBassSystem("Epsilon", "Disable", out system);
            Assert.Equal("None", system);
        }
    }
}
