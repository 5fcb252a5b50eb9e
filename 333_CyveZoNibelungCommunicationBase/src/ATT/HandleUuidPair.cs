/*
 * Immutable pairing of an attribute handle with the UUID that gives its type, as carried in a
 * find-information response. The constructor rejects a null UUID. Equality compares the handles
 * with == and the UUIDs through static object.Equals, which falls back to the Uuid type's own
 * Equals.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using Nibelung.Domain;
using CyveZo.Nibelung.Core.Domain;

namespace CyveZo.Nibelung.Communication.Base.ATT
{
    public class HandleUuidPair
    {
        #region Properties

        public AttributeHandle Handle { get; }
        public Uuid Uuid { get; }

        #endregion

        #region Constructors

        public HandleUuidPair(AttributeHandle handle, Uuid uuid)
        {
            Handle = handle;
            Uuid = uuid ?? throw new ArgumentNullException(nameof(uuid));
        }

        #endregion

        #region Equality

        protected bool Equals(HandleUuidPair other)
        {
            if (other == null)
            {
                return false;
            }

            // Static Equals treats the same Uuid reference as equal without calling Uuid.Equals.
            // Otherwise it delegates to Uuid's override.
            return Handle == other.Handle && Equals(Uuid, other.Uuid);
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
            return Equals((HandleUuidPair)obj);
        }

        public static bool operator ==(HandleUuidPair left, HandleUuidPair right) => Equals(left, right);

        public static bool operator !=(HandleUuidPair left, HandleUuidPair right) => !Equals(left, right);

        public override int GetHashCode()
        {
            unchecked
            {
                return (Handle.GetHashCode()*397) ^ (Uuid != null ? Uuid.GetHashCode() : 0);
            }
        }

        #endregion

        #region Enablers

        [ExcludeFromCodeCoverage]
        public override string ToString()
        {
            return $"Handle: {Handle}, UUID: {Uuid}";
        }

        #endregion
    }
}
