using System.Linq;
using CyveZo.Algorithm.Palpatine6;
using MathNet.Numerics.LinearAlgebra;
using Xunit;

namespace Algorithm.Dooku1.Tests
{
    public class Palpatine6AfgcTests
    {
        [Theory]
        [InlineData("AdaptiveDirectionality", "On.Dual", new short[] { -128, 256 })]
        [InlineData("Telecoil", "On.Omni", new short[] { 128, 0 })]
        public void AfgcWritesTheReferenceGainOfTheInputModesMicrophones(string inputMode, string expectedRecipe, short[] expectedGain)
        {
            var modes = new[] { new DfsMode("Off", false, false, "Off"), new DfsMode("AfxMedium", true, true, "Medium") };

            AdaptiveFeedbackGainCorrection.SetActualAfgcEnableRecipe("AfxMedium", modes, inputMode, out var recipe);
            var written = AfgcRecipe.AfgcEnableEncode(recipe, 1, new Vector(new double[] { 3, 0 }), new Vector(new double[] { -3, 6 })).ToList();

            Assert.Equal(expectedRecipe, recipe);
            Assert.Equal(new[] { "afgcEnable", "afgcFbRefGain", "afgcFbRefGainCopy" }, written.Select(v => v.Name));
            Assert.Equal(expectedGain, (short[])written[1].Value);
        }
    }
}
