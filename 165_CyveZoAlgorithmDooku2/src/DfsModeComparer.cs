/*
 * Compares DfsMode instances by ordinal name equality alone, ignoring every other setting, and
 * hashes the name so that hashed collections agree with that equality.
 */
using System.Collections.Generic;
#pragma warning disable SA1649 // File name must match first type name

namespace CyveZo.Algorithm.Dooku2
{
    public class DfsModeComparer : IEqualityComparer<DfsMode>
    {
        public bool Equals(DfsMode x, DfsMode y)
        {
            return string.Equals(x.Name, y.Name);
        }

        public int GetHashCode(DfsMode x)
        {
            return x.Name.GetHashCode();
        }
    }
}
