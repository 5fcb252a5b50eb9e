/*
 * Turns the loaded debug sections into a list of DwarfUnit objects. ParseDwarfData parses the
 * whole .debug_abbrev section once into a single table and decides between 32-bit and 64-bit
 * format from the start of .debug_info. It then calls ParseUnits for .debug_info and, when
 * present, for .debug_types. ParseUnits walks one section unit by unit, reads each unit's length
 * and version itself, and hands the stream to Dwarf3UnitParser or Dwarf4UnitParser for the rest.
 * The format and the abbreviation table found once are used for every unit in both sections.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using CyveZo.Ratatosk.DwarfParser.Dwarf3;
using CyveZo.Ratatosk.DwarfParser.Dwarf4;
using CyveZo.Ratatosk.DwarfParser.Domain;


namespace CyveZo.Ratatosk.DwarfParser
{
    internal class DwarfParser
    {
        //
        //                             .debug_info CU HEADER
        // +--------------+---------------+-----------+---------------+--------------+              +--------------------+
        // |   Unit       |    Short      |    Unit   |    Type       | Bytes of abrv|              |     DIE0           |
        // |   Length     |    Version    |    Type   |    Offset     |Ignore, use   |              |                    |
        // |   (x bits)   |    (1 byte)   |  (1 byte) |    (x bits)   | .debug_abrv+ |              |                    |
        // |              |               |           |               | index to find|              | +----------------+ |
        // |              |               |           |               | abrv Table   |              | | Abbreviation   | |
        // +--------------+---------------+-----------+---------------+--------------+              | | Code           | |
        // |                                                                                        | | (ULEB128)      | |
        // |                              Compilation Unit                                          | +----------------+ |
        // |                                                                                        |                    |
        // +-----------------------------------------------------------------------------------------+--------------------+
        //
        //                    Type DIE                                                   Compilation Unit DIE:
        // +--------------------------------------------+                   +---------------------+---------------+---------------------+---------------------+
        // |                  Abbreviation              |   +--->           |   DW_AT_producer    | DW_FORM_strp  | DW_AT_language      | DW_FORM_data2       |
        // +--------------------------------------------+   |   +----------->  +---------------------+---------------+---------------------+---------------------+
        // | Code | Name            |has_child|has_arg  |  X    |   (table)   |   DW_AT_language    | DW_FORM_data2 | DW_AT_name          | DW_FORM_strp        |
        // +------+-----------------+---------+---------+  |    |   of <Att>  |   DW_AT_name        | DW_FORM_strp  +---------------------+---------------------+
        // |  1   | DW_TAG_structure|   Y     |    Y    | -+    |    <Form>+  +--------+------------+---------------+-----------------------------------------------+
        // +------+-----------------+---------+---------+ I     +->|Structure |DW_AT_name       | DW_FORM_strp  |                 Byte offset to the               |
        // |  2   | DW_TAG_variable |   N     |    N    |         |Type DIE  |DW_AT_type       |DW_FORM_ref4   |(end pos of       	   struct bar in     |
        // +------+-----------------+---------+---------+         |          |DW_AT_byte_size  | DW_FORM_data2 | string table)	 .debug_str section )                     
        // |  3   | DW_TAG_base_type|   N     |    Y    |         |          +--------+-----------------------------------------------+
        // +------+-----------------+---------+---------+         |          |m1      |DW_AT_name       | DW_FORM_strp  |        +--------------------+
        // |  4   | DW_TAG_point    |   N     |    Y    |         |          |        |DW_AT_type       | DW_FORM_ref4  |        |      DIE1          |
        // +------+-----------------+---------+---------+         |          |Member 1|DW_AT_data_member|DW_FORM_block2 | ref   </i>| +----------------+ |
        // |  5   | DW_TAG_reference|   N     |    Y    |         |          |        |_location        |               |        | | Abbreviation   | |
        // +------+-----------------+---------+---------+         |          +--------+-----------------------------------------------+        | | Code           | |
        // |  6   | DW_TAG_structure|   Y     |    Y    |         |          |m2      |DW_AT_name       | DW_FORM_strp  |        | +----------------+ |
        // +------+-----------------+---------+---------+         |          |        | ...             |               |        |                    |
        // |  7   | DW_TAG_member   |   N     |    Y    |---------+          +--------+-----------------------------------------------+        | +----------------+ |
        // +------+-----------------+---------+---------+                             | 00             	 end of DIE list         |        | |   DW_AT_name   | |
        // |  8   | 0               |   0     |    0    |                             +----------------------------------------------+        | |   DW_FORM_strp | |
        // +------+-----------------+---------+---------+                             | ...             	 further DIEs            |        | |   offset_to    | |
        // ...                                                                                                                                       | | DW_AT_type DIE1| |
        // ...                                                                                                                                       | +----------------+ |
        // ...                                                                                                                                       |                    |
        // ...                                                                                                                  		       | +----------------+ |
        // ...                                                                                                                  		       | |   DW_AT_type   | |
        //                                                                                                                  		       | |   DW_FORM_ref4 | |
        // <Att>    <Form>    <Value>    <Meaning>                                                                          		       | +----------------+ |
        //  Name     strp                Offset into .debug_str section of the char string: name                           		       |                    |
        //  Type     ref4                Ref offset of Type's type DIE                                                      		       +--------------------+
        //  DW_DATA2 data2               Data value of 2 bytes (here, the size)
        // <i>   e.g data_member_location = 00 08 OR OF 0008 : DW_OP_plus_uconst: 8 	The value found at the memory location obtained by adding 8 to the address
        //                                                                        of the base of the current structure.
        //                                                                        In this case, the data member within the structure.

        public static IEnumerable<DwarfUnit> ParseDwarfData(DebugData debugData)
        {
            // Requires an Abbrev section and an Info section of at least 4 bytes, because the
            // dictionary indexers and GetDwarfFormat throw when either is missing.
            var units = new List<DwarfUnit>();
            // ToArray copies the section bytes, so the MemoryStream reads from its own array and
            // not from the array held in Data.
            using (var abbreviationStream = new MemoryStream(debugData.Data[DebugData.Section.Abbrev].ToArray()))
            {
                // The table built from the whole section is passed to every unit in both sections.
                var abbreviationTable = AbbreviationParser.ParseAbbreviationTable(abbreviationStream).ToArray();
                var dwarfFormat = GetDwarfFormat(debugData);

                if (debugData.Data.ContainsKey(DebugData.Section.Info))
                {
                    // Compile units come first in the result, followed by type units.
                    units.AddRange(ParseUnits(dwarfFormat, abbreviationTable, debugData, false));
                }

                if (debugData.Data.ContainsKey(DebugData.Section.Types))
                {
                    units.AddRange(ParseUnits(dwarfFormat, abbreviationTable, debugData, true));
                }

                return units;
            }
        }

        /// <summary>
        /// Reads units back to back until the section's bytes run out. Each pass reads the initial
        /// length and the two-byte version itself, then counts on the chosen unit parser to leave
        /// the stream at the start of the next unit, because the next pass takes its start offset
        /// from the stream position.
        /// </summary>
        private static List<DwarfUnit> ParseUnits(DwarfFormat dwarfFormat, Abbreviation[] abbreviationTable, DebugData debugData, bool isType = false)
        {
            var units = new List<DwarfUnit>();
            var lengthSize = dwarfFormat == DwarfFormat.DWARF_32_BIT ? 4 : 8;
            // In 64-bit format each unit begins with a 4-byte 0xFFFFFFFF escape before its 8-byte
            // length, and the escape is skipped without being read. For a 64-bit unit at offset 0,
            // the length comes from bytes 4 to 11 and the version from bytes 12 and 13.
            var escapeSize = dwarfFormat == DwarfFormat.DWARF_32_BIT ? 0 : 4;
            var section = isType ? DebugData.Section.Types : DebugData.Section.Info;

            using (var stream = new MemoryStream(debugData.Data[section].ToArray()))
            {
                while (stream.Position < stream.Length)
                {
                    // The start offset is taken before the escape is skipped, so it points at the
                    // first byte of the unit.
                    var unitStartOffset = stream.Position;
                    stream.Position += escapeSize;

                    var buffer = new byte[lengthSize];
                    stream.Read(buffer, 0, lengthSize);
                    var unitLength = lengthSize == 4 ? BitConverter.ToUInt32(buffer, 0) : BitConverter.ToUInt64(buffer, 0);

                    stream.Read(buffer, 0, 2);
                    var version = BitConverter.ToUInt16(buffer, 0);

                    // A version outside 1 to 5 has no entry and raises KeyNotFoundException here;
                    // any mapped value other than V4 reaches the default branch and raises
                    // NotImplementedException.
                    var specificationVersion = DebugData.SectionToSpecMap[section][version];
                    switch (specificationVersion)
                    {
                        // A version 4 unit from .debug_info goes to the v3 compile-unit parser,
                        // because v3 and v4 compile-unit headers have the same fields after the
                        // version. A version 4 unit from .debug_types goes to the type-unit
                        // parser.
                        case DwarfSpecificationVersion.V4:
                            if (isType)
                            {
                                units.Add(Dwarf4UnitParser.ParseType(stream, dwarfFormat, abbreviationTable, unitStartOffset, unitLength, debugData));
                            }
                            else
                            {
                                units.Add(Dwarf3UnitParser.Parse(stream, dwarfFormat, abbreviationTable, unitStartOffset, unitLength, debugData));
                            }
                            break;
                        default:
                            throw new NotImplementedException($"DWARF data for specification version {specificationVersion} not currently supported.");
                    }
                }

                return units;
            }
        }

        /// <summary>
        /// Decides the format from the first four bytes of .debug_info only: 0xFFFFFFFF is the
        /// 64-bit escape, and any other value means 32-bit. BitConverter throws if the section
        /// holds fewer than 4 bytes.
        /// </summary>
        private static DwarfFormat GetDwarfFormat(DebugData debugData)
        {
            var dwarfFormat = DwarfFormat.DWARF_32_BIT;
            if (BitConverter.ToUInt32(debugData.Data[DebugData.Section.Info].ToArray(), 0) == 0xFFFFFFFF)
            {
                dwarfFormat = DwarfFormat.DWARF_64_BIT;
            }

            return dwarfFormat;
        }
    }
}
