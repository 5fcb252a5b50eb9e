using System.Collections.ObjectModel;
using System.Linq;
using CyveZo.Algorithm.Dooku1;
using CyveZo.Ratatosk.Numeric;
using CyveZo.Ratatosk.Product;
using Xunit;

namespace Algorithm.Dooku1.Tests
{
    public class ComponentSettingsTests
    {
        [Fact]
        public void MelodyPlayerLevelsEncodeIntoOneCommandAndDecodeBack()
        {
            var command = MelodyPlayer.MelodyPlayer_LevelEncoder(60, 61, 62, 63, 64, 65, 66, 67, 68, 69, 70, 71, 72, 73, 74, 75, 76, 77, 0x21, 127);
            var commands = new ReadOnlyCollection<DspCommand>(new[] { command });

            Assert.Equal(21, command.CustomData.Length);
            Assert.Equal(1600 - 2709, command.CustomData[15]);
            Assert.Equal(64, MelodyPlayer.MelodyPlayer_VolumeChangeLevelDecoder(commands, 0x21, 127));
            Assert.Equal(68, MelodyPlayer.MelodyPlayer_DelayedActivationLevelDecoder(commands, 0x21, 127));
            Assert.Null(MelodyPlayer.MelodyPlayer_PowerDownLevelDecoder(commands, 0x22, 127));
        }

        [Fact]
        public void TinnitusCurveIsFlatAtTheLowestMagnitudeWhenDisabled()
        {
            TinnitusSoundGenerator.TsgOutputCurve(false, "8000Hz", "Off", 60, -5, 8000, out Curve curve);

            Assert.Equal(9, curve.Count);
            Assert.True(curve.Frequencies.Last() <= 8000);
            Assert.All(curve.Decibels, d => Assert.Equal(-5, d));
        }

        [Fact]
        public void TinnitusCurvePeaksNearTheNoiseLevelWhenEnabled()
        {
            TinnitusSoundGenerator.TsgOutputCurve(true, "8000Hz", "Off", 60, -5, 8000, out Curve curve);

            Assert.InRange(curve.Decibels.Max(), 50, 61);
        }

        [Fact]
        public void SynchronizationIsEnabledByAnyOneFeature()
        {
            Synchronization.TransformationSynchronizationEnable(false, false, false, false, false, out var none);
            Synchronization.TransformationSynchronizationEnable(false, false, true, false, false, out var tsg);

            Assert.False(none);
            Assert.True(tsg);
        }
    }
}
