/*
 * Describes a melody feature by command text, category and a decibel range. Equality and the hash
 * use Command, Category, MinDecibel and MaxDecibel. FeatureId is left out, so two entries that
 * differ only in FeatureId compare equal and hash alike.
 */
using CyveZo.XPlatform.Common;

namespace DRANOZA.Markets.Products
{
    public class MelodyFeature : BaseEntity, IEquatable<MelodyFeature?>
    {      
        public int FeatureId { get; set; }
        public string Command { get; set; } = string.Empty;
        public MelodyFeatureCategory Category { get; set; }
        /// <summary>
        /// Plain settable bounds; no ordering between MinDecibel and MaxDecibel is enforced here.
        /// </summary>
        public int MinDecibel { get; set; }
        public int MaxDecibel { get; set; }

        public override bool Equals(object? obj)
        {
            return Equals(obj as MelodyFeature);
        }

        public bool Equals(MelodyFeature? other)
        {
            // The type pattern fails for null, so a null other returns false.
            return other is MelodyFeature m &&
                   this.Command == m.Command &&
                   this.Category == m.Category &&
                   this.MinDecibel == m.MinDecibel &&
                   this.MaxDecibel == m.MaxDecibel;
        }

        public override int GetHashCode()
        {
            return HashCode.Combine(Command, Category, MinDecibel, MaxDecibel);
        }

        public static bool operator ==(MelodyFeature? left, MelodyFeature? right)
        {
            return EqualityComparer<MelodyFeature?>.Default.Equals(left, right);
        }

        public static bool operator !=(MelodyFeature? left, MelodyFeature? right)
        {
            return !(left == right);
        }
    }
}
