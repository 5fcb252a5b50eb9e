using System.Collections.Generic;
using CyveZo.Fuse.Common;
using CyveZo.Fuse.DomainFeatures;
using CyveZo.Fuse.UI.Support;
using CyveZo.Fuse.UI.Support.Models;
using Xunit;

namespace Fuse.Tests
{
    public class UISupportTests
    {
        [Fact]
        public void MelodyOffWritesZeroAndOnRestoresTheLastValue()
        {
            var feature = new Feature { ID = "Melody", Value = 3, Enabled = true, Side = EarSide.LEFT_EAR };
            var melody = new MelodyFeatureModel(feature, null, 2);
            var written = new List<object>();
            melody.ValueChanged += m => written.Add(m.Value);

            melody.IsEnabled = false;
            melody.IsEnabled = true;

            Assert.Equal(new object[] { 0, 2 }, written);
            Assert.False(melody.Play.CanExecute(null));
        }

        /// <summary>
        /// The gain, output and print charts shade frequency lowering up to the highest response
        /// frequency it does not clip: above the place 7812 Hz is lowered to (knee 2000, ratio 2: 4906 Hz).
        /// </summary>
        [Fact]
        public void FrequencyLoweringClipsAboveWhereItsHighestFrequencyIsLowered()
        {
            Assert.False(CompressorLimitationEvaluator.IsFrequencyClipped(4906, 2000, 2));
            Assert.True(CompressorLimitationEvaluator.IsFrequencyClipped(5000, 2000, 2));
            Assert.False(CompressorLimitationEvaluator.IsFrequencyClipped(7812, 8000, 2));
        }
    }
}
