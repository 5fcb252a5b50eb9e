/*
 * Represents one parsed debugging information entry: its stream offset, tag, owning unit and
 * decoded attributes. Children starts as an empty array and can be replaced only from inside the
 * assembly.
 */
using System.Collections.Generic;
using System.Linq;

namespace CyveZo.Ratatosk.DwarfParser.Domain
{
    internal class DebuggingInformationEntry
    {
        public DebuggingInformationEntry(long index, DW_TAG tag, DwarfUnit parentUnit, IEnumerable<Attribute> attributes)
        {
            Index = index;
            Tag = tag;
            Attributes = attributes;
            ParentUnit = parentUnit;

            Children = new DebuggingInformationEntry[0];
        }

        public long Index { get; }
        public DW_TAG Tag { get; }
        public IEnumerable<Attribute> Attributes { get; }
        public DwarfUnit ParentUnit { get; }
        public IEnumerable<DebuggingInformationEntry> Children { get; internal set; }

        /// <summary>
        /// Builds a summary with singular or plural words. For example, two attributes and one
        /// child give "{Tag} with 2 attributes and 1 child". Each Count() enumerates its sequence
        /// again.
        /// </summary>
        public override string ToString()
        {
            var attributeCount = Attributes?.Count() ?? 0;
            var attributeString = Attributes == null
                ? string.Empty
                : Attributes.Count() == 1
                    ? string.Empty
                    : "s";

            var childrenCount = Children?.Count() ?? 0;
            var childrenString = Children == null
                ? "children"
                : Children.Count() == 1
                    ? "child"
                    : "children";

            return $"{Tag} with {attributeCount} attribute{attributeString} and {childrenCount} {childrenString}";
        }
    }
}
