using System.Collections.ObjectModel;
using CyveZo.Algorithm.Dooku3;
using CyveZo.Ratatosk.Product;
using Xunit;

namespace Algorithm.Dooku23.Tests
{
    public class MelodyPlayerTests
    {
        [Fact]
        public void EachMelodyLevelIsDecodedFromItsOwnEntryOfTheCommand()
        {
            // Levels 1..21 in encoder order, the receiver-error level last (its entry follows the
            // three delayed-activation copies).
            var command = MelodyPlayer.MelodyPlayer_LevelEncoder(1, 2, 3, 4, 5, 6, 7, 8, 9, 10, 11, 12, 13, 14, 15, 16, 17, 18, 21, 40, 127);
            var commands = new ReadOnlyCollection<DspCommand>(new[] { command });

            Assert.Equal(1, MelodyPlayer.MelodyPlayer_Preset1LevelDecoder(commands, 40, 127));
            Assert.Equal(9, MelodyPlayer.MelodyPlayer_DelayedActivationLevelDecoder(commands, 40, 127));
            Assert.Equal(13, MelodyPlayer.MelodyPlayer_WirelessPairingSucceededDecoder(commands, 40, 127));
            Assert.Equal(21, MelodyPlayer.MelodyPlayer_ReceiverErrorDetectedModeDecoder(commands, 40, 127));
            Assert.Null(MelodyPlayer.MelodyPlayer_Preset1LevelDecoder(commands, 41, 127));
        }
    }
}
