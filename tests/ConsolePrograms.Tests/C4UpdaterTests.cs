using System.Collections.Generic;
using System.IO;
using Xunit;

namespace ConsolePrograms.Tests
{
    public class C4UpdaterTests
    {
        // Register 0x72 sits at offset 44 of the Epson configuration, which starts at flash 0x20.
        private const int Register72Address = 0x20 + 44;

        private static (string Output, byte[] Flash) Update(string firmware)
        {
            var flashFile = Path.Combine(ProgramRunner.TempDirectory(), "flash.bin");
            var result = ProgramRunner.Run("ApolloInterface.dll", "", new Dictionary<string, string>
            {
                ["C4CHARGER_FIRMWARE"] = firmware,
                ["C4CHARGER_SERIAL"] = "3018000042",
                ["C4CHARGER_FLASH"] = flashFile,
            });
            return (result.Output, File.Exists(flashFile) ? File.ReadAllBytes(flashFile) : null);
        }

        [Fact]
        public void ChargerInRangeGetsRegister72RewrittenInFlash()
        {
            var (output, flash) = Update("4.0.0.12");

            Assert.Contains("(SN: 3018000042, FW Version: 4.0.0.12) is being updated", output);
            Assert.Contains("has been successfully updated", output);
            Assert.Equal(new byte[] { 0x08, 0x07 }, new[] { flash[Register72Address], flash[Register72Address + 1] });
            // The rest of the page is written back as it was.
            Assert.Equal("3018000042", System.Text.Encoding.ASCII.GetString(flash, 2, 10));
        }

        [Theory]
        [InlineData("4.0.0.9", "(SN: 3018000042, FW Version: 4.0.0.9) cannot be updated")]
        [InlineData("4.0.0.15", "(SN: 3018000042, FW Version: 4.0.0.15) cannot be updated")]
        [InlineData("", "cannot be detected")]
        public void ChargerOutsideTheRangeOrMissingIsNotTouched(string firmware, string message)
        {
            var (output, flash) = Update(firmware);

            Assert.Contains(message, output);
            Assert.Null(flash);
        }
    }
}
