using System.IO;
using System.Linq;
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
        public void AssemblerListingGivesSourceLinesAndReturnAddresses()
        {
            var os = Path.Combine(Path.GetTempPath(), "dooku3_panic_test.as");
            var app = Path.Combine(Path.GetTempPath(), "App_dooku3_panic_test.as");
            File.WriteAllLines(os, new[]
            {
                ".label OsMain",
                ".function_start",
                ".src_ref 0 \"os.c\" 42",
                "  /* 0x1a00 */ call 0x2000",
                ".return_address",
                "  /* 0x1a01 */ nop",
            });
            File.WriteAllLines(app, new[] { ".label AlgoRun", ".function_start", ".src_ref 0 \"algo.c\" 7", "  /* 0x1a00 */ nop" });
            var firmware = new FirmwareInfo();

            Assert.True(new AsmParser().ParseFile(os, firmware));
            Assert.True(new AsmParser().ParseFile(app, firmware));

            Assert.Equal("OsMain():os.c:42", firmware.GetAddressInfoString(0x1a00, 0));
            Assert.Equal("AlgoRun():algo.c:7", firmware.GetAddressInfoString(0x1a00, 1));
            Assert.Equal("OsMain", firmware.returnAddresses[0x1a01]);
            Assert.Equal("Unknown address", firmware.GetAddressInfoString(0x3000, 0));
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

        [Fact]
        public void PanicBufferShorterThan2048WordsDecodes()
        {
            // 1024 words of erased flash with the same PANIC section at word 10.
            var words = Enumerable.Repeat((ushort)0xFFFF, 1024).ToArray();
            new ushort[] { 4, 8, 1, 0x0500 }.CopyTo(words, 10);
            var bytes = new byte[words.Length * 2];
            System.Buffer.BlockCopy(words, 0, bytes, 0, bytes.Length);

            Assert.Contains("Panic ID: [0500]", Assert.Single(new PanicBufferDecoder(bytes).Panics));
        }
    }
}
