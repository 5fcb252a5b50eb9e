namespace CyveZo.XPlatform.Curves
{
    /// <summary>
    /// A threshold of an audiogram curve; a point made with only its frequency holds no value (NaN) until interpolated.
    /// </summary>
    public class AudiogramPoint : DomainPoint, IAudiogramPoint
    {
        public AudiogramPoint()
        {
        }

        public AudiogramPoint(short frequency)
            : base(frequency)
        {
        }

        public AudiogramPoint(short frequency, double intensity)
            : base(frequency, intensity)
        {
        }

        public AudiogramPoint(short frequency, double intensity, bool isMasked, bool isNoResponse)
            : base(frequency, intensity)
        {
            IsMasked = isMasked;
            IsNoResponse = isNoResponse;
        }

        /// <summary>
        /// The patient gave no response at the highest level tested.
        /// </summary>
        public bool IsNoResponse { get; set; }

        /// <summary>
        /// The threshold was measured with masking of the other ear.
        /// </summary>
        public bool IsMasked { get; set; }

        /// <summary>
        /// The masking level used on the other ear.
        /// </summary>
        public double MaskingIntensity { get; set; }

        public AudiogramPoint Clone()
        {
            return (AudiogramPoint)MemberwiseClone();
        }
    }
}
