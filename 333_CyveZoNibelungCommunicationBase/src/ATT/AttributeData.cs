/*
 * Immutable record of one attribute as carried in a read-by-group-type response: its handle, the
 * handle that ends its group, and the raw value bytes. Equality and hashing are by value. They
 * compare the two handles and the bytes element by element, so two instances built from equal but
 * distinct arrays match.
 */
using System;
using System.Linq;
using System.Diagnostics.CodeAnalysis;
using CyveZo.Nibelung.Core;
using CyveZo.Nibelung.Core.Domain;

namespace CyveZo.Nibelung.Communication.Base.ATT
{
    public class AttributeData
    {
        #region Properties

        public AttributeHandle AttributeHandle { get; }
        public AttributeHandle EndGroupHandle { get; }
        public byte[] Value { get; }

        #endregion

        #region Constructors

        public AttributeData(AttributeHandle attributeHandle, AttributeHandle endGroupHandle, byte[] value)
        {
            AttributeHandle = attributeHandle;
            EndGroupHandle = endGroupHandle;
            // The array is kept by reference, not copied, so later changes the caller makes to it
            // show up in Value, Equals and GetHashCode.
            Value = value ?? throw new ArgumentNullException(nameof(value));
        }

        #endregion

        #region Equality

        protected bool Equals(AttributeData other)
        {
            if (other == null)
            {
                return false;
            }

            return AttributeHandle == other.AttributeHandle &&
                   EndGroupHandle == other.EndGroupHandle &&
                   Value.SequenceEqual(other.Value);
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
            return Equals((AttributeData)obj);
        }

        /// <summary>
        /// Static object.Equals settles null and same-reference cases before it calls the override,
        /// so null == null is true and x == null is false.
        /// </summary>
        public static bool operator ==(AttributeData left, AttributeData right) => Equals(left, right);

        public static bool operator != (AttributeData left, AttributeData right) => !Equals(left, right);

        public override int GetHashCode()
        {
            unchecked
            {
                var hashCode = AttributeHandle.GetHashCode();
                // Example: handles hashing to 1 and 2 give (1*397)^2 = 399. A Value of {5} then
                // gives (399*397)^5 = 158406. The unchecked block makes large products wrap
                // instead of throwing.
                hashCode = (hashCode*397) ^ EndGroupHandle.GetHashCode();
                foreach (var valueByte in Value)
                {
                    hashCode = (hashCode*397) ^ (int) valueByte;
                }
                return hashCode;
            }
        }

        #endregion

        #region Enablers

        public string GetValueAsString()
        {
            return Value.ToHexString();
        }

        [ExcludeFromCodeCoverage]
        public override string ToString()
        {
            return $"Attribute Handle: {AttributeHandle}, End Group Handle: {EndGroupHandle}, Value: [{GetValueAsString()}]";
        }

        #endregion
    }
}
