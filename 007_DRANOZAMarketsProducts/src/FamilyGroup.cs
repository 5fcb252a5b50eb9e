/*
 * Groups families under a name, with stored family and model counts. Equality and the hash use
 * GroupName alone. The counts are plain settable values and are not derived from the Families list
 * here.
 */
using System.Diagnostics;

namespace DRANOZA.Markets.Products
{
    [DebuggerDisplay("{GroupName,nq} - {FamilyCount,nq} Families - {ModelCount,nq} Models")]
    public class FamilyGroup : BaseEntity, ICloneable, IEquatable<FamilyGroup?>
    {
        public string GroupName { get; set; } = string.Empty;
        public int ModelCount { get; set; }
        public int FamilyCount { get; set; }
        /// <summary>
        /// Unlike Family.FamilyGroup, this list is not marked JsonIgnore and is included when
        /// serialized.
        /// </summary>
        public List<Family> Families { get; set; } = new();
        /// <summary>
        /// The copy shares this group's Families list, so adding or removing a family through
        /// either instance shows in both.
        /// </summary>
        public object Clone()
        {
            return new FamilyGroup { Id = Id, GroupName = GroupName, ModelCount = ModelCount, FamilyCount = FamilyCount, Families = Families };
        }
        
        public override bool Equals(object? obj)
        {
            return Equals(obj as FamilyGroup);
        }

        public bool Equals(FamilyGroup? other)
        {
            return other is not null &&
                   this.GroupName == other.GroupName;
        }

        public override int GetHashCode()
        {
            return HashCode.Combine(GroupName);
        }
        
        public static bool operator ==(FamilyGroup? left, FamilyGroup? right)
        {
            return EqualityComparer<FamilyGroup>.Default.Equals(left, right);
        }

        public static bool operator !=(FamilyGroup? left, FamilyGroup? right)
        {
            return !(left == right);
        }
    }
}
