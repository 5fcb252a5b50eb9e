using System;
using System.Linq;
using CyveZo.Algorithm.Palpatine6;
using MathNet.Numerics.LinearAlgebra;
using Xunit;

namespace Algorithm.Dooku1.Tests
{
    public class Palpatine6DfsInitDataTests
    {
        [Fact]
        public void DfsInitDataIsStoredInItsBlockAndReadBack()
        {
            var stored = (DfsInitLayoutItem)Activator.CreateInstance(typeof(DfsInitLayoutItem), true);
            stored.Mode = DfsInitProp.TypeOmniAndDual;
            stored.ACoefficients = new Vector(new[] { 0.5, -0.25 });
            stored.FeedbackPathReferenceGainOmni = new Vector(17, -6.0);
            stored.BetaMin = -12;

            var read = (DfsInitLayoutItem)Activator.CreateInstance(typeof(DfsInitLayoutItem), true);
            read.DfsInitDataBlock = stored.DfsInitDataBlock;

            Assert.Equal(DfsInitProp.TypeOmniAndDual, read.Mode);
            Assert.Equal(new[] { 0.5, -0.25 }.Concat(new double[10]), read.ACoefficients.ToArray());
            Assert.All(read.FeedbackPathReferenceGainOmni, g => Assert.Equal(-6.0, g));
            Assert.Equal(-12, read.BetaMin);
        }
    }
}
