/*
 * Holds one abbreviation declaration: its code, the DW_TAG it describes, whether entries using it
 * own children, and its attribute specifications in order. It stores the values exactly as passed,
 * and keeps the attribute sequence by reference.
 */
using System.Collections.Generic;


namespace CyveZo.Ratatosk.DwarfParser.Domain
{
    /// <summary>
    /// Represents a single DIE Abbreviation Declaration, i.e. a single line in the table.
    /// </summary>
    internal class Abbreviation
    {
        public Abbreviation(ulong abbreviationCode,
                           DW_TAG tag,
                           DW_CHILDREN hasChildren,
                           IEnumerable<AbbreviationAttribute> attributes)
        {
            AbbreviationCode = abbreviationCode;
            Tag = tag;
            HasChildren = hasChildren;
            Attributes = attributes;
        }

        /// <summary>
        /// Entries in .debug_info carry this code to say which declaration describes their layout.
        /// </summary>
        public ulong AbbreviationCode { get; }

        public DW_TAG Tag { get; }

        public DW_CHILDREN HasChildren { get; }

        public IEnumerable<AbbreviationAttribute> Attributes { get; }
    }
}
