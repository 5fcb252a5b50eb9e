/*
 * Supplies fixed feedback calibration data: two constants, a per-aid-type table of frequency,
 * offset, factor and curve index, and a pair of DFS curves over eleven frequencies. Both
 * collections are built on the first read of their property and cached in static fields, so all
 * callers share the same instances and see each other's changes. A table entry's CurveIndex picks
 * a curve from FeedbackCalculationCurve by its position in the list.
 */
namespace CyveZo.Fuse3.DomainSupport;

using System.Collections.Generic;
using CyveZo.XPlatform.Common;
using CyveZo.XPlatform.Curves;

public static class FeedbackCalibrationDefaults
{
    public const double DFSDuration = 10;
    public const double DFSMinReduction = 30;

    /// <summary>
    /// Frequencies both curves are created over; each value set below is keyed by one of them.
    /// </summary>
    readonly static short[] _DFSCalibrationFrequencies = new short[] { 125, 250, 500, 750, 1000, 1500, 2000, 3000, 4000, 6000, 8000 };

    static Dictionary<AidTypes, FeedBackCalculationInfo> _feedbackLevelCalculationInfo = default!;

    public static Dictionary<AidTypes, FeedBackCalculationInfo> FeedbackLevelCalculationInfo
    {
        get
        {
            // Built once on first read. Only these five aid types have entries. All of them use
            // frequency 2000, factor 0.25 and CurveIndex 1, and they differ only in offset: 70 for
            // the legacy file types and 64 for the rest.
            _feedbackLevelCalculationInfo ??= new()
            {
                { AidTypes.LegacyNHLeftFile,  new() { Frequency = 2000, Offset = 70, Factor = 0.25, CurveIndex = 1 } },
                { AidTypes.LegacyNHRightFile, new() { Frequency = 2000, Offset = 70, Factor = 0.25, CurveIndex = 1 } },

                { AidTypes.NHLeft,  new() { Frequency = 2000, Offset = 64, Factor = 0.25, CurveIndex = 1 } },
                { AidTypes.NHRight, new() { Frequency = 2000, Offset = 64, Factor = 0.25, CurveIndex = 1 } },

                { AidTypes.AidUnknown,    new() { Frequency = 2000, Offset = 64, Factor = 0.25, CurveIndex = 1 } },
            };

            return _feedbackLevelCalculationInfo;
        }
    }

    static List<DomainCurve> _feedbackCalculationCurve = default!;

    public static List<DomainCurve> FeedbackCalculationCurve
    {
        get
        {
            // The null test means the two curves are built and filled once, then reused.
            if (_feedbackCalculationCurve == null)
            {
                _feedbackCalculationCurve =
                [
                    new(CurveType.DFS, _DFSCalibrationFrequencies),
                    new(CurveType.DFS, _DFSCalibrationFrequencies)
                ];

                _feedbackCalculationCurve[0][125] = 22.7;
                _feedbackCalculationCurve[0][250] = 14.2;
                _feedbackCalculationCurve[0][500] = 9.8;
                _feedbackCalculationCurve[0][750] = 9.7;
                _feedbackCalculationCurve[0][1000] = 8.8;
                _feedbackCalculationCurve[0][1500] = 10.3;
                _feedbackCalculationCurve[0][2000] = 15;
                _feedbackCalculationCurve[0][3000] = 15;
                _feedbackCalculationCurve[0][4000] = 12.4;
                _feedbackCalculationCurve[0][6000] = 12.1;
                _feedbackCalculationCurve[0][8000] = 19.1;

                // Curve at index 1, the one each table entry selects; at every frequency its value
                // is higher than the index-0 curve's, e.g. 26.7 against 22.7 at 125.
                _feedbackCalculationCurve[1][125] = 26.7;
                _feedbackCalculationCurve[1][250] = 18.2;
                _feedbackCalculationCurve[1][500] = 14.8;
                _feedbackCalculationCurve[1][750] = 15.7;
                _feedbackCalculationCurve[1][1000] = 15.3;
                _feedbackCalculationCurve[1][1500] = 17.3;
                _feedbackCalculationCurve[1][2000] = 22;
                _feedbackCalculationCurve[1][3000] = 21.5;
                _feedbackCalculationCurve[1][4000] = 18.4;
                _feedbackCalculationCurve[1][6000] = 18.1;
                _feedbackCalculationCurve[1][8000] = 24.6;
            }

            return _feedbackCalculationCurve;
        }
    }
}

/// <summary>
/// Per-aid-type parameters; because this is a struct, a value read from the dictionary is a copy,
/// so changing it leaves the table entry as it was.
/// </summary>
public struct FeedBackCalculationInfo
{
    public short Frequency { get; set; }
    public double Offset { get; set; }
    public double Factor { get; set; }
    public int CurveIndex { get; set; }
}
