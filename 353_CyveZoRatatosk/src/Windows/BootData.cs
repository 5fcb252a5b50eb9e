/*
 * Parses the fixed-layout reply of a bootloader into read-only properties. It rejects replies that
 * are too short, that name a controller type other than PIC18, or that report a configuration
 * address other than the expected one. Each offset is derived from an earlier one, so changing one
 * constant shifts every field after it.
 */
namespace CyveZo.Ratatosk.Windows
{
    using System;
    using System.Text;
    using CyveZo.Ratatosk.Communication;


    internal class BootData
    {
        private const int Pic18MicroController = 0x01;
        private const int Pic18With64KFlash = 0xFFF8;
        private const byte ReadBlockSizePosition = 2;
        private const byte BytesPerAddressPosition = 3;
        /// <summary>
        /// The chained offsets work out to: program address 5, program size 9, configuration word
        /// count 13, configuration address 14, configuration size 18, identity 23 and version 25.
        /// Offset 22 is not read.
        /// </summary>
        private const byte PicTypePosition = ReadBlockSizePosition + 2;
        private const byte ProgramAddressPosition = PicTypePosition + 1;
        private const byte ProgramSizePosition = ProgramAddressPosition + 4;
        private const byte ConfigurationWordsPosition = ProgramSizePosition + 4;
        private const byte ConfigAddressPosition = ConfigurationWordsPosition + 1;
        private const byte ConfigSizePosition = ConfigAddressPosition + 4;
        private const byte BootloaderIdPosition = ConfigSizePosition + 5;
        private const byte VersionPosition = BootloaderIdPosition + 2;


        internal BootData(byte[] data)
        {
            // VersionPosition is 25 and the version takes two bytes, so at least 27 bytes are
            // needed.
            if (data.Length < VersionPosition + 2)
            {
                throw new CommunicationException("Too few data to determine boot data.");
            }

            this.ReadBlockSize = data[ReadBlockSizePosition];
            this.BytesPerAddress = data[BytesPerAddressPosition];
            int microcontroller = data[PicTypePosition];
            if (microcontroller != Pic18MicroController)
            {
                throw new CommunicationException("Unknown or unsupported microcontroller '{0}' detected", microcontroller);
            }
            this.ProgramAddress = data.Get32(ProgramAddressPosition);
            this.ProgramSize = data.Get32(ProgramSizePosition);
            this.NoOfConfigWords = data[ConfigurationWordsPosition];
            this.ConfigAddress = data.Get32(ConfigAddressPosition);
            if (this.ConfigAddress != Pic18With64KFlash)
            {
                throw new CommunicationException("Unknown or unsupported flash size detected");
            }

            this.ConfigSize = data.Get32(ConfigSizePosition);
            this.Identity = Encoding.ASCII.GetString(data, BootloaderIdPosition, 2);
            // Each version byte is one ASCII character, so the bytes '1' and '3' give version 1.3.
            // Characters that do not parse as numbers make the Version constructor throw.
            this.Version = new Version(Encoding.ASCII.GetString(data, VersionPosition, 1) + "." + Encoding.ASCII.GetString(data, VersionPosition + 1, 1));
        }

        internal int ReadBlockSize { get; }

        internal int BytesPerAddress { get; }

        internal int ProgramAddress { get; }

        internal int ProgramSize { get; }

        internal int NoOfConfigWords { get; }

        internal int ConfigAddress { get; }

        internal int ConfigSize { get; }

        internal string Identity { get; }

        internal Version Version { get; }
    }
}
