using System.Collections.ObjectModel;
using CyveZo.XPlatform.Common;
using CyveZo.XPlatform.Json;

namespace CyveZo.XPlatform.Curves
{
    /// <summary>
    /// A curve of one kind (target, gain, offset...) at one input level.
    /// </summary>
    public class DomainCurve : CurveBase, IDomainCurve
    {
        public DomainCurve()
            : this(CurveType.Unknown)
        {
        }

        public DomainCurve(CurveType curveType)
            : this(curveType, InputLevel.Unknown)
        {
        }

        public DomainCurve(CurveType curveType, InputLevel inputLevel)
        {
            CurveType = curveType;
            SoundInputLevel = inputLevel;
        }

        /// <summary>
        /// A curve with one point at each of the frequencies, all holding no value (NaN).
        /// </summary>
        public DomainCurve(CurveType curveType, System.Collections.IEnumerable frequencies)
            : this(curveType, frequencies, InputLevel.Unknown, double.NaN)
        {
        }

        /// <summary>
        /// A curve with one point at each of the frequencies, all set to <paramref name="value"/>.
        /// </summary>
        public DomainCurve(CurveType curveType, System.Collections.IEnumerable frequencies, InputLevel inputLevel, double value)
            : this(curveType, inputLevel)
        {
            SetPoints(frequencies, value);
        }

        public CurveType CurveType { get; set; }

        public InputLevel SoundInputLevel { get; set; }

        /// <summary>
        /// The values; JSON reads them back as <see cref="DomainPoint"/>s.
        /// </summary>
        [Newtonsoft.Json.JsonConverter(typeof(ObservableCollectionInheritedConcreteTypeJsonConverter<IPoint, DomainPoint, ObservableCollection<IPoint>>))]
        [System.Text.Json.Serialization.JsonConverter(typeof(ObservableCollectionConcreteTypeSystemTextJsonConverter<IPoint, DomainPoint>))]
        public override ObservableCollection<IPoint> CurvePoints { get => base.CurvePoints; set => base.CurvePoints = value; }

        protected override IPoint CreatePoint(short frequency, double intensity)
        {
            return new DomainPoint(frequency, intensity);
        }
    }
}
