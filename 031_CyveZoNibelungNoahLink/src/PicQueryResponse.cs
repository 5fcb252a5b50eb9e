using System;
using System.Diagnostics.CodeAnalysis;
using System.Text;

namespace CyveZo.Nibelung.NoahLink
{
    /// <summary>
    /// Reply to the bootloader query. Each field sits at a fixed byte offset in the raw reply.
    /// </summary>
    public class PicQueryResponse
    {
        public byte BlockSize { get; private set; }
        public byte BytesPerAddress { get; private set; }

        public byte FirmwareMemType { get; private set; }
        public int PicFirmwareAddress { get; private set; }
        public int PicFirmwareLength { get; private set; }

        public byte ConfigurationMemType { get; private set; }
        public int ConfigurationAddress { get; private set; }
        public int ConfigurationLength { get; private set; }

        public byte EndOfMemoryIndicator { get; private set; }

        public string BootloaderId { get; private set; }
        public Version BootloaderVersion { get; private set; }

        public byte[] RawResponse { get; private set; }

        /// <summary>
        /// Private so that instances come only from Parse.
        /// </summary>
        private PicQueryResponse()
        {
            
        }

        /// <summary>
        /// The 32-bit fields are read with BitConverter, so they follow the host's byte order. The
        /// version bytes are ASCII digits, e.g. '1' and '3' give 1.3. A byte below '0' gives a
        /// negative part, and the Version constructor then throws. RawResponse keeps the caller's
        /// array itself, so later changes to it show through.
        /// </summary>
        public static PicQueryResponse Parse(byte[] buffer)
        {
            if (buffer == null)
                throw new ArgumentNullException(nameof(buffer));

            //As measured with XC8 compiler v1.20,
            //size of 26 bytes are expected
            if (buffer.Length < 27)
                throw new ArgumentException("Invalid query response", nameof(buffer));

            return new PicQueryResponse
            {
                // buffer[0:1] is 0
                
                //Basic programming unit & length information
                BlockSize = buffer[2], //unit size for erase
                BytesPerAddress = buffer[3], // address granularity

                //Firmware memory block - this is where the firmware program is stored.
                FirmwareMemType = buffer[4], //0000=Program memory, 0001=EEPROM.
                PicFirmwareAddress = BitConverter.ToInt32(buffer, 5),
                PicFirmwareLength = BitConverter.ToInt32(buffer, 9),

                //Configuration memory block - this is where the PIC configuration values are stored.
                ConfigurationMemType = buffer[13], //0000=Program memory, 0001=EEPROM.
                ConfigurationAddress = BitConverter.ToInt32(buffer, 14),
                ConfigurationLength = BitConverter.ToInt32(buffer, 18),

                EndOfMemoryIndicator = buffer[22], //FF if more memory descriptors are provided, 00 is last descriptor returned.

                // buffer[23:24] is "Id"
                BootloaderId = Encoding.ASCII.GetString(buffer, 23, 2), // Normally this will be "II"

                // buffer[25:26] is bootloader version
                BootloaderVersion = new Version((buffer[25] - '0'), (buffer[26] - '0')),

                RawResponse = buffer
            };
        }

        [ExcludeFromCodeCoverage]
        public override string ToString()
        {
            return $"BlockSize: {BlockSize}, BytesPerAddress: {BytesPerAddress}, " +
                   $"FirmwareMemType: {FirmwareMemType}, PicFirmwareAddress: {PicFirmwareAddress}, " +
                   $"PicFirmwareLength: {PicFirmwareLength}, ConfigurationMemType: {ConfigurationMemType}, " +
                   $"ConfigurationAddress: {ConfigurationAddress}, ConfigurationLength: {ConfigurationLength}, " +
                   $"EndOfMemoryIndicator: {EndOfMemoryIndicator}, BootloaderId: {BootloaderId}, " +
                   $"BootloaderVersion: {BootloaderVersion}";
        }
    }
}
