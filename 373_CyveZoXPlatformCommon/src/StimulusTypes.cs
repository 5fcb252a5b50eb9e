namespace CyveZo.XPlatform.Common
{
    /// <summary>
    /// Stimulus the targets are computed for.
    /// </summary>
    public enum StimulusTypes
    {
        Speech,
        PureTone,
        Undefined,
        Noise,
        Tone,
        Noise65dB,
        Noise80dB,
        Soft,
    }
}
