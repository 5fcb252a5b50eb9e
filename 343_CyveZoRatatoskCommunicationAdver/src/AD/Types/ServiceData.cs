/*
 * Holds a UUID paired with an immutable byte payload, with equality, hashing and text form all
 * depending on the UUID and every payload byte.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using CyveZo.XPlatform.Ble.Contracts;

namespace CyveZo.Ratatosk.Communication.Advertisement.AD.Types
{
    public class ServiceData
    {
        public Uuid Uuid { get; }
        public System.Collections.Generic.IReadOnlyCollection<byte> Data { get; }

        public ServiceData(Uuid uuid, byte[] data)
        {
            if (data == null) throw new ArgumentNullException(nameof(data));
            Uuid = uuid;
            // Copying keeps later changes to the caller's array from altering Data, which equality
            // and hashing read.
            Data = data.ToArray();
        }

        public override int GetHashCode()
        {
            var result = Uuid.GetHashCode();
            foreach (var b in Data)
            {
                // Since * binds tighter than ^, a Uuid hash of 1 and data {2} gives 31 ^ 2 = 29.
                result = result*31 ^ b;
            }

            return result;
        }

        protected bool Equals(ServiceData other)
        {
            if (other == null) return false;
            return Uuid == other.Uuid && Data.SequenceEqual(other.Data);
        }

        public override bool Equals(object obj)
        {
            if (obj is null) return false;
            if (ReferenceEquals(this, obj)) return true;
            if (obj.GetType() != GetType()) return false;
            return Equals((ServiceData) obj);
        }

        /// <summary>
        /// With two arguments this calls the static object.Equals, which handles nulls before the
        /// virtual Equals.
        /// </summary>
        public static bool operator ==(ServiceData left, ServiceData right) => Equals(left, right);

        public static bool operator !=(ServiceData left, ServiceData right) => !Equals(left, right);

        [ExcludeFromCodeCoverage]
        public override string ToString()
        {
            var dataString = string.Join(" ", Data.Select(a => a.ToString("X2")));
            // The byte count is shown only for payloads of ten or more bytes.
            var dataCountStr = Data.Count < 10 ? "" : $" ({Data.Count} bytes)";
            return $"Uuid: {Uuid}, Data: [{dataString}{dataCountStr}]";
        }
    }
}
