using System.Linq;
using CyveZo.Nibelung.Communication.AFH;
using Xunit;

namespace Nibelung.Tests
{
    public class AfhTests
    {
        private const ulong AllChannels = (1UL << 37) - 1;

        private static int[] PerChannel(int value) => Enumerable.Repeat(value, 37).ToArray();

        [Fact]
        public void LossyAndNoisyChannelsAreLeftOutOfTheChannelMap()
        {
            var lost = PerChannel(0);
            var noise = PerChannel(0);
            lost[5] = 5;      // half the packets lost
            noise[20] = 30;   // 30 of 100 noise samples high

            var map = new DefaultAdaptiveFrequencyHoppingAlgorithm().CalculateChannelClassificationData(lost, PerChannel(10), noise, 100);

            Assert.Equal(AllChannels & ~(1UL << 5) & ~(1UL << 20), map);
        }

        [Fact]
        public void NoMoreThan22ChannelsAreDisabledAndCleanChannelsComeBack()
        {
            var algorithm = new DefaultAdaptiveFrequencyHoppingAlgorithm();

            var allBad = algorithm.CalculateChannelClassificationData(PerChannel(5), PerChannel(10), PerChannel(0), 100);
            var afterClean = algorithm.CalculateChannelClassificationData(PerChannel(0), PerChannel(10), PerChannel(0), 100);

            Assert.Equal(37 - 22, CountBits(allBad));
            Assert.Equal(37 - 22 + 7, CountBits(afterClean));
        }

        private static int CountBits(ulong map) => Enumerable.Range(0, 64).Count(i => (map & (1UL << i)) != 0);
    }
}
