/*
 * Turns an audiogram into a grid of CurveCell objects. GetAudiogramGridCells makes one header cell
 * per row, ordered All, AC, BC, MCL, UCL, and fills each with child cells from GenerateCurveRow,
 * one per frequency. The first row, typed None, holds only frequency labels; the other rows take
 * points from the curve that GetCurve selects.
 */
using DRANOZA.Web.PatientManager.Models;
using CyveZo.XPlatform.Curves;

namespace DRANOZA.Web.PatientManager;

public static class AudiogramDataCreator
{
    /// <summary>
    /// Test frequencies in ascending order; index i becomes grid column i + 1, because column 0
    /// holds the row header.
    /// </summary>
    private static short[] _Frequencies = new short[] { 125, 250, 500, 750, 1000, 1500, 2000, 3000, 4000, 6000, 8000 };

    public static IEnumerable<CurveCell> GetAudiogramGridCells(Audiogram audiogram, string allText = "All")
    {
        var cells = new List<CurveCell>();

        var curveTypes = new List<(string CurveTypeLabel, AudiogramCurveType CurveType)> { (allText, AudiogramCurveType.None), ("AC", AudiogramCurveType.AirConduction), ("BC", AudiogramCurveType.BoneConduction), ("MCL", AudiogramCurveType.MostComfortable), ("UCL", AudiogramCurveType.UCL) };

        foreach (var (CurveTypeLabel, CurveType) in curveTypes)
        {
            // Row is the pair's position in curveTypes, 0 for the allText row through 4 for UCL;
            // each pair is distinct, so each row index is unique.
            var cell = new CurveCell() { Row = curveTypes.FindIndex(a => a.Equals((CurveTypeLabel, CurveType))), IsHeader = true, Column = 0, Label = CurveTypeLabel, CurveType = CurveType };

            cell.ChildCells.AddRange(GenerateCurveRow(curveTypes.FindIndex(a => a.Equals((CurveTypeLabel, CurveType))), audiogram, CurveType, useFrequencyAsLabel: CurveType == AudiogramCurveType.None));

            cells.Add(cell);
        }

        return cells;
    }

    private static List<CurveCell> GenerateCurveRow(int row, Audiogram audiogram, AudiogramCurveType curveType, bool useFrequencyAsLabel)
    {
        var cells = new List<CurveCell>();

        for (var i = 0; i < _Frequencies.Length; i++)
        {
            var frequency = _Frequencies[i];
            var column = i + 1;

            // Only the frequency row shows text, e.g. 1500 gives "1.5K", 1000 gives "1K" and 750
            // gives "750"; curve rows get "0".
            var label = useFrequencyAsLabel
                ? frequency >= 1000
                    ? $"{frequency / 1000.0}K"
                    : $"{frequency}"
                : "0";

            AudiogramPoint? point = default;

            if (curveType != AudiogramCurveType.None)
            {
                var curve = GetCurve(audiogram, curveType);
                // A frequency missing from the curve, or a match that is not an AudiogramPoint,
                // yields a new point at that frequency with NaN as its value.
                point = curve.CurvePoints.FirstOrDefault(p => p.Frequency == frequency) as AudiogramPoint ?? new(frequency, double.NaN);
            }

            cells.Add(new CurveCell() { Row = row, Column = column, CurveType = curveType, Point = point, Label = label, IsHeader = useFrequencyAsLabel });
        }

        return cells;
    }

    /// <summary>
    /// None or any other unmapped type throws, so callers must skip None, as GenerateCurveRow does.
    /// </summary>
    private static IAudiogramCurve GetCurve(Audiogram audiogram, AudiogramCurveType curveType)
    {
        return curveType switch
        {
            AudiogramCurveType.AirConduction => audiogram.AirConduction,
            AudiogramCurveType.BoneConduction => audiogram.BoneConduction,
            AudiogramCurveType.UCL => audiogram.UnComfortableLevel,
            AudiogramCurveType.MostComfortable => audiogram.MostComfortable,
            _ => throw new InvalidOperationException()
        };
    }
}
