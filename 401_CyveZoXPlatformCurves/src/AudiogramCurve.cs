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
