/*
 * Describes one specification entry by type, name ids, measurement ids and a string value, with
 * three flags and a list of receivers kept out of JSON. Equality and the hash use the five string
 * members; IsMaxMPO, IsTestMode and IsWireless do not affect them. Clone copies everything except
 * Receivers.
 */
using System.Diagnostics;
using CyveZo.XPlatform.BleIdentifier;
using System.Text.Json.Serialization;

namespace DRANOZA.Markets.Products
{
    [DebuggerDisplay("{SpecType,nq} - {SpecValue,nq}")]
    public class Specification : BaseEntity, IEquatable<Specification?>,ICloneable
    {
        public string SpecType { get; set; } = string.Empty;
        public string NameId { get; set; } = string.Empty;
        public string MeasurementNameId { get; set; } = string.Empty;
        public string MeasurementUnitNameId { get; set; } = string.Empty;
        public string SpecValue { get; set; } = string.Empty;
        public bool IsMaxMPO { get; set; }
        public bool IsTestMode { get; set; }
        public bool IsWireless { get; set; }

        [JsonIgnore]
        public List<Receiver> Receivers { get; set; } = new();

        public override bool Equals(object? obj)
        {
            return Equals(obj as Specification);
        }

        public bool Equals(Specification? other)
        {
            // With a null other, each other?.X is null, so against the default empty strings the
            // result is false.
            return other?.SpecType == this.SpecType &&
                other?.NameId == this.NameId &&
                other?.MeasurementNameId == this.MeasurementNameId &&
                other?.MeasurementUnitNameId == this.MeasurementUnitNameId &&
                other?.SpecValue == this.SpecValue;
        }

        public override int GetHashCode()
        {
            // Lists the same five members as Equals in a different order, which does not affect
            // consistency; only the set of members must match.
            return HashCode.Combine(SpecType, NameId, SpecValue, MeasurementNameId, MeasurementUnitNameId);
        }

        public static bool operator ==(Specification? left, Specification? right)
        {
            return EqualityComparer<Specification>.Default.Equals(left, right);
        }

        public static bool operator !=(Specification? left, Specification? right)
        {
            return !(left == right);
        }

        public object Clone()
        {
            return new Specification { Id = Id, SpecType = SpecType, NameId = NameId, MeasurementNameId = MeasurementNameId, MeasurementUnitNameId = MeasurementUnitNameId, SpecValue = SpecValue, IsMaxMPO = IsMaxMPO, IsTestMode = IsTestMode, IsWireless = IsWireless };
        }
    }
}
