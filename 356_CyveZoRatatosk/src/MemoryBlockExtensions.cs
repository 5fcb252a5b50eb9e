/*
 * Extension helpers over memory: one shortens a memory space name, and the other matches variable
 * symbols to the blocks holding them. Matching uses the list from BuildXyMap, which holds the Xram
 * and Yram blocks plus the merged Xyram ones.
 */
namespace CyveZo.Ratatosk
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using JetBrains.Annotations;

    /// <summary>
    /// Calculates a short string name for a memory block.
    /// </summary>
    public static class MemoryBlockExtensions
    {
        [PublicAPI]
        public static string ShortMem(this MemorySpace sp)
        {
            // Cuts the name at the first "ram" and upper-cases the rest, so Xram gives X. A name
            // without "ram" makes IndexOf return -1, and Remove then throws.
            return sp.Name.Remove(sp.Name.IndexOf("ram", StringComparison.Ordinal)).ToUpperInvariant();
        }

        [PublicAPI]
        public static IEnumerable<VariableSymbol> GetSymbolsDefinedInMemory(this IEnumerable<MemoryBlock> blocks, IEnumerable<VariableSymbol> symbols)
        {
            var ret = new List<VariableSymbol>();
            var memoryBlocks = MemoryBlockHelpers.BuildXyMap(blocks).ToList();
            foreach (var sym in symbols)
            {
                var memoryBlock = memoryBlocks.FirstOrDefault(sp =>
                                                              {
                                                                  // A symbol fits a block when both share the memory
                                                                  // space and its WordCount words from Address onward
                                                                  // lie wholly inside the block. The first block that
                                                                  // fits wins.
                                                                  if (sp.MemorySpace == sym.MemorySpace &&
                                                                      sym.Address >= sp.Address &&
                                                                      sym.Address + sym.WordCount <= sp.Address + sp.Data.Length)
                                                                  {
                                                                      return true;
                                                                  }
                                                                  return false;
                                                              });
                if (memoryBlock != null)
                {
                    // This is the same symbol object, not a copy, so SetFromMemoryBlock updates
                    // the caller's symbol. Symbols with no matching block are left out of the
                    // result.
                    var varconcrete = sym;
                    varconcrete.SetFromMemoryBlock(memoryBlock);
                    ret.Add(varconcrete);
                }
            }
            return ret;
        }
    }
}
