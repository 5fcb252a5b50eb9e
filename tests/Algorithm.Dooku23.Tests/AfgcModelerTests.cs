using System.Linq;
using CyveZo.Algorithm.Dooku2;
using MathNet.Numerics.LinearAlgebra;
using Xunit;

namespace Algorithm.Dooku23.Tests
{
    public class AfgcModelerTests
    {
        [Fact]
        public void InitializationModelShiftsAllThreeInputsOfABilateralMixDfs()
        {
            // The front peak sits past one block (index 6, block 4) and the first block holds signal.
            var modeler = new AfgcModeler
            {
                BlockSize = 4,
                DfsType = DfsInitProp.DfsType.TrueOmniBilMix,
                RawFront = new Vector(16) { [1] = 0.1, [6] = 1 },
                RawRear = new Vector(16) { [6] = 0.5 },
                RawMie = new Vector(16) { [6] = 0.25 },
                BulkDelays = new Vector(new double[] { 2, 3 }),
                BulkDelayMie = new Vector(new double[] { 4 })
            };

            modeler.InitializationDfsInit();

            Assert.Equal(1, modeler.RawFront[4 + 2]);
            Assert.Equal(0.5, modeler.RawRear[4 + 2]);
            Assert.Equal(0.25, modeler.RawMie[4 + 2]);
            Assert.Equal(new double[] { 5, 6 }, modeler.BulkDelays.ToArray());
            Assert.Equal(new double[] { 7 }, modeler.BulkDelayMie.ToArray());
        }

        [Fact]
        public void InitializationModelDropsRearAndMieOfAStandardDfs()
        {
            var modeler = new AfgcModeler
            {
                BlockSize = 4,
                DfsType = DfsInitProp.DfsType.Standard,
                RawFront = new Vector(16) { [2] = 1 },
                RawRear = new Vector(16) { [2] = 0.5 },
                BulkDelays = new Vector(new double[] { 2, 3 })
            };

            modeler.InitializationDfsInit();

            Assert.Null(modeler.RawRear);
            Assert.Equal(16, modeler.RawFront.Length);
            Assert.Equal(new double[] { 1, 2 }, modeler.BulkDelays.ToArray());
        }
    }
}
