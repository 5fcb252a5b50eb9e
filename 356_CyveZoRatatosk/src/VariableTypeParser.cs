/*
 * Reads the DWARF debug data in an ELF file's sections and returns, for each variable entry, its
 * name and the name of its type entry. Every entry from all units is first indexed by its Index. A
 * variable's type reference is then resolved relative to its owning unit's Index. Any exception
 * during parsing is logged as a warning and yields an empty array.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using CyveZo.Ratatosk.DwarfParser;
using CyveZo.Ratatosk.DwarfParser.Domain;

namespace CyveZo.Ratatosk
{
    using NLog;

    internal class VariableTypeParser
    {
        private static readonly Logger Logger = LogManager.GetLogger("Ratatosk.Firmware");

        public static (string symbolName, string typeName)[] ParseVariableTypes(Stream stream,
            ElfSectionHeader[] elfSectionHeaders, string filePath)
        {
            try
            {
            var units = DwarfParser.DwarfParser.ParseDwarfData(new DebugData(elfSectionHeaders, stream));

            var dieTable = new Dictionary<ulong, DebuggingInformationEntry>();

            // Use depth-first recursion to populate Dictionary mapping dieId to DebuggingInformationEntry:   
            void TraverseChildren(IEnumerable<DebuggingInformationEntry> dies)
            {
                foreach (var die in dies)
                {
                    // Dictionary.Add throws on a repeated Index. That exception is caught below,
                    // so the whole result becomes empty.
                    dieTable.Add((ulong)die.Index, die);
                    TraverseChildren(die.Children);
                }
            }

            foreach (var unit in units) { TraverseChildren(unit.DebuggingInformationEntries); }

            // The type attribute holds an offset within the unit, so it is added to
            // ParentUnit.Index to form the table key. For example, unit index 0x100 with type 0x2a
            // looks up 0x12a. A missing Name gives a null symbol name, and a type that cannot be
            // resolved gives a null type name.
            var tagTable = (from entry in dieTable.Values
                            where entry.Tag == DW_TAG.Variable
                            select (
                                name: (string)entry.Attributes.FirstOrDefault(a => a.Name == DW_ATT.Name)?.Value,
                                type: (string)(
                                       dieTable.TryGetValue(
                                          (ulong)entry.ParentUnit.Index +
                                          (ulong)(entry.Attributes.FirstOrDefault(a => a.Name == DW_ATT.Type)?.Value ??
                                          0UL), out var t) ? t : null
                                   )?.Attributes.FirstOrDefault(a => a.Name == DW_ATT.Name)?.Value))
                .ToArray();


                return tagTable;
            }
            catch (Exception e)
            {
                Logger.Warn("Failure parsing debug data for " + filePath + ": " + e.Message + Environment.NewLine + e.StackTrace);
                // Callers get an empty array instead of an exception, and the only trace of the
                // failure is the log entry.
                return Array.Empty<(string,string)>();
            }
        }
    }
}
