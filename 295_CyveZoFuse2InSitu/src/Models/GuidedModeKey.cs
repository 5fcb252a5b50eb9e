/*
 * Immutable pair of a frequency and an intensity, both readonly fields.
 */
namespace CyveZo.Fuse2.InSitu.Models;

internal struct GuidedModeKey
{
    public readonly Hertz Frequency;
    public readonly Decibels Intensity;

    public GuidedModeKey(Hertz frequency, Decibels intensity)
    {
        Frequency = frequency;
        Intensity = intensity;
    }
}
