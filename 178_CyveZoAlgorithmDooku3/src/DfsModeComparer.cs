/*
 * Treats two DfsMode values as equal when their names match exactly (ordinal comparison), ignoring
 * every other setting, and hashes on the name to match.
 */
using System;
using System.Collections.Generic;

namespace CyveZo.Algorithm.Dooku3
{
    public class DfsModeComparer : IEqualityComparer<DfsMode>
    {
        public bool Equals(DfsMode x, DfsMode y)
        {
            return String.Equals(x.Name, y.Name);
        }

        public int GetHashCode(DfsMode x)
        {
            return x.Name.GetHashCode();
        }
    }
}
