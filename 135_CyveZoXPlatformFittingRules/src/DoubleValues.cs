/*
 * Stores one double per frequency of a shared short[] set, so each value can be reached by list
 * position or by frequency. Factory builds a zero-filled list sized to the set, and the Create
 * overloads build sibling lists that reuse the same set array, either zero-filled or holding the
 * given values.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace CyveZo.XPlatform.FittingRules;

/// <summary>
/// A list of doubles which corresponds to the set of frequencies bounded by frequencyset.
/// </summary>
public class DoubleValues : List<double>
{
    private short[] frequencyset;

    /// <summary>
    /// This leaves frequencyset null, so frequency lookups need an instance made by Factory or
    /// Create.
    /// </summary>
    public DoubleValues()
    {
    }

    private DoubleValues(short[] frequencies) : base(new double[frequencies.Length])
    {
        frequencyset = frequencies;
    }

    private DoubleValues(short[] frequencies, IEnumerable<double> values) : base(values)
    {
        frequencyset = frequencies;
    }

    private DoubleValues(short[] frequencies, params double[] values) : base(values)
    {
        frequencyset = frequencies;
    }

    public static DoubleValues Factory(short[] frequencies)
    {
        return new DoubleValues(frequencies);
    }

    public DoubleValues Create()
    {
        return new DoubleValues(frequencyset);
    }

    public DoubleValues Create(IEnumerable<double> values)
    {
        return new DoubleValues(frequencyset, values);
    }

    public DoubleValues Create(params double[] values)
    {
        return new DoubleValues(frequencyset, values);
    }

    /// <summary>
    /// Frequency 500 in set {250, 500} maps to position 1; an absent frequency gives index -1,
    /// which the list indexer rejects with ArgumentOutOfRangeException.
    /// </summary>
    public double this[short frequency]
    {
        get
        {
            return this[getIndex(frequency)];
        }
        set
        {
            this[getIndex(frequency)] = value;
        }
    }

    /// <summary>
    /// Int arguments bind here and short arguments pick the frequency indexer, so a position held
    /// in a short must be cast to int.
    /// </summary>
    public double this[int index]
    {
        get
        {
            return base[index];
        }
        set
        {
            base[index] = value;
        }
    }

    private int getIndex(short frequency)
    {
        // Linear search that returns the first matching position, or -1 when the frequency is
        // absent.
        return frequencyset.ToList().IndexOf(frequency);
    }

    public bool HasFrequency(short frequency)
    {
        return frequencyset.Contains(frequency);
    }

    public int IndexOfFrequency(short frequency)
    {
        return getIndex(frequency);
    }

    /// <summary>
    /// Maps a list position back to its frequency, which relies on the values lining up with the
    /// set's order.
    /// </summary>
    public short FrequencyAt(int index)
    {
        return frequencyset[index];
    }
}
