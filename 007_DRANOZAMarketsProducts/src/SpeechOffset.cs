/*
 * Pairs a power band and an algorithm package with offset curves stored as JSON text, which are
 * parsed into a list on demand. Equality and hashing use only the four declared properties, so the
 * raw Curves text, not the parsed list, decides equality.
 */
namespace DRANOZA.Markets.Products
{
    using System.Diagnostics;
    using CyveZo.XPlatform.BleIdentifier;
    using CyveZo.XPlatform.Common;
    using CyveZo.XPlatform.Curves;
    using System.Text.Json;

    [DebuggerDisplay("{AlgoPackage,nq} {PowerBand,nq}")]
    public class SpeechOffset : BaseEntity, IEquatable<SpeechOffset>
    {
        public PowerBands PowerBand { get; set; }

        public AlgoPackage AlgoPackage { get; set; }


        public bool IsOutputOffsets { get; set; }

        /// <summary>
        /// JSON source for OffsetCurves; while it is empty, the getter skips parsing and returns
        /// the empty list.
        /// </summary>
        public string Curves { get; set; } = string.Empty;

        private List<DomainCurve> _OffsetCurves = new List<DomainCurve>();
        public List<DomainCurve> OffsetCurves
        {
            get
            {
                // Parses only while the cached list is empty, so once curves are cached, later
                // changes to Curves are not reflected; a JSON array with no items is parsed again
                // on every get.
                if (!string.IsNullOrEmpty(this.Curves) && !_OffsetCurves.Any())
                {
                    // A JSON null deserializes to null, which becomes an empty list so the getter
                    // never returns null.
                    _OffsetCurves = JsonSerializer.Deserialize<List<DomainCurve>>(this.Curves) ?? new List<DomainCurve>();
                }
                return this._OffsetCurves;
            }
        }


        #region RS record methods

        public override bool Equals(object? obj) => this.Equals(obj as SpeechOffset);

        public bool Equals(SpeechOffset? other)
        {
            return other is not null &&
                   this.PowerBand == other.PowerBand &&
                   this.AlgoPackage == other.AlgoPackage &&
                   this.IsOutputOffsets == other.IsOutputOffsets &&
                   this.Curves == other.Curves
                ;
        }

        public override int GetHashCode() => HashCode.Combine(this.PowerBand, this.AlgoPackage, this.IsOutputOffsets, this.Curves);

        public static bool operator ==(SpeechOffset? left, SpeechOffset? right) => object.Equals(left, right);

        public static bool operator !=(SpeechOffset? left, SpeechOffset? right) => !(left == right);

        #endregion
    }
}
