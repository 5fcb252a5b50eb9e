/*
 * Pairs a frequency with an intensity snapped onto the Decibels grid, clamped to its smallest and
 * largest members.
 */
using System;
using System.Linq;

namespace CyveZo.Fuse2.InSitu.Models;

internal struct InSituPoint
{
    private static Decibels? _Min;
    private static Decibels? _Max;

    public readonly Hertz Frequency;
    public readonly Decibels Intensity;

    /// <summary>
    /// Found on first use by scanning the enum, then cached in a static field; Max works the same
    /// way.
    /// </summary>
    private static Decibels Min
    {
        get
        {
            if (!_Min.HasValue)
            {
                _Min = Enum.GetValues(typeof(Decibels)).Cast<Decibels>().Min();
            }
            return _Min.Value;
        }
    }

    private static Decibels Max
    {
        get
        {
            if (!_Max.HasValue)
            {
                _Max = Enum.GetValues(typeof(Decibels)).Cast<Decibels>().Max();
            }
            return _Max.Value;
        }
    }

    public InSituPoint(Hertz frequency, double intensity)
    {
        Frequency = frequency;
        if (intensity < (short)Min)
        {
            Intensity = Min;
            return;
        }

        if (intensity > (short)Max)
        {
            Intensity = Max;
            return;
        }

        // Rounds to the nearest multiple of 5, e.g. 42.4 / 5 = 8.48 → 8 → Db40; Math.Round sends
        // midpoints to even, so 12.5 gives 10.
        Intensity = (Decibels)((short)(Math.Round(intensity / 5.0) * 5.0));
    }
}
