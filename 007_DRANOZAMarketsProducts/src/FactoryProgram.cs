/*
 * Describes a factory program by its gain type, input mode and two integer offsets, along with its
 * attached features and the factory settings that reference it. Equality uses only those four
 * scalar members, and the hash combines the same four. Id, Features and FactorySettings therefore
 * never affect equality, and any member added to Equals must also go into GetHashCode.
 */
using CyveZo.XPlatform.Common;
using System.Diagnostics;
using System.Text.Json.Serialization;

namespace DRANOZA.Markets.Products
{
    [DebuggerDisplay("{GainType,nq} - {InputMode,nq}")]
    public class FactoryProgram : BaseEntity, IEquatable<FactoryProgram?>, ICloneable
    {
        public FactoryGainTypes GainType { get; set; }
        public FactoryInputMode InputMode { get; set; }
        public int MpoOffset { get; set; }
        public int GainOffset { get; set; }
        /// <summary>
        /// Shallow copy: the clone shares this program's Features list, while FactorySettings is
        /// not copied and starts as a new empty list.
        /// </summary>
        public object Clone()
        {
            return new FactoryProgram { Id = Id, GainType = GainType, InputMode = InputMode, MpoOffset = MpoOffset, GainOffset = GainOffset, Features = Features };
        }
        public override bool Equals(object? obj)
        {
            return Equals(obj as FactoryProgram);
        }

        public bool Equals(FactoryProgram? other)
        {
            return other is not null &&
                   GainType == other.GainType &&
                   InputMode == other.InputMode &&
                   MpoOffset == other.MpoOffset &&
                   GainOffset == other.GainOffset;
        }

        public override int GetHashCode()
        {
            return HashCode.Combine(GainType, InputMode, MpoOffset, GainOffset);
        }

        public static bool operator ==(FactoryProgram? left, FactoryProgram? right)
        {
            return EqualityComparer<FactoryProgram>.Default.Equals(left, right);
        }

        public static bool operator !=(FactoryProgram? left, FactoryProgram? right)
        {
            return !(left == right);
        }

        public List<FactoryFeature> Features { get; set; } = new List<FactoryFeature>(0);

        [JsonIgnore]
        public List<FactorySetting> FactorySettings { get; set; } = new List<FactorySetting>(0);
    }
}
