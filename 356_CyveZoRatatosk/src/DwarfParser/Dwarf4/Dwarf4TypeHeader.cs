/*
 * Extends the compile unit header with the two fields a DWARF v4 type unit carries after the
 * address size: the type signature and the offset of the type's entry within the unit.
 * Dwarf4UnitParser fills it from .debug_types, and every shared field goes unchanged to the base
 * constructor.
 */
using CyveZo.Ratatosk.DwarfParser.Domain;


namespace CyveZo.Ratatosk.DwarfParser.Dwarf4
{
    /// <summary>
    /// Represents the Dwarf v4 Type Unit header.
    /// </summary>
    internal class Dwarf4TypeHeader : CompilationUnitHeader
    {
        /// <summary>
        /// The values are stored as given; TypeOffset is held as a ulong whether it was read from 4
        /// bytes or from 8.
        /// </summary>
        public Dwarf4TypeHeader(long index,
                               ulong unitLength,
                               byte version,
                               ulong debugAbbrevOffset,
                               byte addressSize,
                               ulong typeSignature,
                               ulong typeOffset)
            : base(index, unitLength, version, debugAbbrevOffset, addressSize)
        {
            TypeSignature = typeSignature;
            TypeOffset = typeOffset;
        }

        /// <summary>
        /// A 64-bit unique signature of the type described in this type unit (see Section 7.27).
        /// This may be found the DWARF v5 specification here https://dwarfstd.org/doc/DWARF5.pdf
        /// </summary>
        public ulong TypeSignature { get; }

        /// <summary>
        /// An unsigned 32-bit or 64-bit offset, depending on the DWARF format, that uniquely identifies the type within the type unit whose description is being
        /// referenced. For a type described in the particular type unit which includes this reference,
        /// it is an offset relative to the beginning of the series of header fields before the unit_length field (see Section 7.4) that identifies the chain of type units to
        /// which the type unit belongs (the beginning of the type unit’s header).
        /// </summary>
        public ulong TypeOffset { get; }
    }
}
