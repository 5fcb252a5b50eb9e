using System.IO;
using CyveZo.Algorithm.Dooku3;
using Xunit;

namespace Algorithm.Dooku23.Tests
{
    public class DeepNeuralNetworkNoiseReductionTests
    {
        [Fact]
        public void ModeIsPersistedAsItsIndexAndReadBack()
        {
            var variable = DeepNeuralNetworkNoiseReduction1.DeepNeuralNetworkNoiseReductionEncoder("Strong");
            Assert.Equal("DeepNeuralNetworkNoiseReductionMode", variable.Name);

            var stream = new MemoryStream();
            variable.Write(stream);
            stream.Position = 0;

            Assert.Equal("Strong", DeepNeuralNetworkNoiseReduction1.DeepNeuralNetworkNoiseReductionDecoder(stream));
        }
    }
}
