using System.Collections.ObjectModel;
using CyveZo.XPlatform.Json;

namespace CyveZo.XPlatform.Curves
{
    /// <summary>
    /// One curve of an audiogram (air or bone conduction, discomfort levels...).
    /// </summary>
    public class AudiogramCurve : CurveBase, IAudiogramCurve
    {
        public AudiogramCurve()
        {
        }

        public AudiogramCurve(AudiogramCurveType type)
        {
            Type = type;
        }

        public AudiogramCurve(AudiogramCurveType type, System.Collections.IEnumerable frequencies)
            : this(type, frequencies, double.NaN)
        {
        }

        public AudiogramCurve(AudiogramCurveType type, System.Collections.IEnumerable frequencies, double value)
            : this(type)
        {
            SetPoints(frequencies, value);
        }

        public AudiogramCurveType Type { get; set; }

        /// <summary>
        /// The thresholds; JSON reads them back as <see cref="AudiogramPoint"/>s, with their masked and no-response flags.
        /// </summary>
        [Newtonsoft.Json.JsonConverter(typeof(ObservableCollectionInheritedConcreteTypeJsonConverter<IPoint, AudiogramPoint, ObservableCollection<IPoint>>))]
        [System.Text.Json.Serialization.JsonConverter(typeof(ObservableCollectionConcreteTypeSystemTextJsonConverter<IPoint, AudiogramPoint>))]
        public override ObservableCollection<IPoint> CurvePoints { get => base.CurvePoints; set => base.CurvePoints = value; }

        /// <summary>
        /// Adds the point at the end of the curve.
        /// </summary>
        public void AddPoint(AudiogramPoint point)
        {
            CurvePoints.Add(point);
        }

        protected override IPoint CreatePoint(short frequency, double intensity)
        {
            return new AudiogramPoint(frequency, intensity);
        }
    }
}
