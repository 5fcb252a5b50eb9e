/*
 * Treats two variable symbols as equal when their Name strings match, ignoring address, memory
 * space and value. Two nulls, or the same reference, count as equal. GetHashCode also uses only
 * Name, so both methods agree when the comparer is used in hash-based collections.
 */
using System.Collections.Generic;

namespace CyveZo.Ratatosk
{
    /// <summary>
    ///     A comparer for VariableSymbol object. The comparison is based on the name of the
    ///     VariableSymbol
    /// </summary>
    public class VariableSymbolComparer : IEqualityComparer<VariableSymbol>
    {
        /// <summary>
        ///     Determines whether the specified object is equal to the object created by using the ctor.
        /// </summary>
        /// <param name="x"></param>
        /// <param name="y"></param>
        /// <returns></returns>
        public bool Equals(VariableSymbol x, VariableSymbol y)
        {
            if (ReferenceEquals(x, y))
            {
                return true;
            }
            if (x == null || y == null)
            {
                return false;
            }

            return x.Name == y.Name;
        }

        /// <summary>
        ///     Returns the hash code of this object, given by the name of the symbol
        /// </summary>
        /// <param name="variable"></param>
        /// <returns></returns>
        public int GetHashCode(VariableSymbol variable)
        {
            // Matches Equals because both use only Name. A null variable throws here.
            return variable.Name.GetHashCode();
        }
    }
}
