/*
 * Loads the raw bytes of the DWARF debug sections of an ELF image into a dictionary keyed by
 * section kind. It also holds a static table that maps each section's two-byte unit version number
 * to a DwarfSpecificationVersion. The constructor looks up each section by name in the given
 * section headers and copies its bytes out of the stream through ReadRawData, which leaves the
 * stream position where it found it. Sections that are missing, start past the end of the stream
 * or read no bytes are left out, so Data holds only sections with content. DwarfParser then reads
 * units from these arrays and uses SectionToSpecMap to choose a unit parser for each version it
 * meets.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace CyveZo.Ratatosk.DwarfParser
{
    /// <summary>
    /// Built once per ELF image and only read afterwards by the parsers, although the dictionary
    /// and the byte arrays it exposes can still be changed.
    /// </summary>
    internal class DebugData
    {
        /// <summary>
        /// One key per DWARF debug section this class can load; the constructor pairs each key with
        /// an ELF section name, such as Str_offsets with .DEBUG_STR_OFFSETS, and the names are
        /// matched without regard to case.
        /// </summary>
        public enum Section
        {
            Abbrev,
            Addr,
            Aranges,
            Frame,
            Info,
            Line,
            Line_str,
            Loc,
            Loclists,
            Macinfo,
            Macro,
            Names,
            Pubnames,
            Pubtypes,
            Ranges,
            Rnglists,
            Str,
            Str_offsets,
            Sup,
            Types
        }


        /// <summary>
        /// Holds only sections whose read produced at least one byte, so callers should check
        /// ContainsKey or TryGetValue first; indexing an absent section throws
        /// KeyNotFoundException, which is what DwarfParser meets if Abbrev or Info is missing.
        /// </summary>
        public Dictionary<Section, byte[]> Data { get; }

        /// <summary>
        /// Each section is found and read on its own, so the headers are searched once per section
        /// and the stream ends at the position it had on entry. Every key is added at most once, so
        /// Add never meets a duplicate.
        /// </summary>
        public DebugData(ElfSectionHeader[] elfSectionHeaders, Stream stream)
        {
            var sectionData = new Dictionary<Section, byte[]>();

            // The header name is compared case-insensitively, so a header named .debug_abbrev
            // matches this upper-case name; an empty array stands for an absent section and is not
            // stored.
            var debugAbbrev = ReadRawData(elfSectionHeaders, stream, ".DEBUG_ABBREV");
            if (debugAbbrev != null && debugAbbrev.Length > 0)
            {
                sectionData.Add(Section.Abbrev, debugAbbrev);
            }

            var debugAddr = ReadRawData(elfSectionHeaders, stream, ".DEBUG_ADDR");
            if (debugAddr != null && debugAddr.Length > 0)
            {
                sectionData.Add(Section.Addr, debugAddr);
            }

            var debugAranges = ReadRawData(elfSectionHeaders, stream, ".DEBUG_ARANGES");
            if (debugAranges != null && debugAranges.Length > 0)
            {
                sectionData.Add(Section.Aranges, debugAranges);
            }

            var debugFrame = ReadRawData(elfSectionHeaders, stream, ".DEBUG_FRAME");
            if (debugFrame != null && debugFrame.Length > 0)
            {
                sectionData.Add(Section.Frame, debugFrame);
            }

            var debugInfo = ReadRawData(elfSectionHeaders, stream, ".DEBUG_INFO");
            if (debugInfo != null && debugInfo.Length > 0)
            {
                sectionData.Add(Section.Info, debugInfo);
            }

            var debugLine = ReadRawData(elfSectionHeaders, stream, ".DEBUG_LINE");
            if (debugLine != null && debugLine.Length > 0)
            {
                sectionData.Add(Section.Line, debugLine);
            }

            // Line_str and the other underscored keys below keep the underscore that the ELF
            // section name has.
            var debugLineStr = ReadRawData(elfSectionHeaders, stream, ".DEBUG_LINE_STR");
            if (debugLineStr != null && debugLineStr.Length > 0)
            {
                sectionData.Add(Section.Line_str, debugLineStr);
            }

            var debugLoc = ReadRawData(elfSectionHeaders, stream, ".DEBUG_LOC");
            if (debugLoc != null && debugLoc.Length > 0)
            {
                sectionData.Add(Section.Loc, debugLoc);
            }

            var debugLoclists = ReadRawData(elfSectionHeaders, stream, ".DEBUG_LOCLISTS");
            if (debugLoclists != null && debugLoclists.Length > 0)
            {
                sectionData.Add(Section.Loclists, debugLoclists);
            }

            var debugMacinfo = ReadRawData(elfSectionHeaders, stream, ".DEBUG_MACINFO");
            if (debugMacinfo != null && debugMacinfo.Length > 0)
            {
                sectionData.Add(Section.Macinfo, debugMacinfo);
            }

            var debugMacro = ReadRawData(elfSectionHeaders, stream, ".DEBUG_MACRO");
            if (debugMacro != null && debugMacro.Length > 0)
            {
                sectionData.Add(Section.Macro, debugMacro);
            }

            var debugNames = ReadRawData(elfSectionHeaders, stream, ".DEBUG_NAMES");
            if (debugNames != null && debugNames.Length > 0)
            {
                sectionData.Add(Section.Names, debugNames);
            }

            var debugPubnames = ReadRawData(elfSectionHeaders, stream, ".DEBUG_PUBNAMES");
            if (debugPubnames != null && debugPubnames.Length > 0)
            {
                sectionData.Add(Section.Pubnames, debugPubnames);
            }

            var debugPubtypes = ReadRawData(elfSectionHeaders, stream, ".DEBUG_PUBTYPES");
            if (debugPubtypes != null && debugPubtypes.Length > 0)
            {
                sectionData.Add(Section.Pubtypes, debugPubtypes);
            }

            var debugRanges = ReadRawData(elfSectionHeaders, stream, ".DEBUG_RANGES");
            if (debugRanges != null && debugRanges.Length > 0)
            {
                sectionData.Add(Section.Ranges, debugRanges);
            }

            var debugRnglists = ReadRawData(elfSectionHeaders, stream, ".DEBUG_RNGLISTS");
            if (debugRnglists != null && debugRnglists.Length > 0)
            {
                sectionData.Add(Section.Rnglists, debugRnglists);
            }

            var debugStr = ReadRawData(elfSectionHeaders, stream, ".DEBUG_STR");
            if (debugStr != null && debugStr.Length > 0)
            {
                sectionData.Add(Section.Str, debugStr);
            }

            var debugStrOffsets = ReadRawData(elfSectionHeaders, stream, ".DEBUG_STR_OFFSETS");
            if (debugStrOffsets != null && debugStrOffsets.Length > 0)
            {
                sectionData.Add(Section.Str_offsets, debugStrOffsets);
            }

            var debugSup = ReadRawData(elfSectionHeaders, stream, ".DEBUG_SUP");
            if (debugSup != null && debugSup.Length > 0)
            {
                sectionData.Add(Section.Sup, debugSup);
            }

            var debugTypes = ReadRawData(elfSectionHeaders, stream, ".DEBUG_TYPES");
            if (debugTypes != null && debugTypes.Length > 0)
            {
                sectionData.Add(Section.Types, debugTypes);
            }

            // Data is assigned only after every read has finished, so an exception from a read
            // leaves no partly filled instance behind.
            Data = sectionData;
        }

        /// <summary>
        /// Finds the header whose display name matches sectionName and copies that section's bytes
        /// from the stream. A missing header, or an offset at or beyond the end of the stream,
        /// gives an empty array rather than null. The size is clamped to the bytes that remain: a
        /// 100-byte stream with sh_offset 90 and sh_size 20 reads 10 bytes.
        /// </summary>
        private static byte[] ReadRawData(IEnumerable<ElfSectionHeader> elfSectionHeaders, Stream stream, string sectionName)
        {
            // If several headers share the name, FirstOrDefault picks the earliest one in the
            // sequence.
            var header = elfSectionHeaders.FirstOrDefault(sectionHeader => sectionHeader.sh_displayname.Equals(sectionName, StringComparison.InvariantCultureIgnoreCase));
            if (header != null)
            {
                // Length, offset and size are compared as unsigned 64-bit values so that the
                // subtraction in the clamp below is done in one type.
                var streamLength = (ulong)stream.Length;
                var sectionOffset = (ulong)header.sh_offset;
                if (sectionOffset >= streamLength)
                {
                    return Array.Empty<byte>();
                }

                // The check above guarantees sectionOffset is below streamLength, so this
                // subtraction cannot wrap and the size never runs past the end of the stream.
                var sectionSize = Math.Min((ulong)header.sh_size, streamLength - sectionOffset);

                // The caller's position is saved and restored so that repeated calls on one shared
                // stream do not disturb each other or the caller.
                var originalPosition = stream.Position;

                stream.Position = (long)sectionOffset;
                var buffer = new byte[sectionSize];
                var count = stream.Read(buffer, 0, buffer.Length);

                stream.Position = originalPosition;
                // Only a count of zero is treated as no data; any positive count returns the whole
                // buffer.
                return count > 0 ? buffer : Array.Empty<byte>();
            }

            return Array.Empty<byte>();
        }

        /// <summary>
        /// For each section, maps a unit version number from 1 to 5 to the
        /// DwarfSpecificationVersion that DwarfParser.ParseUnits switches on. ParseUnits indexes it
        /// with the two-byte version read from each unit, so a version outside 1 to 5 raises
        /// KeyNotFoundException there. For Info, versions 2 to 5 map to the value of the same
        /// number and 1 maps to V0. For Types only version 4 maps to V4, the one case ParseUnits
        /// hands to the type-unit parser.
        /// </summary>
        public static Dictionary<Section, Dictionary<ushort, DwarfSpecificationVersion>> SectionToSpecMap { get; } = new Dictionary<Section, Dictionary<ushort, DwarfSpecificationVersion>>
        {
            { Section.Abbrev,      new Dictionary<ushort, DwarfSpecificationVersion> { { 0x0001, DwarfSpecificationVersion.V5 }, { 0x0002, DwarfSpecificationVersion.V5 }, { 0x0003, DwarfSpecificationVersion.V5 }, { 0x0004, DwarfSpecificationVersion.V5 }, { 0x0005, DwarfSpecificationVersion.V5 } } },
            { Section.Addr,        new Dictionary<ushort, DwarfSpecificationVersion> { { 0x0001, DwarfSpecificationVersion.V0 }, { 0x0002, DwarfSpecificationVersion.V0 }, { 0x0003, DwarfSpecificationVersion.V0 }, { 0x0004, DwarfSpecificationVersion.V0 }, { 0x0005, DwarfSpecificationVersion.V5 } } },           
            { Section.Aranges,     new Dictionary<ushort, DwarfSpecificationVersion> { { 0x0001, DwarfSpecificationVersion.V2 }, { 0x0002, DwarfSpecificationVersion.V2 }, { 0x0003, DwarfSpecificationVersion.V2 }, { 0x0004, DwarfSpecificationVersion.V2 }, { 0x0005, DwarfSpecificationVersion.V2 } } },
            { Section.Frame,     new Dictionary<ushort, DwarfSpecificationVersion>     { { 0x0001, DwarfSpecificationVersion.V2 }, { 0x0002, DwarfSpecificationVersion.V0 }, { 0x0003, DwarfSpecificationVersion.V3 }, { 0x0004, DwarfSpecificationVersion.V5 }, { 0x0005, DwarfSpecificationVersion.V0 } } },
            { Section.Info,        new Dictionary<ushort, DwarfSpecificationVersion> { { 0x0001, DwarfSpecificationVersion.V0 }, { 0x0002, DwarfSpecificationVersion.V2 }, { 0x0003, DwarfSpecificationVersion.V3 }, { 0x0004, DwarfSpecificationVersion.V4 }, { 0x0005, DwarfSpecificationVersion.V5 } } },
            { Section.Line,        new Dictionary<ushort, DwarfSpecificationVersion> { { 0x0001, DwarfSpecificationVersion.V0 }, { 0x0002, DwarfSpecificationVersion.V2 }, { 0x0003, DwarfSpecificationVersion.V3 }, { 0x0004, DwarfSpecificationVersion.V4 }, { 0x0005, DwarfSpecificationVersion.V5 } } },
            { Section.Line_str,    new Dictionary<ushort, DwarfSpecificationVersion> { { 0x0001, DwarfSpecificationVersion.V5 }, { 0x0002, DwarfSpecificationVersion.V5 }, { 0x0003, DwarfSpecificationVersion.V5 }, { 0x0004, DwarfSpecificationVersion.V5 }, { 0x0005, DwarfSpecificationVersion.V5 } } },
            { Section.Loc,         new Dictionary<ushort, DwarfSpecificationVersion>         { { 0x0001, DwarfSpecificationVersion.V4 }, { 0x0002, DwarfSpecificationVersion.V4 }, { 0x0003, DwarfSpecificationVersion.V4 }, { 0x0004, DwarfSpecificationVersion.V4 }, { 0x0005, DwarfSpecificationVersion.V4 } } },
            { Section.Loclists,    new Dictionary<ushort, DwarfSpecificationVersion>    { { 0x0001, DwarfSpecificationVersion.V0 }, { 0x0002, DwarfSpecificationVersion.V0 }, { 0x0003, DwarfSpecificationVersion.V0 }, { 0x0004, DwarfSpecificationVersion.V0 }, { 0x0005, DwarfSpecificationVersion.V5 } } },          
            { Section.Macinfo,    new Dictionary<ushort, DwarfSpecificationVersion> { { 0x0001, DwarfSpecificationVersion.V4 }, { 0x0002, DwarfSpecificationVersion.V4 }, { 0x0003, DwarfSpecificationVersion.V4 }, { 0x0004, DwarfSpecificationVersion.V4 }, { 0x0005, DwarfSpecificationVersion.V4 } } },
            { Section.Macro,       new Dictionary<ushort, DwarfSpecificationVersion>       { { 0x0001, DwarfSpecificationVersion.V0 }, { 0x0002, DwarfSpecificationVersion.V0 }, { 0x0003, DwarfSpecificationVersion.V0 }, { 0x0004, DwarfSpecificationVersion.V0 }, { 0x0005, DwarfSpecificationVersion.V5 } } },
            { Section.Names,       new Dictionary<ushort, DwarfSpecificationVersion>       { { 0x0001, DwarfSpecificationVersion.V0 }, { 0x0002, DwarfSpecificationVersion.V0 }, { 0x0003, DwarfSpecificationVersion.V0 }, { 0x0004, DwarfSpecificationVersion.V0 }, { 0x0005, DwarfSpecificationVersion.V5 } } },
            { Section.Pubnames,    new Dictionary<ushort, DwarfSpecificationVersion>    { { 0x0001, DwarfSpecificationVersion.V0 }, { 0x0002, DwarfSpecificationVersion.V4 }, { 0x0003, DwarfSpecificationVersion.V0 }, { 0x0004, DwarfSpecificationVersion.V0 }, { 0x0005, DwarfSpecificationVersion.V0 } } },
            { Section.Pubtypes,    new Dictionary<ushort, DwarfSpecificationVersion>    { { 0x0001, DwarfSpecificationVersion.V0 }, { 0x0002, DwarfSpecificationVersion.V4 }, { 0x0003, DwarfSpecificationVersion.V0 }, { 0x0004, DwarfSpecificationVersion.V0 }, { 0x0005, DwarfSpecificationVersion.V0 } } },
            { Section.Ranges,      new Dictionary<ushort, DwarfSpecificationVersion>      { { 0x0001, DwarfSpecificationVersion.V4 }, { 0x0002, DwarfSpecificationVersion.V4 }, { 0x0003, DwarfSpecificationVersion.V4 }, { 0x0004, DwarfSpecificationVersion.V4 }, { 0x0005, DwarfSpecificationVersion.V4 } } },         
            { Section.Rnglists,    new Dictionary<ushort, DwarfSpecificationVersion> { { 0x0001, DwarfSpecificationVersion.V0 }, { 0x0002, DwarfSpecificationVersion.V0 }, { 0x0003, DwarfSpecificationVersion.V0 }, { 0x0004, DwarfSpecificationVersion.V0 }, { 0x0005, DwarfSpecificationVersion.V5 } } },           
            { Section.Str,         new Dictionary<ushort, DwarfSpecificationVersion>         { { 0x0001, DwarfSpecificationVersion.V5 }, { 0x0002, DwarfSpecificationVersion.V5 }, { 0x0003, DwarfSpecificationVersion.V5 }, { 0x0004, DwarfSpecificationVersion.V5 }, { 0x0005, DwarfSpecificationVersion.V5 } } },           
            { Section.Str_offsets, new Dictionary<ushort, DwarfSpecificationVersion> { { 0x0001, DwarfSpecificationVersion.V0 }, { 0x0002, DwarfSpecificationVersion.V0 }, { 0x0003, DwarfSpecificationVersion.V0 }, { 0x0004, DwarfSpecificationVersion.V0 }, { 0x0005, DwarfSpecificationVersion.V5 } } },
            { Section.Sup,         new Dictionary<ushort, DwarfSpecificationVersion>         { { 0x0001, DwarfSpecificationVersion.V0 }, { 0x0002, DwarfSpecificationVersion.V0 }, { 0x0003, DwarfSpecificationVersion.V0 }, { 0x0004, DwarfSpecificationVersion.V0 }, { 0x0005, DwarfSpecificationVersion.V5 } } },
            { Section.Types,       new Dictionary<ushort, DwarfSpecificationVersion>       { { 0x0001, DwarfSpecificationVersion.V0 }, { 0x0002, DwarfSpecificationVersion.V0 }, { 0x0003, DwarfSpecificationVersion.V0 }, { 0x0004, DwarfSpecificationVersion.V4 }, { 0x0005, DwarfSpecificationVersion.V0 } } }
        };
    }
}
