using System.Linq;
using CyveZo.Ratatosk;
using CyveZo.Ratatosk.Product;
using Xunit;

namespace Ratatosk.Product.Tests
{
    public class PresetTests
    {
        [Fact]
        public void PresetHandlerParsesBackTheFirmwareVariablesAPresetWasFormattedFrom()
        {
            var blackboard = new Blackboard(new Firmware(FirmwareTests.WriteElf()));
            var synchronizer = new FirmwareVariableSynchronizer();
            var presetHandler = new PresetHandler();
            blackboard.Add(new GainComponent());
            blackboard.Add(synchronizer);
            blackboard.Add(presetHandler);
            blackboard.Initialize();
            blackboard.Properties["Gain"].Value = (short)7;

            var preset = new Preset();
            preset.SeekToDspData();
            preset.Append(new PresetFormatter(255, ProcessorType.Coyote4).Format(synchronizer).ToArray());

            blackboard.Properties["Gain"].Value = (short)1;
            presetHandler.ParsePreset(ProcessorType.Coyote4, preset);

            Assert.Equal((short)7, blackboard.Properties["Gain"].Value);
        }

        [Theory]
        [InlineData(1)]
        [InlineData(3)]
        public void APresetIsPaddedToAWholeNumberOfWordsBeforeItIsWritten(int traceBytes)
        {
            var preset = new Preset();
            preset.SeekToTraceData();
            preset.Append(Enumerable.Repeat((byte)0x5A, traceBytes).ToArray());

            preset.BeforeWrite();

            Assert.Equal(0, preset.RawData.Length % 4);
        }
    }
}
