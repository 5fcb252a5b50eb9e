using System;
using System.Collections.Generic;
using System.Linq;

namespace CyveZo.Ratatosk
{
    /// <summary>
    /// Represents a SectionHeader: its fields, its string table and its symbols.
    /// </summary>
    internal class ElfSectionHeader : ElfHeaderBase
    {
        private const uint SHT_PROGBITS = 1;
        private const uint SHT_SYMTAB = 2;
        private const uint SHT_STRTAB = 3;
        private const int STT_OBJECT = 1;
        private const int STT_FUNC = 2;
        private const int STB_LOCAL = 0;
        private const int SymbolEntrySize = 16;

        internal uint sh_name;
        internal uint sh_type;
        internal uint sh_flags;
        internal uint sh_addr;
        internal uint sh_offset;
        internal uint sh_size;
        internal uint sh_link;
        internal uint sh_info;
        internal uint sh_addralign;
        internal uint sh_entsize;

        /// <summary>
        /// The section name, looked up in the section name string table.
        /// </summary>
        internal string sh_displayname = string.Empty;

        private readonly List<FunctionSymbol> _functions = new List<FunctionSymbol>();

        private readonly List<VariableSymbol> _variables = new List<VariableSymbol>();

        /// <summary>
        /// True if the section holds data of the program (code or initialised data).
        /// </summary>
        internal bool ContainsProgramData => sh_type == SHT_PROGBITS;

        public ElfSectionHeader(long offsetAddress, int index)
        {
            OffsetAddress = offsetAddress;
            Index = index;
        }

        /// <summary>
        /// Reads the section header entry. A string table section also adds its strings to
        /// <see cref="ElfParserInfo.StringTable"/>, at the index of this section.
        /// </summary>
        internal override void Read(EndianBinaryReader r, ElfParserInfo info)
        {
            base.Read(r, info);

            sh_name = r.ReadUInt32();
            sh_type = r.ReadUInt32();
            sh_flags = r.ReadUInt32();
            sh_addr = r.ReadUInt32();
            sh_offset = r.ReadUInt32();
            sh_size = r.ReadUInt32();
            sh_link = r.ReadUInt32();
            sh_info = r.ReadUInt32();
            sh_addralign = r.ReadUInt32();
            sh_entsize = r.ReadUInt32();

            Dictionary<uint, string> strings = null;
            if (sh_type == SHT_STRTAB)
            {
                var position = r.BaseStream.Position;
                strings = CreateIndexedValueMap(ReadStringTable(r, sh_offset, sh_size).Split('\0').ToList());
                r.BaseStream.Position = position;
            }

            info.StringTable.Add(strings);
        }

        /// <summary>
        /// Reads the functions and variables of a symbol table section.
        /// </summary>
        internal void ParseFunctionsAndSymbols(EndianBinaryReader r, ElfParserInfo info, List<ElfSectionHeader> elfSectionHeaders,
            (string symbolName, string typeName)[] variableInfos)
        {
            _functions.Clear();
            _variables.Clear();
            if (sh_type != SHT_SYMTAB)
            {
                return;
            }

            var names = info.StringTable[(int) sh_link];
            var entrySize = sh_entsize == 0 ? SymbolEntrySize : (int) sh_entsize;
            for (long offset = sh_offset; offset + entrySize <= sh_offset + sh_size; offset += entrySize)
            {
                r.BaseStream.Position = offset;
                var st_name = r.ReadUInt32();
                var st_value = r.ReadUInt32();
                var st_size = r.ReadUInt32();
                var st_info = r.ReadByte();
                r.ReadByte();
                var st_shndx = r.ReadUInt16();

                var type = st_info & 0xf;
                var isLocal = st_info >> 4 == STB_LOCAL;
                if ((type != STT_FUNC && type != STT_OBJECT) || (isLocal && !info.IncludeLocal)
                    || st_shndx == 0 || st_shndx >= elfSectionHeaders.Count
                    || names == null || !names.TryGetValue(st_name, out var name) || name.Length == 0)
                {
                    continue;
                }

                var section = elfSectionHeaders[st_shndx];
                if (type == STT_FUNC)
                {
                    _functions.Add(new FunctionSymbol(name, name, (int) st_value, section.sh_displayname) { IsLocal = isLocal });
                    continue;
                }

                var memorySpace = GetMemorySpace(section.sh_displayname);
                var wordSize = memorySpace.WordSize;
                var address = (int) (st_value >= info.XYAddressBoundary && memorySpace.Name.StartsWith("Y", StringComparison.Ordinal)
                    ? st_value - info.XYAddressBoundary
                    : st_value) / wordSize;
                var typeName = variableInfos.FirstOrDefault(v => v.symbolName == name).typeName;
                _variables.Add(new VariableSymbol(name, name, address, memorySpace, Math.Max(1, (int) st_size / wordSize), typeName) { IsLocal = isLocal });
            }
        }

        internal IEnumerable<FunctionSymbol> GetFunctions() => _functions;

        internal IEnumerable<VariableSymbol> GetVariables() => _variables;

        /// <summary>
        /// The memory space of a section, from its title the way program segments take theirs.
        /// </summary>
        private static MemorySpace GetMemorySpace(string sectionName)
        {
            var name = sectionName.ToUpperInvariant();
            if (name.Contains("XMEMW")) return new MemorySpace("Xram24", 3);
            if (name.Contains("YMEMW")) return new MemorySpace("Yram24", 3);
            if (name.Contains("XMEM")) return new MemorySpace("Xram", 2);
            if (name.Contains("YMEM")) return new MemorySpace("Yram", 2);
            if (name.Contains("PMEM")) return new MemorySpace("Pram", 2);
            if (name.Contains("IO")) return new MemorySpace("io", 1);
            return new MemorySpace("Dram", 1);
        }
    }
}
