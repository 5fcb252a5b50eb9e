/*
 * Combines and loads memory blocks. BuildXyMap keeps the sorted Xram and Yram blocks and adds a
 * 32-bit Xyram block for every range where an Xram block overlaps a Yram block. Each word of such
 * a block pairs the X and Y words at the same address, and Remove serves as its queue step.
 * DeserializeFromE2P builds blocks from the MemoryBlocks section of an e2p XML element.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using JetBrains.Annotations;

namespace CyveZo.Ratatosk
{
    public static class MemoryBlockHelpers
    {
        [PublicAPI]
        public static IEnumerable<MemoryBlock> BuildXyMap(IEnumerable<MemoryBlock> blocksEnumerable)
        {
            var belementsAll = blocksEnumerable.ToList();
            var ret = new List<MemoryBlock>();

            // Blocks are ordered by the name followed by at least four upper-case hex digits of
            // the address, e.g. Xram0010 before Xram0100. Blocks of any space other than Xram and
            // Yram are never added to the result.
            var aggragate = belementsAll.OrderBy(p =>
                                               {
                                                   return p.MemorySpace.Name + p.Address.ToString("X4");
                                               }).ToList();

            var xs = aggragate.Where(b => b.MemorySpace.Name.Equals("Xram")).ToList();
            var ys = aggragate.Where(b => b.MemorySpace.Name.Equals("Yram")).ToList();

            ret.AddRange(xs);
            ret.AddRange(ys);

            if (xs.Count != 0 && ys.Count != 0)
            {
                var nexty = Remove(ref ys);
                var nextx = Remove(ref xs);
                // Walks both sorted lists like a merge. When one current block lies wholly past
                // the other side's current block, that other side moves forward; overlapping
                // blocks are combined.
                while (nextx != null && nexty != null)
                {
                    if (nextx.Address >= nexty.Address + nexty.Data.Length)
                    {
                        nexty = Remove(ref ys);
                        continue;

                    }
                    if (nextx.Address + nextx.Data.Length <= nexty.Address)
                    {
                        nextx = Remove(ref xs);
                        continue;
                    }
                    var mem = new List<int>();
                    // The block that starts earlier is skipped forward by the address difference,
                    // so both start at the later address. Example: X at 0x100 with 0x20 words and
                    // Y at 0x110 with 0x40 words give direction -1 and xadj 0x10. As a result,
                    // 0x10 words starting at 0x110 are paired.
                    var direction = nextx.Address < nexty.Address ? -1 : 1;
                    var count = 0;
                    var addrdif = (nextx.Address - nexty.Address) * direction;
                    var xadj = direction == -1 ? addrdif : 0;
                    var yadj = direction == 1 ? addrdif : 0;
                    while (count + xadj < nextx.Data.Length && count + yadj < nexty.Data.Length)
                    {
                        // The indexer takes absolute addresses, hence the block address plus
                        // offset. The X word fills the low 16 bits, masked to drop sign extension,
                        // and the Y word fills the high 16 bits before SwapUpperAndLower16Bits.
                        var xbyte = (short)nextx[count + nextx.Address + xadj];
                        var ybyte = (short)nexty[count + nexty.Address + yadj];
                        var val = ExConversions.SwapUpperAndLower16Bits((xbyte & 0xFFFF) | (ybyte << 16));
                        mem.Add(val);
                        count++;
                    }

                    ret.Add(new MemoryBlock32(new MemorySpace("Xyram", 4), nextx.Address + xadj, mem.ToArray()));

                    // Advances whichever side was used up. In the example, X ends at 0x120 and
                    // moves on, while Y still has words from 0x120 onward and is compared with the
                    // next X block.
                    if (nexty.Address + yadj + count >= nexty.Address + nexty.Data.Length)
                    {
                        nexty = Remove(ref ys);
                    }
                    if (nextx.Address + xadj + count >= nextx.Address + nextx.Data.Length)
                    {
                        nextx = Remove(ref xs);
                    }
                }
            }
            return ret;
        }

        /// <summary>
        /// Pops the head by replacing the caller's list with a copy of the rest, which is why it
        /// takes ref. It returns null when the list is empty, and that ends the walk.
        /// </summary>
        private static MemoryBlock Remove(ref List<MemoryBlock> blocks)
        {
            if (blocks.Count == 0)
            {
                return null;
            }
            var ret = new List<MemoryBlock>(blocks.Skip(1));
            var val = blocks.ElementAt(0);
            blocks = ret;
            return val;
        }

        [PublicAPI]
        public static IEnumerable<MemoryBlock> DeserializeFromE2P(XElement e2p)
        {
            if (e2p == null)
                throw new ArgumentNullException("e2p");

            var memoryblocksNode = e2p.Element("MemoryBlocks");
            if (memoryblocksNode == null)
                throw new LayoutException("Given e2p file does not contain a <MemoryBlocks> block");

            var memoryBlockNodes = memoryblocksNode.Elements("MemoryBlock").ToList();

            if (!memoryBlockNodes.Any())
                throw new LayoutException("Given e2p file does not contain a <MemoryBlock> block");

            var memoryBlocks = new List<MemoryBlock>();

            foreach (var memoryBlockNode in memoryBlockNodes)
            {
                try
                {
                    var msp = memoryBlockNode.GetAttributeWithCheck("MemorySpace").Value;

                    //mem node
                    var wordSize = int.Parse(memoryBlockNode.GetAttributeWithCheck("WordSize").Value);

                    if (wordSize <= 0)
                        throw new LayoutException("the word size({0}) should be a positive number", wordSize);

                    var addr = int.Parse(memoryBlockNode.GetAttributeWithCheck("Address").Value);

                    if (addr < 0)
                        throw new LayoutException("the address({0}) should not be a negative number", addr);

                    var len = int.Parse(memoryBlockNode.GetAttributeWithCheck("Length").Value);

                    if (len <= 0)
                        throw new LayoutException("the length({0}) should be a positive number", len);

                    var msp2 = new MemorySpace(msp, wordSize);

                    var memory = new byte[len * wordSize];

                    var data = memoryBlockNode.GetElementWithCheck("Data").Value;

                    var pos = 0;

                    using (var sr = new StringReader(data))
                    {
                        string currentLine;
                        while ((currentLine = sr.ReadLine()) != null)
                        {
                            // The first piece left after splitting on 0x is never stored. Each
                            // later piece is parsed as one hex byte, with surrounding spaces
                            // allowed, so "a: 0x1A 0x2B" stores 0x1A and 0x2B at the next two
                            // positions.
                            var ss = currentLine.Split(new[] { "0x" }, StringSplitOptions.RemoveEmptyEntries);

                            for (var i = 0; i < ss.Length - 1; i++)
                            {
                                memory[pos + i] = byte.Parse(ss[i + 1], System.Globalization.NumberStyles.HexNumber);
                            }
                            pos += ss.Length - 1;
                        }
                        sr.Close();
                    }

                    var mb = MemoryBlock.CreateFromData(msp2, addr, memory);
                    memoryBlocks.Add(mb);
                }
                catch (Exception e)
                {
                    // Any failure for this element is rethrown as a LayoutException carrying only
                    // the message text. This covers the range checks above, missing attributes and
                    // more bytes than Length times WordSize.
                    throw new LayoutException("Unable to parse MemoryBlock element: " + e.Message);
                }
            }
            return memoryBlocks;
        }
    }
}
