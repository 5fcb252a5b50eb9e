using CyveZo.Algorithm.Dooku2;
using MathNet.Numerics.LinearAlgebra;
using Xunit;

namespace Algorithm.Dooku23.Tests
{
    public class DirectionalityTypesTests
    {
        [Fact]
        public void ChainResponsesKeepBassBoostLevelOrderThroughText()
        {
            ChainResponses Level(double v) => new ChainResponses(new Vector(new[] { v, 0.5 }), new Vector(new[] { -v }), new Vector(new[] { 0.25 }));
            var responses = new DirChainResponses(Level(1), Level(2), Level(3), Level(4));
            var serializer = new DirChainResponsesSerializer();

            var parsed = serializer.FromString(serializer.ToString(responses));

            Assert.Equal(responses, parsed);
            Assert.Equal(-3, parsed.BassBoostLevelMild.Rear[0]);
            Assert.Throws<System.FormatException>(() => serializer.FromString("[1;2;3]:[1;2;3]"));
        }
    }
}
