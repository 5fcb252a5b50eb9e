using System.Collections.ObjectModel;
using System.Linq;
using CyveZo.Ratatosk;
using CyveZo.Ratatosk.Product;
using Xunit;

namespace Ratatosk.Product.Tests
{
    [Property("Gain", typeof(short), DefaultValue = 3)]
    public class GainComponent : BlackboardComponent
    {
        [PropertyEncoder("Gain")]
        public static FirmwareVariable GainEncoder(short gain)
        {
            return new FirmwareVariable("gain", new short[] { gain, (short)-gain });
        }

        [PropertyDecoder("Gain")]
        public static short? GainDecoder(ReadOnlyCollection<FirmwareVariable> vars)
        {
            return (vars.FirstOrDefault(v => v.Name == "gain")?.Value as short[])?[0];
        }
    }

    public class BlackboardTests
    {
        [Fact]
        public void BlackboardEncodesAPropertyIntoTheMemoryOfItsFirmwareVariable()
        {
            var blackboard = new Blackboard(new Firmware(FirmwareTests.WriteElf()));
            var synchronizer = new FirmwareVariableSynchronizer();
            blackboard.Add(new GainComponent());
            blackboard.Add(synchronizer);
            blackboard.Initialize();

            blackboard.Properties["Gain"].Value = (short)7;

            var block = synchronizer.FormatAsMemoryBlocks(SynchronizationType.Full).Single();
            Assert.Equal("Xram", block.MemorySpace.Name);
            Assert.Equal(0x10, block.Address);
            Assert.Equal(new short[] { 7, -7 }, (short[])block.Data);
        }
    }
}
