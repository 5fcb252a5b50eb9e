/*
 * Immutable pairing of one attribute handle with its raw data bytes, as listed in a read-by-type
 * response. Equality compares the handle and the bytes element by element, and the hash mixes
 * both, so pairs with equal content match as set entries or dictionary keys.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Linq;

using CyveZo.Nibelung.Core;
using CyveZo.Nibelung.Core.Domain;

namespace CyveZo.Nibelung.Communication.Base.ATT
{
    public class HandleDataPair
    {
        #region Properties

        public AttributeHandle Handle { get; }
        public byte[] Data { get; }

        #endregion

        #region Constructors

        public HandleDataPair(AttributeHandle handle, byte[] value)
        {
            Handle = handle;
            // The constructor parameter named value feeds Data. A null array throws, and a
            // non-null one is stored by reference.
            Data = value ?? throw new ArgumentNullException(nameof(value));
        }

        #endregion

        #region Equality

        protected bool Equals(HandleDataPair other)
        {
            if (other == null)
            {
                return false;
            }

            return Handle == other.Handle && Data.SequenceEqual(other.Data);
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
            return Equals((HandleDataPair)obj);
        }

        public static bool operator ==(HandleDataPair left, HandleDataPair right) => Equals(left, right);

        public static bool operator !=(HandleDataPair left, HandleDataPair right) => !Equals(left, right);

        public override int GetHashCode()
        {
            unchecked
            {
                // Unlike AttributeData, the handle hash is multiplied by 397 once before the loop.
                // An empty Data leaves just that product, and each byte then multiplies and XORs
                // in, wrapping on overflow.
                var hashCode = Handle.GetHashCode() * 397;
                foreach (var valueByte in Data)
                {
                    hashCode = (hashCode * 397) ^ (int)valueByte;
                }
                return hashCode;
            }
        }

        #endregion

        #region Enablers

        public string GetDataAsString()
        {
            return Data.ToHexString();
        }

        [ExcludeFromCodeCoverage]
        public override string ToString()
        {
            return $"Handle: {Handle}, Data: [{GetDataAsString()}]";
        }

        #endregion
    }
}
