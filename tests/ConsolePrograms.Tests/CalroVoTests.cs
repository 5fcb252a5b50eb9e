using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using CyveZo.Ratatosk;
using CyveZo.Ratatosk.NvramLayout;
using Xunit;

namespace ConsolePrograms.Tests
{
    public class CalroVoTests
    {
        // CalroVo runs from its own build output (bin/<configuration>/<framework> as the tests).
        private static readonly string CalroVo = Path.Combine(ProgramRunner.RepositoryRoot, "093_CalroVo",
            Path.GetRelativePath(Path.Combine(ProgramRunner.RepositoryRoot, "tests", "ConsolePrograms.Tests"), AppContext.BaseDirectory),
            "CalroVo.dll");

        private static readonly Dictionary<string, string> NoEnvironment = new Dictionary<string, string>();

        [Fact]
        public void RebootRequestLoadsTheProductsAndLooksForTheChosenInterface()
        {
            var (exitCode, output) = ProgramRunner.Run(CalroVo, "-R -N 1600807777 -S Left -C Speedlink", NoEnvironment);

            Assert.Contains("Supported communication devices available on this machine:", output);
            // No SpeedLink is attached here: the reboot stops at the interface lookup, after the
            // start-up actions have loaded the configuration without a general failure, and the
            // failed reboot exits with GENERAL_ERROR (1000).
            Assert.Contains("'SpeedLink:0'", output);
            Assert.DoesNotContain("General Failure", output);
            Assert.Equal(1000 & 0xFF, exitCode & 0xFF);
        }

        [Fact]
        public void SpeedLinkDetectionThatIdentifiesNoInstrumentEndsAsNothingDetected()
        {
            // A SpeedLink programmer (stand-in) with a blank instrument on its left bus: its memory
            // names no chip, so no detection strategy identifies it.
            var (folder, environment) = SpeedLink(new byte[0x100]);

            var (exitCode, output) = ProgramRunner.Run(CalroVo, "-R -N 1600800001 -S Left -C Speedlink", environment);

            Assert.Contains("Speedlink", output);
            Assert.Contains("Nothing Found", output);
            // Nothing_Detected (1003), after the detection read the instrument on the left bus.
            Assert.Equal(1003 & 0xFF, exitCode & 0xFF);
            Assert.Contains(File.ReadAllLines(Path.Combine(folder, "traffic.log")), line => line.StartsWith("Left ") && line.Contains(" R "));
        }

        [Fact]
        public void SpeedLinkDetectionIdentifiesTheCoyote6StopsItsDspAndReadsItsStorageIdentifier()
        {
            // A Coyote6 on the left bus; its flash holds no storage layout yet.
            var image = Coyote6Image();
            var (folder, environment) = SpeedLink(image);

            var (_, output) = ProgramRunner.Run(CalroVo, "-R -N 1600800001 -S Left -C Speedlink", environment);

            var traffic = File.ReadAllLines(Path.Combine(folder, "traffic.log"));
            // The flash info is read where the flash function pointed, then the message size.
            Assert.Contains("Left 28 R 00 10", traffic);
            Assert.Contains(traffic, line => line.StartsWith("Left 28 R 00 00 00 08 10 00"));
            Assert.Contains("Left 25 R 42 02 40 00", traffic);
            // The DSP is stopped: booted into service mode (0x5311 in the test register), whose
            // boot indicator (0xF1E4) the chip then shows.
            Assert.Contains("Left 28 W 08 11 53", traffic);
            Assert.Contains("Left 28 R E4 F1", traffic);
            // The storage identifier's checksum and Guid are read from the flash (address 8, 9
            // words) through the host command buffer; a blank flash holds none.
            Assert.Contains("Left 25 W 42 23 09 08 00 00", traffic);
            Assert.Contains("The checksum of the Guid read for 'StorageIdentifier' did not match", output);
        }

        // A Coyote6 (version register 0x8C: 11 6D). Its firmware table answers the flash function
        // (14) with the Xram address of its flash info, and the host buffer's message size setting
        // (0x29) with 0x40 words (image layout: stubs/SpeedLinkProgrammer; flash at 0x50000).
        private static byte[] Coyote6Image()
        {
            var image = new byte[0x51000];
            image[0x8C] = 0x11;
            image[0x8D] = 0x6D;
            void Xram(int address, params ushort[] words)
            {
                for (var i = 0; i < words.Length; i++)
                    BitConverter.GetBytes(words[i]).CopyTo(image, 0x10000 + 2 * (address + i));
            }
            Xram(0xFF00 + 14, 0x1000);
            Xram(0xFF00 + 0x29, 0x40);
            Xram(0x1000, 0, 2048, 16, 0x2000, 0x2100, 256, 1, 2, 3, 4);
            return image;
        }

        [Fact]
        public void SpeedLinkDetectionFindsTheSerialInTheCoyote6sProductIdentification()
        {
            // The Coyote6's flash holds a storage identifier and the product identification of the
            // layout it names, as the product's own layout items write them; the layout's rows are
            // in the configuration database CalroVo's settings name (Ratatosk.db beside it: a .db file is SQLite by 354's rule).
            var layoutId = Guid.NewGuid();
            var identification = new ProductIdentificationItem { SerialNumber = "1600800001", DeviceName = "Coyote6.1.0.0.0.0" };
            var image = Coyote6Image();
            foreach (var item in new LayoutItem[] { new StorageIdentifier { LayoutId = layoutId }, identification })
            {
                var block = item.ToMemoryBlock();
                ((byte[])block.Data).CopyTo(image, 0x50000 + block.Address);
            }
            var database = Path.Combine(Path.GetDirectoryName(CalroVo), "Ratatosk.db");
            Configuration.ConnectionString = "Data Source=" + database;
            try
            {
                var productIdentification = Guid.NewGuid();
                var itemId = Guid.NewGuid();
                Table("MetaData", "[Id] UniqueIdentifier, [Type] NVarChar(256), [Assembly] NVarChar(256), [Method] NVarChar(256)",
                    new object[] { Guid.NewGuid(), typeof(LayoutItem).FullName, "CyveZo.Ratatosk.StorageLayout", null },
                    new object[] { productIdentification, typeof(ProductIdentificationItem).FullName, "CyveZo.Ratatosk.StorageLayout", null });
                Table("StorageLayout", "[Id] UniqueIdentifier, [Name] NVarChar(256)", new object[] { layoutId, "Coyote6" });
                Table("LayoutItem", "[Id] UniqueIdentifier, [Name] NVarChar(256), [MetaDataId] UniqueIdentifier, [DisplayName] NVarChar(256), [StartAddress] Int, [MemorySpace] NVarChar(256)",
                    new object[] { itemId, "Product.LayoutItem", productIdentification, "ProductIdentification", identification.StartAddress, "Nvram" });
                Table("StorageLayoutLayoutItem", "[StorageLayoutId] UniqueIdentifier, [LayoutItemId] UniqueIdentifier", new object[] { layoutId, itemId });
                var (_, environment) = SpeedLink(image);

                var (_, output) = ProgramRunner.Run(CalroVo, "-R -N 1600800001 -S Left -C Speedlink", environment);

                // Detection finds the serial in the instrument's product identification.
                Assert.Contains("Match found: 1600800001", output);
            }
            finally
            {
                Configuration.ConnectionString = null;
                Microsoft.Data.Sqlite.SqliteConnection.ClearAllPools();
                File.Delete(database);
            }
        }

        private static void Table(string name, string columns, params object[][] rows)
        {
            SqlDataPopulator.PassThruNonQuery("CREATE TABLE [" + Configuration.FullyQualifyTableName(name) + "] (" + columns + ")");
            using (var connection = RatatoskSqlConnection.Create())
            {
                foreach (var values in rows)
                {
                    var row = SqlDataPopulator.CreateEmptyRow(name, connection);
                    row.ItemArray = values.Select(v => v ?? DBNull.Value).ToArray();
                    SqlDataPopulator.InsertRow(connection, name, row);
                }
            }
        }

        private static (string Folder, Dictionary<string, string> Environment) SpeedLink(byte[] leftImage)
        {
            var folder = ProgramRunner.TempDirectory();
            const string devicePath = @"\\?\usb#vid_0000&pid_0000#speedlink";
            File.WriteAllBytes(Path.Combine(folder, "left.bin"), leftImage);
            File.WriteAllLines(Path.Combine(folder, "speedlink.txt"), new[] { "DevicePath=" + devicePath, "Left=left.bin", "Traffic=traffic.log" });
            return (folder, new Dictionary<string, string>
            {
                ["SETUPAPI_DEVICE_INTERFACES"] = "{cf5f4087-7b40-4c9e-94d9-1a801c56be48}=" + devicePath,
                ["SPEEDLINK_PROGRAMMER"] = Path.Combine(folder, "speedlink.txt"),
            });
        }

        [Fact]
        public void NonNumericSerialIsRefusedWithUsage()
        {
            var (exitCode, output) = ProgramRunner.Run(CalroVo, "-R -N ABC123 -S Left -C Speedlink", NoEnvironment);

            Assert.Contains("The serial number 'ABC123' is not numeric!", output);
            Assert.Contains("Command line Usage:", output);
            // Invalid_Commandline (1001); Linux keeps only the exit code's low byte.
            Assert.Equal(1001 & 0xFF, exitCode & 0xFF);
        }
    }
}
