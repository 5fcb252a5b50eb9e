/*
 * Describes a program environment by its ids, name and description ids, environment type and
 * factory gain type, along with lists of related features and products. Its offset curves are
 * stored as JSON text in OffsetJson and parsed lazily by EnvironmentOffsets. Equality and the hash
 * use the seven members from EnvironmentId to FactoryGainType; XmlNameId, OffsetJson and the lists
 * take no part.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Diagnostics;
using CyveZo.XPlatform.Common;
using System.Text.Json.Serialization;
using System.Text.Json;
using CyveZo.XPlatform.Curves;

namespace DRANOZA.Markets.Products
{
    [DebuggerDisplay("{XmlNameId,nq}")]
    public class ProgramEnvironment : BaseEntity, ICloneable, IEquatable<ProgramEnvironment?>
    {
        public int EnvironmentId { get; set; }
        public int AlternateId { get; set; }
        public string NameId { get; set; }
        public string DescriptionId { get; set; }
        public string RemoteControlAppNameId { get; set; }
        public EnvironmentType EnvironmentType { get; set; }
        public FactoryGainTypes FactoryGainType { get; set; }
        /// <summary>
        /// Shown in the debugger display, but not used in equality and not copied by Clone.
        /// </summary>
        public string XmlNameId { get; set; }

        // ProgramEnvironment Offsets
        private List<DomainCurve> _EnvironmentOffsets = new();
        public string OffsetJson { get; set; } = string.Empty;
        public List<DomainCurve> EnvironmentOffsets
        {
            get
            {
                // Parses only while the cache is empty. Once curves are loaded, later changes to
                // OffsetJson are ignored. An empty JSON array is reparsed on every read, a JSON
                // null becomes an empty list, and malformed text makes the getter throw.
                if (!string.IsNullOrEmpty(OffsetJson) && !_EnvironmentOffsets.Any()) 
                {
                    _EnvironmentOffsets = JsonSerializer.Deserialize<List<DomainCurve>>(OffsetJson) ?? new();
                }

                return _EnvironmentOffsets;
            }
        }

        public List<Feature> Features { get; set; } = new();
        public List<Product> Products { get; set; } = new();

        public object Clone()
        {
            // The clone shares the parsed curve list but gets neither OffsetJson nor XmlNameId, so
            // it holds curves only if the source had parsed them before cloning. Features and
            // Products start empty.
            return new ProgramEnvironment { Id = Id, EnvironmentId = EnvironmentId, AlternateId = AlternateId, NameId = NameId, DescriptionId = DescriptionId, RemoteControlAppNameId = RemoteControlAppNameId, EnvironmentType = EnvironmentType, FactoryGainType = FactoryGainType, _EnvironmentOffsets = _EnvironmentOffsets };
        }

        public override bool Equals(object? obj)
        {
            return Equals(obj as ProgramEnvironment);
        }

        public bool Equals(ProgramEnvironment? other)
        {
            return other is not null &&
                   this.EnvironmentId == other.EnvironmentId &&
                   this.AlternateId == other.AlternateId &&
                   this.NameId == other.NameId &&
                   this.DescriptionId == other.DescriptionId &&
                   this.RemoteControlAppNameId == other.RemoteControlAppNameId &&
                   this.EnvironmentType == other.EnvironmentType &&
                   this.FactoryGainType == other.FactoryGainType;
        }

        public override int GetHashCode()
        {
            return HashCode.Combine(EnvironmentId, AlternateId, NameId, DescriptionId, RemoteControlAppNameId, EnvironmentType, FactoryGainType);
        }

        public static bool operator ==(ProgramEnvironment? left, ProgramEnvironment? right)
        {
            return EqualityComparer<ProgramEnvironment>.Default.Equals(left, right);
        }

        public static bool operator !=(ProgramEnvironment? left, ProgramEnvironment? right)
        {
            return !(left == right);
        }
    }
}
