using System.IO;
using CyveZo.Algorithm.Palpatine6;
using Xunit;

namespace Algorithm.Dooku1.Tests
{
    public class NoiseReductionTests
    {
        [Fact]
        public void TelecoilNoiseReductionSettingIsStoredAsOneWordAndReadBack()
        {
            var stream = new MemoryStream();
            TeleCoilNoiseReduction.EncodeTcnrUi(true).Write(stream);
            stream.Position = 0;

            Assert.Equal(2, stream.Length);
            Assert.True(TeleCoilNoiseReduction.DecodeTcnrUi(stream));
        }

        [Theory]
        [InlineData("Telecoil", true, false)]
        [InlineData("Cros", false, true)]
        [InlineData("Omni", false, false)]
        public void InputModeChoosesWhichTelecoilSettingApplies(string inputMode, bool telecoil, bool dai)
        {
            TeleCoilNoiseReduction.SetDesiredTCNREnableDomain(true, true, inputMode, out var actual, out var actualInDai);

            Assert.Equal(telecoil, actual);
            Assert.Equal(dai, actualInDai);
        }
    }
}
