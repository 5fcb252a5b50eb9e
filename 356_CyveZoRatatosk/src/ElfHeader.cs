using System;
using System.Globalization;
using System.Linq;
using System.Text;

namespace CyveZo.Ratatosk
{
    /// <summary>
    /// Represents an Executable and Linkable Format Header.
    /// </summary>
    /// <seealso href="http://refspecs.linuxfoundation.org/elf/elf.pdf">http://refspecs.linuxfoundation.org/elf/elf.pdf</seealso>
    internal class ElfHeader
    {
        /// <summary>
        /// C3 has no machine id below, so MachineName never returns this; it is only used in the
        /// legacy-platform list.
        /// </summary>
        internal const string C3MachineName = "C3";
        internal const string C4MachineName = "C4";
        internal const string C5MachineName = "C5";
        internal const string C6MachineName = "C6";
        internal const string C7MachineName = "C7";
        internal const string ArmMachineName = "Arm";

        private const ushort Coyote4MachineId = 0x1700;
        private const ushort Coyote5MachineId = 0x1800;
        private const ushort Coyote6MachineId = 0x1900;
        /// <summary>
        /// The C7 constant breaks the Coyote naming of the others, but it is matched the same way
        /// in MachineName.
        /// </summary>
        private const ushort C7MachineId = 0x1a00; // Coyote7
        private const ushort BtleRadioMachineId = 0x28; // Arm architecture.

        /// <summary>
        /// The identification block always takes the first 16 bytes, so the typed header fields
        /// start at this offset.
        /// </summary>
        private const byte EI_NIDENT = 16;

        /// <summary>
        /// Contains e_ident
        /// </summary>
        /// <remarks>The ELF Identification (e_ident).</remarks>
        internal ElfIdentification e_ident = new ElfIdentification();

        /// <summary>
        /// Type of file - Should be ET_REL
        /// </summary>
        internal ushort e_type;

        /// <summary>
        /// specifies the required architecture for an individual file
        /// </summary>
        internal ushort e_machine;

        /// <summary>
        /// version of file (should be EV_CURRENT)
        /// </summary>
        internal uint e_version;

        /// <summary>
        /// virtual address to which the system first transfers control, used to delegate dynamic linking.
        /// </summary>
        internal uint e_entry;

        /// <summary>
        /// holds the program header tables file offset in bytes.
        /// </summary>
        internal uint e_phoff;

        /// <summary>
        /// holds the sectuib header tables file offset in bytes.
        /// </summary>
        internal uint e_shoff;

        /// <summary>
        /// processor-specific flags associated with the file.
        /// </summary>
        internal uint e_flags;

        /// <summary>
        /// holds the size, in bytes, of the ELF header.
        /// </summary>
        internal ushort e_ehsize;

        /// <summary>
        /// holds the size in bytes of one entry in the program header table, all entries are the same size
        /// </summary>
        internal ushort e_phentsize;

        /// <summary>
        /// holds the number of entries in the program header table, value of zeri indicated second table for unit dsp (see unit arch ref manual pg. 19).
        /// </summary>
        internal ushort e_phnum;

        /// <summary>
        /// holds the size in bytes of ine entry in the section header table, all entries are teh same size.
        /// </summary>
        internal ushort e_shentsize;

        /// <summary>
        /// indicates the number of entries in the sectyion header table, value of zeri indicated second table for unit dsp (see unit arch ref manual pg. 19)
        /// </summary>
        internal ushort e_shnum;

        /// <summary>
        /// indicates the index in the section header tavle files the section name string table.
        /// </summary>
        internal ushort e_shstrndx;

        /// <summary>
        /// Gets the machine name corresponding to <see cref="e_machine"/>.
        /// </summary>
        internal string MachineName
        {
            get
            {
                // Any id not listed, including C3, maps to the unknown-machine text. ElfParserInfo
                // then treats the file as non-legacy, and EntryPoint divides by 4.
                switch (e_machine)
                {
                    case Coyote4MachineId:
                        return C4MachineName;
                    case Coyote5MachineId:
                        return C5MachineName;
                    case Coyote6MachineId:
                        return C6MachineName;
                    case C7MachineId:
                        return C7MachineName;
                    case BtleRadioMachineId:
                        return ArmMachineName;
                    default:
                        return Properties.Resources.UnknownMachine;
                }
            }
        }

        /// <summary>
        /// Read the ELF Header.
        /// </summary>
        /// <param name="r"><see cref="EndianBinaryReader"/> of the opened file.</param>
        internal void Read(EndianBinaryReader r)
        {
            // Read inital ELF identification header.
            e_ident.Read(r);

            // set position before reading endian.
            r.BaseStream.Position = EI_NIDENT;

            // Read the data endian.
            r.IsBigEndian = e_ident.Data == EIData.ELFDATA2MSB;

            // Read the remainder of the ELF file.
            e_type = r.ReadUInt16();
            // These fields follow the 32-bit ELF header order and width. Each read moves the
            // stream forward, so reordering or resizing one shifts every later field.
            e_machine = r.ReadUInt16();
            e_version = r.ReadUInt32();
            e_entry = r.ReadUInt32();
            e_phoff = r.ReadUInt32();
            e_shoff = r.ReadUInt32();
            e_flags = r.ReadUInt32();
            e_ehsize = r.ReadUInt16();
            e_phentsize = r.ReadUInt16();
            e_phnum = r.ReadUInt16();
            e_shentsize = r.ReadUInt16();
            e_shnum = r.ReadUInt16();
            e_shstrndx = r.ReadUInt16();
        }

        /// <summary>
        /// String representation of this instance.
        /// </summary>
        /// <returns>A string represendation of this instance.</returns>
        public string ToString()
        {
            var stringBuilder = new StringBuilder();

            // The object's base ToString gives the type name as the first line.
            stringBuilder.AppendLine(base.ToString());
            stringBuilder.AppendLine(string.Format(CultureInfo.InvariantCulture, "e_ident = {0}", e_ident));
            stringBuilder.AppendLine(string.Format(CultureInfo.InvariantCulture, " e_type = 0x{0:x4}", e_type));
            stringBuilder.AppendLine(string.Format(CultureInfo.InvariantCulture, " e_machine = 0x{0:x4}", e_machine));
            stringBuilder.AppendLine(string.Format(CultureInfo.InvariantCulture, " e_version = 0x{0:x8}", e_version));
            stringBuilder.AppendLine(string.Format(CultureInfo.InvariantCulture, " e_entry = 0x{0:x8}", e_entry));
            stringBuilder.AppendLine(string.Format(CultureInfo.InvariantCulture, " e_phoff = 0x{0:x8}", e_phoff));
            stringBuilder.AppendLine(string.Format(CultureInfo.InvariantCulture, " e_shoff = 0x{0:x8}", e_shoff));
            stringBuilder.AppendLine(string.Format(CultureInfo.InvariantCulture, " e_flags = 0x{0:x8}", e_flags));
            stringBuilder.AppendLine(string.Format(CultureInfo.InvariantCulture, " e_ehsize = 0x{0:x8}", e_ehsize));
            stringBuilder.AppendLine(string.Format(CultureInfo.InvariantCulture, " e_phentsize = 0x{0:x8}", e_phentsize));
            stringBuilder.AppendLine(string.Format(CultureInfo.InvariantCulture, " e_phnum = 0x{0:x4}", e_phnum));
            stringBuilder.AppendLine(string.Format(CultureInfo.InvariantCulture, " e_shentsize = 0x{0:x4}", e_shentsize));
            stringBuilder.AppendLine(string.Format(CultureInfo.InvariantCulture, " e_shnum = 0x{0:x4}", e_shnum));
            stringBuilder.AppendLine(string.Format(CultureInfo.InvariantCulture, " e_shstrndx = 0x{0:x4}", e_shstrndx));

            return stringBuilder.ToString();
        }

        /// <summary>
        /// File class.
        /// </summary>
        internal enum EIClass : byte
        {
            /// <summary>
            /// Invalid Class.
            /// </summary>
            ELFCLASSNONE = 0,

            /// <summary>
            /// 32-bit objects.
            /// </summary>
            ELFCLASS32 = 1,

            /// <summary>
            /// 64-bit objects.
            /// </summary>
            ELFCLASS64 = 2
        }

        /// <summary>
        /// Data encoding.
        /// </summary>
        /// <remarks>
        /// Defines the encoding of the data structures within the ELF file.
        /// All fields are unsigned,
        /// MSB is Most Significant Byte,
        /// LSB stands for Iast Significant Byte.
        /// </remarks>
        internal enum EIData : byte
        {
            /// <summary>
            /// Invalid data encoding.
            /// </summary>
            ELFDATANONE = 0,

            /// <summary>
            /// LSB
            /// </summary>
            ELFDATA2LSB = 1,

            /// <summary>
            /// MSB
            /// </summary>
            ELFDATA2MSB = 2
        }

        /// <summary>
        /// File version. Defines the version of the objext file format.
        /// </summary>
        internal enum EIVersion : byte
        {
            /// <summary>
            /// Invalid version.
            /// </summary>
            EV_NONE = 0,

            /// <summary>
            /// Current version.
            /// </summary>
            EV_CURRENT = 1
        }

        /// <summary>
        /// ELF Identification.
        /// </summary>
        internal class ElfIdentification
        {
            /// <summary>
            /// 4-byte Character Array [ &0x7f 'E' 'L' 'F' ].
            /// </summary>
            internal char[] EI_MAGIC = new char[4];

            /// <summary>
            /// Only ELFCLASS32 gets past Read, since every offset field is read as 32 bits.
            /// </summary>
            internal EIClass Class;

            /// <summary>
            /// Read selects the reader's byte order from this value, so only LSB or MSB is
            /// accepted.
            /// </summary>
            internal EIData Data;

            /// <summary>
            /// Read rejects only zero; any non-zero version is accepted, not just EV_CURRENT.
            /// </summary>
            internal EIVersion Version;

            /// <summary>
            /// Valid ELF files.
            /// </summary>
            private static readonly char[] ELFID = { (char) 0x7f, 'E', 'L', 'F' };

            /// <summary>
            /// Read the ELF Header into context.
            /// </summary>
            /// <param name="r"><see cref="EndianBinaryReader"/> of the file.</param>
            /// <exception cref="ElfException">An invalid ELF header instance of the fields <see cref="EI_MAGIC"/>, <see cref="Class"/>, <see cref="Data"/>, <see cref="Version"/>.</exception>
            internal void Read(EndianBinaryReader r)
            {
                // The identification bytes are single bytes, so byte order does not matter here.
                // Resetting it keeps a reader reused from an earlier big-endian file from carrying
                // that setting over.
                r.IsBigEndian = false;

                // The magic must be at the very start of the file, whatever position the caller
                // left.
                r.BaseStream.Position = 0;
                EI_MAGIC = r.ReadChars(4);
                // ReadChars can return fewer than 4 chars at end of stream, so the length is
                // checked before indexing.
                if (EI_MAGIC.Length != ELFID.Length
                    || ELFID.Where((t, i) => EI_MAGIC[i] != t).Any())
                {
                    throw new ElfException(Properties.Resources.InvalidElfIdentification);
                }

                // Class, Data and Version are read in a fixed order straight after the magic; each
                // read consumes exactly one byte.
                Class = (EIClass) r.ReadByte();
                if (Class != EIClass.ELFCLASS32)
                {
                    throw new ElfException(string.Format(CultureInfo.CurrentCulture, Properties.Resources.InvalidValue, Class, typeof(EIClass).FullName, EIClass.ELFCLASS32));
                }

                Data = (EIData) r.ReadByte();
                if (Data != EIData.ELFDATA2LSB && Data != EIData.ELFDATA2MSB)
                {
                    throw new ElfException(string.Format(CultureInfo.CurrentCulture, Properties.Resources.InvalidValue, Data, typeof(EIData).FullName, "EIData.ELFDATA2LSB or EIData.ELFDATA2MSB"));
                }

                Version = (EIVersion) r.ReadByte();
                // Zero is EV_NONE. The message shows both the enum name and the raw byte, because
                // values above EV_CURRENT have no name.
                if (Version == 0)
                {
                    throw new ElfException(string.Format(CultureInfo.CurrentCulture, Properties.Resources.InvalidValue, Version + "(0x" + (byte) Version + ")", typeof(EIVersion).FullName, "Expected version greated than 0x00"));
                }
            }

            /// <summary>
            /// String representation of this instance.
            /// </summary>
            /// <returns>A string represendation of this instance.</returns>
            public string ToString()
            {
                var stringBuilder = new StringBuilder();

                stringBuilder.AppendLine();
                stringBuilder.AppendLine("\tEI_MAGIC = " + new string(EI_MAGIC));
                stringBuilder.AppendLine($"\tClass = {Class} (0x{(byte) Class:x2})");
                stringBuilder.AppendLine($"\tData = {Data} (0x{(byte) Data:x2})");
                stringBuilder.AppendLine($"\tVersion = {Version} (0x{(byte) Version:x2})");

                return stringBuilder.ToString();
            }
        }
    }
}
