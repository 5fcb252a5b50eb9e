using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.IO;
using System.Linq;
using Resources = CyveZo.Ratatosk.Properties.Resources;

namespace CyveZo.Ratatosk
{
    /// <summary>
    /// A parser that parses an Elf file and creates a CMBFile object model.
    /// </summary>
    internal class ElfParser : FirmwareParser
    {
        protected string Filepath;

        readonly ElfParserInfo _info = new ElfParserInfo(); 

        private Version _version;

        private readonly List<ElfProgramHeader> _elfProgramHeaders;

        private readonly List<ElfSectionHeader> _elfSectionHeaders;

        private readonly List<VariableSymbol> _variables;

        private readonly List<FunctionSymbol> _functions;

        private readonly ReadOnlyCollection<VariableSymbol> _readonlyVariables;

        private readonly ReadOnlyCollection<FunctionSymbol> _readonlyFunctions;

        private List<CodeSegment> _codeSegments;

        private int _entryPoint;

        private ElfHeader _elfHeader;

        /// <summary>
        /// Variables in the elf file
        /// </summary>
        public override ReadOnlyCollection<VariableSymbol> Variables => _readonlyVariables;

        /// <summary>
        /// Functions in the elf file
        /// </summary>
        public override ReadOnlyCollection<FunctionSymbol> Functions => _readonlyFunctions;

        /// <summary>
        /// Get the version of the firmware for this ELF.
        /// </summary>
        public override Version ElfVersion
        {
            get
            {
                if (_version == null)
                {
                    // Each byte of e_version is one version part, from high to low. For example,
                    // 0x01020304 gives 1.2.3.4. The result is computed once and cached.
                    _version = new Version(((int) _elfHeader.e_version) >> 24 /*8 Bits*/, (int) (_elfHeader.e_version >> 16) /*8 Bits*/ & 0xff, (int) (_elfHeader.e_version >> 8) /*8 Bits*/ & 0xff, ((int) _elfHeader.e_version) & 0xff /*8 Bits*/);
                }

                return _version;
            }
        }

        /// <summary>
        /// Get information about the code in the firmware.
        /// </summary>
        public override List<CodeSegment> CodeSegments => _codeSegments;

        /// <summary>
        /// Machine Name for the platform.
        /// </summary>
        public override string MachineName => _info.MachineName;

        /// <summary>
        /// Converts the raw e_entry into a device word address, and the conversion depends on the
        /// platform.
        /// </summary>
        public override int EntryPoint
        {
            get
            {
                switch (_info.MachineName)
                {
                    case ElfHeader.ArmMachineName:
                        // The Arm Code skips every other word so the entry point needs to be even.
                        return _entryPoint / 2 * 2;
                    case ElfHeader.C6MachineName:
                    case ElfHeader.C7MachineName:
                        return _entryPoint;
                    default:
                        // The remaining platforms address 4-byte words. For example, 0x100 gives
                        // 0x40. Unknown machine names also land here.
                        return _entryPoint / 4;
                }
            }
        } 

        /// <summary>
        /// Constructs a <see cref="ElfParser"/> instance.
        /// </summary>
        /// <param name="stream">Binary file stream of the elf file.</param>
        /// <param name="filepath">Filepath to the elf file.</param>
        /// <param name="isLocalVariablesEnabled">Activate or deactivate local variables while parsing the elf.</param>
        /// <exception cref="ElfException">File is not in correct ELF format.</exception>
        internal ElfParser(Stream stream, string filepath, bool isLocalVariablesEnabled)
            : this(filepath, isLocalVariablesEnabled)
        {
            Parse(stream);
        }

        protected ElfParser()
        {
            // These are the file extensions this parser accepts.
            Extensions = new[] {".elf", ".x", ".axf"};

            _variables = new List<VariableSymbol>();
            _functions = new List<FunctionSymbol>();
            // The read-only wrappers are views over the same lists, so symbols added during Parse
            // show up in Variables and Functions.
            _readonlyVariables = new ReadOnlyCollection<VariableSymbol>(_variables);
            _readonlyFunctions = new ReadOnlyCollection<FunctionSymbol>(_functions);

            _codeSegments = new List<CodeSegment>();

            _elfProgramHeaders = new List<ElfProgramHeader>();
            _elfSectionHeaders = new List<ElfSectionHeader>();
        }

        /// <summary>
        /// Constructs a <see cref="ElfParser"/> instance.
        /// </summary>
        /// <param name="filepath">Filepath to the elf file.</param>
        private ElfParser(string filepath)
            :this()
        {
            Filepath = filepath;
        }

        /// <summary>
        /// Constructs a <see cref="ElfParser"/> instance.
        /// </summary>
        /// <param name="filepath">Filepath to the elf file.</param>
        /// <param name="isLocalVariablesEnabled">Activate or deactivate local variables while parsing the elf.</param>
        private ElfParser(string filepath, bool isLocalVariablesEnabled)
            : this(filepath)
        {
            // This replaces the default ElfParserInfo created by the field initializer, so it must
            // run before Parse uses _info.
            _info = new ElfParserInfo
            {
                IncludeLocal = isLocalVariablesEnabled
            };
        }

        /// <summary>
        /// Perform parsing of the elf file.
        /// </summary>
        /// <param name="fs">Binary file stream of the elf file.</param>
        /// <exception cref="ElfException">File is not in correct ELF format.</exception>
        protected void Parse(Stream fs)
        {
            using (var r = new EndianBinaryReader(fs))
            {
                try
                {
                    // Read ELF Header
                    _elfHeader = new ElfHeader();
                    // The header sets the reader's byte order. Every later read depends on it, so
                    // the header must be read first.
                    _elfHeader.Read(r);

                    _info.MachineName = _elfHeader.MachineName;

                    _entryPoint = (int) _elfHeader.e_entry;

                    // Read Program Header Tables
                    if (_elfHeader.e_phoff != 0 && _elfHeader.e_phnum != 0)
                    {
                        // MemoryOffsets is indexed by program header index in SetMemory and by
                        // slot index in SetUpTables.
                        _info.MemoryOffsets = new List<uint>(new uint[_elfHeader.e_phnum]);
                        for (var idx = 0; idx < _elfHeader.e_phnum; idx++)
                        {
                            // Entry offsets come from the table offset plus index times entry
                            // size, so each Read seeks to its own entry.
                            var elfProgramHeader = new ElfProgramHeader(_elfHeader.e_phoff + (_elfHeader.e_phentsize * idx), idx);
                            _info.MemoryOffsets.Add(0);
                            // Reading a string-table segment fills MemoryNameTable, which
                            // SetMemory needs later.
                            elfProgramHeader.Read(r, _info);
                            _elfProgramHeaders.Add(elfProgramHeader);
                        }
                    }

                    if (_elfHeader.e_shoff != 0 && _elfHeader.e_shnum != 0)
                    {
                        _info.StringTable = new List<Dictionary<uint, string>>(_elfHeader.e_shnum);
                        for (var idx = 0; idx < _elfHeader.e_shnum; idx++)
                        {
                            var elfSectionHeader = new ElfSectionHeader(_elfHeader.e_shoff + (_elfHeader.e_shentsize * idx), idx);
                            elfSectionHeader.Read(r, _info);
                            _elfSectionHeaders.Add(elfSectionHeader);
                        }
                    }

                    // Set the Display name
                    foreach (var elfSectionHeader in _elfSectionHeaders)
                    {
                        // Names are looked up only after all sections are read, because the name
                        // table can follow the sections that refer to it. A name index not present
                        // as a key throws KeyNotFoundException.
                        elfSectionHeader.sh_displayname = _info.StringTable[_elfHeader.e_shstrndx][elfSectionHeader.sh_name];
                    }

                    // Setup the tables we need from the program headers.
                    foreach (var element in _elfProgramHeaders)
                    {
                        // The offset tables must be filled before the memory spaces are assigned,
                        // because both SetMemory methods index MemoryOffsets.
                        element.SetUpTables(r, _info);
                    }

                    // Set the Memory Spaces.
                    foreach (var programHeader in _elfProgramHeaders)
                    {
                        // Legacy platforms take the memory space from the segment name. The others
                        // (C7 and unknown machines) take it from the matching section header.
                        if (_info.IsLegacyPlatform)
                        {
                            programHeader.SetMemory(_elfHeader, _info);
                        }
                        else
                        {
                            programHeader.SetMemoryFromSectionHeaders(_info, _elfSectionHeaders);
                        }
                    }

                    // Code Segments.
                    _codeSegments = new List<CodeSegment>();
                    foreach (var programHeader in _elfProgramHeaders)
                    {
                        // WordSizeInElf is set during memory assignment, so code segments can only
                        // be built after that step.
                        if (programHeader.p_type == ElfProgramType.PT_LOAD
                            && _info.IsLegacyPlatform
                            && programHeader.p_filesz != 0)
                        {
                            var sequence = new CodeSegment(programHeader);
                            sequence.Read(r, _info);
                            // A peripheral segment is still read but is not kept as a code
                            // segment.
                            if (!programHeader.IsPeriph)
                            {
                                _codeSegments.Add(sequence);
                            }
                        }
                        else if (programHeader.p_type == ElfProgramType.PT_LOAD && !_info.IsLegacyPlatform)
                        {
                            var cs = new CodeSegment(programHeader);
                            if (programHeader.p_filesz != 0 && programHeader.WordSizeInElf > 0)
                            {
                                cs.Read(r, _info);
                            }
                            // A segment with no memory space keeps WordSizeInElf at 0 and is
                            // skipped here.
                            if (!programHeader.IsPeriph && programHeader.WordSizeInElf > 0)
                            {
                                _codeSegments.Add(cs);
                            }
                        }
                    }

                    // At this point we have all info we need to define the memory spaces.
                    // Define the memory.
                    var variableInfos = VariableTypeParser.ParseVariableTypes(fs, _elfSectionHeaders.ToArray(), Filepath);

                    // Program memory is left out of the memory blocks, and segments with no memory
                    // space assigned are skipped.
                    foreach (var memProgramHeader in _elfProgramHeaders.Where(h => h.MemorySpace != null && h.MemorySpace.Name != "Pram"))
                    {
                        var memory = memProgramHeader.ReadMemoryBlock(r, _info);
                        // Memory blocks are grouped by memory space name. Several segments can add
                        // blocks to the same space.
                        if (!_info.Memories.ContainsKey(memProgramHeader.MemorySpace.Name))
                        {
                            _info.Memories.Add(memProgramHeader.MemorySpace.Name, new List<MemoryBlock>());
                        }

                        _info.Memories[memProgramHeader.MemorySpace.Name].Add(memory);
                    }

                    // Variables.
                    foreach (var elfSectionHeader in _elfSectionHeaders)
                    {
                        elfSectionHeader.ParseFunctionsAndSymbols(r, _info, _elfSectionHeaders, variableInfos);
                        _functions.AddRange(elfSectionHeader.GetFunctions());
                        // Variables in the io space are not exposed.
                        _variables.AddRange(elfSectionHeader.GetVariables().Where(x => x.MemorySpace.Name != "io"));
                    }
                }
                catch(Exception e) when (!(e is ElfException))
                {
                    throw new ElfException(
                        string.Format(CultureInfo.InvariantCulture, Resources.FailedLoad, Filepath), e);
                }
                finally
                {
                    // This closes the caller's stream as well, so the stream cannot be reused
                    // after Parse.
                    r.Close();
                }
            }
        }
    }
}
