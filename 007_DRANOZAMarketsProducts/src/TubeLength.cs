/*
 * Identifies one tube length by a name and a property identifier, with a receiver list that is
 * kept out of JSON serialization. Cloning and equality both leave that list out.
 */
namespace DRANOZA.Markets.Products
{
    using System.Diagnostics;
    using System.Text.Json.Serialization;

    [DebuggerDisplay("{PropertyId,nq}")]
    public class TubeLength: BaseEntity, ICloneable, IEquatable<TubeLength>
    {
        public string NameId { get; set; }

        public string PropertyId { get; set; }

        [JsonIgnore]
        public List<Receiver> Receivers { get; set; } = new List<Receiver>();

        /// <summary>
        /// Copies Id and both identifiers; the clone gets its own new empty Receivers list instead
        /// of sharing the original's.
        /// </summary>
        public object Clone()
        {
            return new TubeLength()
            {
                Id = this.Id,
                NameId = this.NameId,
                PropertyId = this.PropertyId

            };
        }

        #region RS record methods

        public override bool Equals(object? obj) => Equals(obj as TubeLength);

        public bool Equals(TubeLength? other)
        {
            // Id is not compared, so a clone, or any instance with the same two identifiers, is
            // equal and hashes the same.
            return other is not null &&
                   NameId == other.NameId &&
                   PropertyId == other.PropertyId;
        }

        public override int GetHashCode() => HashCode.Combine(NameId, PropertyId);

        public static bool operator ==(TubeLength? left, TubeLength? right) => object.Equals(left, right);

        public static bool operator !=(TubeLength? left, TubeLength? right) => !(left == right);

        #endregion
    }
}
