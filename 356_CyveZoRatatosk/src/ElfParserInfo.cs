using System.Collections.Generic;

namespace CyveZo.Ratatosk
{
    /// <summary>
    /// Wrapper for information needed by the ELF-parser.
    /// </summary>
    internal class ElfParserInfo
    {
        /// <summary>
        /// Boolean value indicating whether local variables should be parsed or not.
        /// </summary>
        internal bool IncludeLocal { get; set; }

        /// <summary>
        /// Gets and sets the machine name.
        /// </summary>
        internal string MachineName { get; set; }

        /// <summary>
        /// Gets and sets the String table containing names for the sections with IDs corresponding to the string table IDs.
        /// </summary>
        internal List<Dictionary<uint, string>> StringTable { get; set; }

        /// <summary>
        /// Gets and sets the Memory offsets. Mapped to the PMEM layout ID.
        /// </summary>
        internal List<uint> MemoryOffsets { get; set; }

        /// <summary>
        /// Gets and sets the mapping between the LLCF-MEM-ID and the name of the corresponding memory space.
        /// </summary>
        internal Dictionary<uint, string> MemoryNameTable { get; set; }

        /// <summary>
        /// Gets and sets the Memory blocks.
        /// </summary>
        internal Dictionary<string, List<MemoryBlock>> Memories { get; set; } = new Dictionary<string, List<MemoryBlock>>();

        /// <summary>
        /// Gets and sets the XYSymbols map containing the names of memory spaces containing XYSymbols and their corresponding variable.
        /// </summary>
        internal Dictionary<string, VariableSymbol> XYSymbols { get; set; } = new Dictionary<string, VariableSymbol>();


        /// <summary>
        /// Each of these checks is a plain string comparison against MachineName, so MachineName
        /// must already be set.
        /// </summary>
        internal bool IsC4 => MachineName == ElfHeader.C4MachineName;

        internal bool IsC5OrC6 => MachineName == ElfHeader.C5MachineName || MachineName == ElfHeader.C6MachineName;

        internal bool IsC6 => MachineName == ElfHeader.C6MachineName;

        internal bool IsC7 => MachineName == ElfHeader.C7MachineName;

        internal bool IsC6OrC7 => MachineName == ElfHeader.C6MachineName || MachineName == ElfHeader.C7MachineName;

        /// <summary>
        /// C7 and unknown machines are missing from this list, so they go through the
        /// section-header path in ElfParser.
        /// </summary>
        readonly List<string> _legacyPlatforms = new List<string>{ElfHeader.C3MachineName, ElfHeader.C4MachineName, ElfHeader.C5MachineName, ElfHeader.C6MachineName, ElfHeader.ArmMachineName};

        /// <summary>
        /// A null MachineName is not in the list, so it counts as non-legacy.
        /// </summary>
        internal bool IsLegacyPlatform => _legacyPlatforms.Contains(MachineName); 

        // This boundary is the end of the x memory space and the begining of the y memory space in all platforms except c4.
        internal int XYAddressBoundary = 0x30000; 
    }
}
