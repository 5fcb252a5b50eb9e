namespace CyveZo.Fuse.Common
{
    /// <summary>
    /// Provides constants for the objectids API
    /// </summary>
    public class InsituIds
    {
        /// <summary>
        /// Duration of tone in milliseconds, if the command was received before a tone started the tone is played with the new duration.
        /// </summary>
        public const string ToneDuration = "InSitu.ToneDuration";

        /// <summary>
        /// Amplitude of tone in dB SPL(above 0dBA), if the command was received before a tone started the next tone is played with the new level.
        /// </summary>
        public const string ToneAmplitude = "InSitu.ToneAmplitude";

        /// <summary>
        /// The smallest value accepted for tone amplitude in dB SPL(above 0dBA).
        /// </summary>
        public const string MinimumAmplitude = "InSitu.MinimumAmplitude";

        /// <summary>
        /// The largest value accepted for tone amplitude in dB SPL(above 0dBA).
        /// </summary>
        public const string MaximumAmplitude = "InSitu.MaximumAmplitude";

        /// <summary>
        /// The gain currently used for the microphone.
        /// </summary>
        public const string MicrophoneGain = "InSitu.MicrophoneGain";

        /// <summary>
        /// The status of the microphone, true if it is enabled(by internal logic) and false if it is disabled(by internal logic). 
        /// </summary>
        public const string MicrophoneEnable = "InSitu.MicrophoneEnable";

        /// <summary>
        /// The frequency of the tone (in Hz) to play when playing the tone.
        /// </summary>
        public const string ToneFrequency = "InSitu.ToneFrequency";

        /// <summary>
        /// The mode of the tone (Pure vs Warble ) to play when playing the tone.
        /// </summary>
        public const string ToneMode = "InSitu.ToneMode";

        /// <summary>
        /// The status of the tone, true if it is playing a tone and false if it is not. 
        /// </summary>
        public const string IsToneDonePlaying = "InSitu.ToneDone";

        /// <summary>
        /// Used to start the tone.
        /// </summary>
        public const string StartTone = "InSitu.StartTone";

        /// <summary>
        /// Used to stop the tone.
        /// </summary>
        public const string StopTone = "InSitu.StopTone";
        /// <summary>
        /// Display text for the tone mode, distinct from PreferenceValueIDs.PureTone and
        /// WarbleTone.
        /// </summary>
        public const string PureToneMode = "Pure tone";
        /// <summary>
        /// Includes a space, so it does not match "WarbleTone".
        /// </summary>
        public const string WarbleToneMode = "Warble tone";
    }
}
