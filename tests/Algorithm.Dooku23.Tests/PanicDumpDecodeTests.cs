using System.IO;
using CyveZo.OperatingSystem.Dooku3.Controls;
using CyveZo.OperatingSystem.Dooku3.Controls.Diagnostic;
using Xunit;

namespace Algorithm.Dooku23.Tests
{
    public class PanicDumpDecodeTests
    {
        [Fact]
        public void MapFileGivesFunctionsAndStateMachines()
        {
            var file = Path.Combine(Path.GetTempPath(), "dooku3_panic_test.map");
            File.WriteAllLines(file, new[]
            {
                "  0x00001a00..0x00001a3f  text : os.c::OsMain (Function, os.o (stack frame size = 12))",
                "  0x00002000..0x0000200f  data : os.c::OsIdle (Data, os.o (segment = SEGMENT_STATE_MACHINE)",
                "  0x00003000..0x0000300f  data : algo.c::AlgoRun (Data, algo.o (segment = SEGMENT_ALGO_STATE_MACHINE)",
            });
            var firmware = new FirmwareInfo();

            Assert.True(new MapParser().ParseFile(file, firmware));

            var function = firmware.GetFunctionInfo("OsMain");
            Assert.Equal(0x1a00u, function.startAddress);
            Assert.Equal(0x1a3fu, function.endAddress);
            Assert.Equal(12, function.stackFrameSize);
            Assert.Equal(new[] { "OsIdle" }, firmware.OsStateMachines);
            Assert.Equal(new[] { "AlgoRun" }, firmware.AlgoStateMachines);
        }

        [Fact]
        public void MissingMapFileIsReported()
        {
            var parser = new MapParser();
            Assert.False(parser.ParseFile(Path.Combine(Path.GetTempPath(), "no_such_firmware.map"), new FirmwareInfo()));
            Assert.Contains("not found", parser.Errors);
        }

        [Fact]
        public void PanicBufferDecodesPanicSection()
        {
            // 2048 words of erased flash; at word 10 a PANIC section (3 header words and the
            // panic id 0x0500, an assert) and then the erased end.
            var words = new ushort[2048];
            for (var i = 0; i < words.Length; i++)
            {
                words[i] = 0xFFFF;
            }
            new ushort[] { 4, 8, 1, 0x0500 }.CopyTo(words, 10);
            var bytes = new byte[words.Length * 2];
            System.Buffer.BlockCopy(words, 0, bytes, 0, bytes.Length);

            var decoder = new PanicBufferDecoder(bytes);

            var panic = Assert.Single(decoder.Panics);
            Assert.Contains("Panic ID: [0500]", panic);
            Assert.Contains("Panic from assert", panic);
            Assert.Contains("Total number of panics: 1", decoder.ToString());
        }
    }
}
