/*
 * Parses one DWARF v4 type unit from .debug_types. It reads the type-unit header, computes the
 * unit's end offset the same way as for compile units, and then reads the entries with the
 * inherited ParseDebugInformationEntries and a fresh recursion counter. As with compile units, the
 * stream must sit just after the unit's length and version fields.
 */
using CyveZo.Ratatosk.DwarfParser.Domain;
using CyveZo.Ratatosk.DwarfParser.Dwarf3;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;


namespace CyveZo.Ratatosk.DwarfParser.Dwarf4
{
    internal class Dwarf4UnitParser : Dwarf3UnitParser
    {
        #region Public methods

        /// <summary>
        /// Parses the binary contents of stream, assuming that it contains a properly formatted Dwarf v4 Type Unit.
        /// </summary>
        /// <returns>The representation of the Type Unit based on the stream contents.</returns>
        public static DwarfUnit ParseType(Stream stream, DwarfFormat dwarfFormat, IEnumerable<Abbreviation> abbreviationTable, long unitStartOffset, ulong unitLength, DebugData debugData)
        {
            // The abbreviation sequence is turned into an array, the form the shared entry parser
            // takes.
            return ParseTypeInternal(stream, dwarfFormat, abbreviationTable.ToArray(), unitStartOffset, unitLength, debugData);
        }
        #endregion

        #region Private methods

        private static DwarfUnit ParseTypeInternal(Stream stream, DwarfFormat dwarfFormat, Abbreviation[] abbreviationTable, long unitStartOffset, ulong unitLength, DebugData debugData)
        {
            var compilationUnitHeader = ParseTypeHeader(stream, dwarfFormat, unitStartOffset, unitLength);
            var unitEndOffset = unitStartOffset + (long)compilationUnitHeader.LengthBytes + (dwarfFormat == DwarfFormat.DWARF_32_BIT ? 4 : 12);
            var unit = new DwarfUnit(unitStartOffset, compilationUnitHeader);
            var recursionLimiter = RECURSION_LIMIT;
            
            var debuggingInformationEntries = ParseDebugInformationEntries(stream, dwarfFormat, unit, abbreviationTable, debugData, unitEndOffset, ref recursionLimiter);
            unit.DebuggingInformationEntries = debuggingInformationEntries;

            return unit;
        }

        /// <summary>
        /// Reads the fields in v4 type-unit order: the abbreviation offset (4 or 8 bytes), the
        /// address size (1 byte), the type signature (8 bytes) and the type offset (4 or 8 bytes).
        /// That is 17 bytes in 32-bit format and 25 bytes in 64-bit format, and the stream is left
        /// at the first entry.
        /// </summary>
        private static Dwarf4TypeHeader ParseTypeHeader(Stream stream, DwarfFormat dwarfFormat, long unitStartOffset, ulong unitLength)
        {
            byte[] data8 = new byte[8];
            stream.Read(data8, 0, dwarfFormat == DwarfFormat.DWARF_32_BIT ? 4 : 8);
            var debugAbbrevOffset = dwarfFormat == DwarfFormat.DWARF_32_BIT ? BitConverter.ToUInt32(data8, 0) : BitConverter.ToUInt64(data8, 0);

            stream.Read(data8, 0, 1);
            var addressSize = data8[0];

            // The signature is 8 bytes in both formats, so it fills the whole buffer.
            stream.Read(data8, 0, 8);
            var typeSignature = BitConverter.ToUInt64(data8, 0);

            stream.Read(data8, 0, dwarfFormat == DwarfFormat.DWARF_32_BIT ? 4 : 8);
            var typeOffset = dwarfFormat == DwarfFormat.DWARF_32_BIT ? BitConverter.ToUInt32(data8, 0) : BitConverter.ToUInt64(data8, 0);

            // As for compile units, the header is given the constant 4 as its version.
            return new Dwarf4TypeHeader(unitStartOffset, unitLength, 4, debugAbbrevOffset, addressSize, typeSignature, typeOffset);
        }
        #endregion
    }
}
