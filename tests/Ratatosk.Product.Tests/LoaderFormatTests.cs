using System;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using CyveZo.Ratatosk;
using TestSupport;
using Xunit;

namespace Ratatosk.Product.Tests
{
    public class LoaderFormatTests
    {
        // The test ELF with its machine set to C7 and its entry point to 0x123.
        private static Firmware MakeFirmware(ushort machine = 0x1a00)
        {
            var path = TestElf.WriteElf("gain", "level");
            var bytes = File.ReadAllBytes(path);
            BitConverter.GetBytes(machine).CopyTo(bytes, 18);
            BitConverter.GetBytes(0x123).CopyTo(bytes, 24);
            File.WriteAllBytes(path, bytes);
            return new Firmware(path);
        }

        [Theory]
        [InlineData(FirmwareConversion.Stripped, ".strp")]
        [InlineData(FirmwareConversion.Xlf, ".xlf")]
        [InlineData(FirmwareConversion.Clf, ".clf")]
        public void ConvertedFirmwareParsesBackToTheSameFirmware(FirmwareConversion conversion, string extension)
        {
            var elf = MakeFirmware();

            var path = FirmwareConverter.Convert(elf, conversion, new FirmwareCertificate { HsmId = 7, LengthFirmware = 0x2000 });
            var loaded = new Firmware(path);

            Assert.EndsWith(extension, path);
            Assert.Equal(ProcessorType.C7, loaded.ProcessorType);
            Assert.Equal(0x123, loaded.EntryPoint);
            Assert.Equal(elf.ElfVersion, loaded.ElfVersion);
            Assert.Equal(new[] { 0x10, 0x11 }, new[] { loaded.Variables["gain"].Address, loaded.Variables["level"].Address });
            Assert.Equal("Xram", loaded.Variables["level"].MemorySpace.Name);
            Assert.Equal(conversion == FirmwareConversion.Clf ? 0x2000 : (int?)null, (loaded.Certificate as FirmwareCertificate)?.LengthFirmware);
        }

        // A stripped firmware whose memory block holds the given encoded data record.
        private static string StrippedWithBlock(byte[] record)
        {
            var path = FirmwareConverter.Convert(MakeFirmware(), FirmwareConversion.Stripped);
            var xml = XElement.Load(path);
            var blocks = MemoryBlock.Serialize(new[] { MemoryBlock.CreateFromData(new MemorySpace("Xram", 2), 0x10, new short[] { 0x1234, 0x5678 }) });
            if (record != null)
            {
                blocks.Descendants("Data").Single().Value = Convert.ToBase64String(record);
            }

            xml.Element("MemoryBlocks").ReplaceWith(blocks);
            xml.Save(path);
            return path;
        }

        [Fact]
        public void StrippedMemoryBlocksGiveTheVariablesTheirValues()
        {
            var loaded = new Firmware(StrippedWithBlock(null));

            Assert.Equal(0x10, loaded.GetCodeAndData().Single().Address);
            Assert.Equal((short)0x5678, loaded.Variables["level"].Value);
        }

        [Fact]
        public void ConversionsRefuseWhatTheyCannotCarry()
        {
            var elf = MakeFirmware();
            Assert.Throws<ArgumentException>(() => FirmwareConverter.Convert(elf, FirmwareConversion.Clf));
            Assert.Null(elf.Certificate);
            Assert.Throws<FirmwareException>(() => FirmwareConverter.Convert(elf, FirmwareConversion.Stripped, elf.Path));

            var damaged = StrippedWithBlock(new byte[] { 9, 0x34, 0x12 });
            Assert.Throws<CommunicationException>(() => new Firmware(damaged));

            var unknownMachine = FirmwareConverter.Convert(MakeFirmware(machine: 0), FirmwareConversion.Stripped);
            Assert.Throws<FirmwareException>(() => new Firmware(unknownMachine));
        }
    }
}
