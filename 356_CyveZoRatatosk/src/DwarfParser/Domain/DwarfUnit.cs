/*
 * Pairs a unit's header with its stream offset. The entry list is null until it is set from within
 * the assembly.
 */
using System.Collections.Generic;

namespace CyveZo.Ratatosk.DwarfParser.Domain
{
    internal class DwarfUnit
    {
        public DwarfUnit(long index, CompilationUnitHeader header)
        {
            Index = index;
            Header = header;
        }

        public long Index { get; }
        public CompilationUnitHeader Header { get; }
        public IEnumerable<DebuggingInformationEntry> DebuggingInformationEntries { get; internal set; }
    }
}
