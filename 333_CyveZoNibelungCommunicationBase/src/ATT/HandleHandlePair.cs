/*
 * Immutable pair of a found attribute handle and the handle that ends its group, as returned in a
 * find-by-type-value response. Equality and hashing use only the two handles. The overloaded
 * operators go through static object.Equals, so nulls and identical references are settled before
 * the type check and the field comparison.
 */
using System.Diagnostics.CodeAnalysis;

using CyveZo.Nibelung.Core.Domain;

namespace CyveZo.Nibelung.Communication.Base.ATT
{
    public class HandleHandlePair
    {
        #region Properties

        public AttributeHandle FoundAttributeHandle { get; }
        public AttributeHandle GroupEndHandle { get; }

        #endregion

        #region Constructors

        public HandleHandlePair(AttributeHandle foundAttributeHandle, AttributeHandle groupEndHandle)
        {
            FoundAttributeHandle = foundAttributeHandle;
            GroupEndHandle = groupEndHandle;
        }

        #endregion

        #region Equality

        /// <summary>
        /// Compares both handles with the AttributeHandle equality operator. A null other yields
        /// false.
        /// </summary>
        protected bool Equals(HandleHandlePair other)
        {
            if (other == null)
            {
                return false;
            }

            return FoundAttributeHandle == other.FoundAttributeHandle &&
                   GroupEndHandle == other.GroupEndHandle;
        }

        public override bool Equals(object obj)
        {
            if (obj == null)
            {
                return false;
            }
            if (ReferenceEquals(this, obj))
            {
                return true;
            }
            if (obj.GetType() != GetType())
            {
                return false;
            }
            return Equals((HandleHandlePair) obj);
        }

        public static bool operator ==(HandleHandlePair left, HandleHandlePair right) => Equals(left, right);

        public static bool operator !=(HandleHandlePair left, HandleHandlePair right) => !Equals(left, right);

        public override int GetHashCode()
        {
            unchecked
            {
                // Example: handle hashes of 3 and 1 give (3*397)^1 = 1191^1 = 1190. Swapping the
                // two handles changes the hash, because only the first one is multiplied.
                return (FoundAttributeHandle.GetHashCode()*397) ^ GroupEndHandle.GetHashCode();
            }
        }

        #endregion

        #region Enablers

        [ExcludeFromCodeCoverage]
        public override string ToString()
        {
            return $"FoundAttributeHandle: {FoundAttributeHandle}, GroupEndHandle: {GroupEndHandle}";
        }

        #endregion
    }
}
