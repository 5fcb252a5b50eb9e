/*
 * Parses one DWARF compile unit from .debug_info into a DwarfUnit. It reads the rest of the unit
 * header, works out where the unit ends, and then reads the tree of debugging information entries
 * up to that offset. The stream must sit just after the unit's length and version fields, which
 * the caller has already read. Entries are read depth-first by a recursive method that shares one
 * ref counter across levels to cap nesting; Dwarf4UnitParser reuses this method for type units.
 */
using System;
using System.Collections.Generic;
using System.IO;
using CyveZo.Ratatosk.DwarfParser.Domain;


namespace CyveZo.Ratatosk.DwarfParser.Dwarf3
{
    internal class Dwarf3UnitParser
    {
        // This limits the depth of nesting in DebugInformationEntries for unsupported DWARF data (e.g. with invalid terminator byte
        // values). It could be improved by catching more severe parsing problems causing the parser to get lost in the stack.
        protected const int RECURSION_LIMIT = 60; // used to be 20, but default build configuration of newer firmware builds
                                                  // exceed this amount of nested children.

        #region Public methods
        /// <summary>
        /// Parses the binary contents of stream, assuming that it contains a properly formatted Dwarf v3 Compilation Unit.
        /// </summary>
        /// <returns>The representation of the Compilation Unit based on the stream contents.</returns>
        public static DwarfUnit Parse(Stream stream, DwarfFormat dwarfFormat, Abbreviation[] abbreviationTable, long unitStartOffset, ulong unitLength, DebugData debugData)
        {
            return ParseInternal(stream, dwarfFormat, abbreviationTable, unitStartOffset, unitLength, debugData);
        }
        #endregion


        #region Private methods
        private static DwarfUnit ParseInternal(Stream stream, DwarfFormat dwarfFormat, Abbreviation[] abbreviationTable, long unitStartOffset, ulong unitLength, DebugData debugData)
        {
            var compilationUnitHeader = ParseCompilationUnitHeader(stream, dwarfFormat, unitStartOffset, unitLength);
            // The stored length counts only the bytes after the initial length field, so the size
            // of that field is added: 4 bytes in 32-bit format, or 12 in 64-bit format (a 4-byte
            // escape plus an 8-byte length). With LengthBytes 0x20f6, a 32-bit unit at offset 0
            // ends at 0x20fa.
            var unitEndOffset = unitStartOffset + (long)compilationUnitHeader.LengthBytes + (dwarfFormat == DwarfFormat.DWARF_32_BIT ? 4 : 12);
            var unit = new DwarfUnit(unitStartOffset, compilationUnitHeader);
            // Each unit gets a fresh counter, so deep nesting in one unit does not count against
            // the next unit.
            int recursionLimiter = RECURSION_LIMIT; // see definition for explanation.
            var debuggingInformationEntries = ParseDebugInformationEntries(stream, dwarfFormat, unit, abbreviationTable, debugData, unitEndOffset, ref recursionLimiter);
            unit.DebuggingInformationEntries = debuggingInformationEntries;

            return unit;
        }

        /// <summary>
        /// Reads the fields that follow the version: the abbreviation offset, 4 or 8 bytes by
        /// format, and then the one-byte address size, both decoded in host byte order through
        /// BitConverter. The header is built with the constant 4 as its version.
        /// </summary>
        private static CompilationUnitHeader ParseCompilationUnitHeader(Stream stream, DwarfFormat dwarfFormat, long unitStartOffset, ulong unitLength)
        {
            // packed v3 .debug_info header (11 bytes for 32-bit):
            //
            //    contents of section .debug_info:
            //      Compilation Unit @ offset 0x0:
            //         Length:        0x20f6 (32-bit)
            //         Version:       3
            //         Abbrev Offset: 0x45
            //         Pointer Size:  4

            byte[] data8 = new byte[8];
            stream.Read(data8, 0, dwarfFormat == DwarfFormat.DWARF_32_BIT ? 4 : 8);
            var debugAbbrevOffset = dwarfFormat == DwarfFormat.DWARF_32_BIT ? BitConverter.ToUInt32(data8, 0) : BitConverter.ToUInt64(data8, 0);

            stream.Read(data8, 0, 1);
            var addressSize = data8[0];

            return new CompilationUnitHeader(unitStartOffset, unitLength, 4, debugAbbrevOffset, addressSize);

        }

        /// <summary>
        /// Reads one sibling list of entries, and for each entry whose abbreviation has children it
        /// recurses at once, because those children follow their parent directly in the stream. The
        /// list ends when the entry parser returns null or when the stream reaches
        /// nextUnitStartAddress.
        /// </summary>
        protected static IEnumerable<DebuggingInformationEntry> ParseDebugInformationEntries(Stream stream,
                                                                                     DwarfFormat dwarfFormat,
                                                                                     DwarfUnit unit,
                                                                                     Abbreviation[] abbreviationTable,
                                                                                     DebugData debugData,
                                                                                     long nextUnitStartAddress,
                                                                                     ref int recursionLimiter)
        {
            // The counter is shared by ref across the whole recursion. Starting at 60, the top
            // call takes it to 59 and each deeper list takes one more, so the list nested 59
            // levels below the top reaches 0 and throws. It is raised again on return so that
            // siblings do not use up depth.
            recursionLimiter -= 1;
            if (recursionLimiter == 0)
            {
                throw new NotSupportedException($"Unsupported file contains more than {RECURSION_LIMIT} levels of children.");
            }

            var entries = new List<DebuggingInformationEntry>();
            // When there is no .debug_str section, an empty array is passed, so the entry parser
            // is still given a table.
            var dataFound = debugData.Data.TryGetValue(DebugData.Section.Str, out var data);
            var debug_str = dataFound ? data : Array.Empty<byte>();

            (var debuggingInformationEntry, var hasChildren) = DebuggingInformationEntryParser.Parse(stream, dwarfFormat, unit, abbreviationTable, debug_str);
            while (debuggingInformationEntry != null && stream.Position < nextUnitStartAddress)
            {
                IEnumerable<DebuggingInformationEntry> children = Array.Empty<DebuggingInformationEntry>();
                if (hasChildren == DW_CHILDREN.Yes)
                {
                    children = ParseDebugInformationEntries(stream, dwarfFormat, unit, abbreviationTable, debugData, nextUnitStartAddress, ref recursionLimiter);
                }

                debuggingInformationEntry.Children = children;
                entries.Add(debuggingInformationEntry);

                // The next entry is read only while bytes of this unit remain. Otherwise the
                // current entry stays non-null, the position check in the loop condition fails,
                // and the list ends.
                if (stream.Position < nextUnitStartAddress)
                {
                    (debuggingInformationEntry, hasChildren) = DebuggingInformationEntryParser.Parse(stream, dwarfFormat, unit, abbreviationTable, debug_str);
                }
            }

            recursionLimiter += 1;
            return entries;
        }
        #endregion
    }
}
