namespace CyveZo.Ratatosk.DwarfParser.Domain
{
    /// <summary>
    /// Fields read from the start of a compilation unit.
    /// </summary>
    internal class CompilationUnitHeader
    {
        public CompilationUnitHeader(long index, ulong lengthBytes, byte version, ulong abbreviationTableOffsetBytes, byte addressSizeBytes)
        {
            Index = index;
            LengthBytes = lengthBytes;
            Version = version;
            AbbreviationTableOffsetBytes = abbreviationTableOffsetBytes;
            AddressSizeBytes = addressSizeBytes;
        }

        /// <summary>
        /// Stream position where the unit header starts.
        /// </summary>
        public long Index { get; }

        /// <summary>
        /// The DW_AT_byte_size attribute of the compilation unit represents the size (in bytes) of the total space required to represent the compilation unit, including header and all debugging information entry sections.
        /// </summary>
        public ulong LengthBytes { get; }

        /// <summary>
        /// The value in this field will 3 unless the version of the DWARF format is Version 4.
        /// </summary>
        public byte Version { get; }

        /// <summary>
        /// The debug_abbrev_offset section offset must point to an Abbreviation Table in the debug_abbrev section of the DWARF.
        /// </summary>
        public ulong AbbreviationTableOffsetBytes { get; }

        /// <summary>
        /// The size of an address relative to the processor. For example, a 64-bit architecture should have an value of 8.
        /// </summary>
        public byte AddressSizeBytes { get; }
    }
}
