/*
 * Holds one audiogram point as a cell in a tree of header and data cells, placed by row and
 * column. Find walks the tree to reach the cell for a given curve type and frequency.
 */
using CyveZo.XPlatform.Curves;

namespace DRANOZA.Web.PatientManager.Models;

public class CurveCell
{
    public AudiogramPoint Point { get; set; }

    public int Row { get; set; }
    public int Column { get; set; }

    public bool IsHeader { get; set; }

    public string Label { get; set; }

    public List<CurveCell> ChildCells { get; }

    public AudiogramCurveType CurveType { get; set; }

    public double SanitizedIntensity
    {
        // Reads 0 when there is no point or when its intensity is NaN.
        get
        {
            return Point is null || double.IsNaN(Point.Intensity) 
                ? 0 
                : Point.Intensity;
        }
        // Clamps to the range -10 to 120 and drops any fraction, so 57.8 is stored as 57, -3.7 as
        // -3 and 130 as 120. NaN is stored unchanged.
        set { Point.Intensity = SanitizeValue(value); }
    }

    public CurveCell()
    {
        ChildCells = new List<CurveCell>();
    }

    private double SanitizeValue(double value)
    {
        var result = double.IsNaN(value)
            ? double.NaN
            : value < -10
                ? -10
                : value > 120
                ? 120
                : (int)value;

        return result;
    }

    public override string ToString()
    {
        return $"{Point}{this.Label}";
    }

    /// <summary>
    /// Searches depth first. Header cells never match, but their children are still searched, and
    /// the first match in child order is returned, or null if none matches.
    /// </summary>
    public CurveCell Find(AudiogramCurveType curveType, int frequency)
    {
        CurveCell result = null;
        if (!IsHeader && CurveType == curveType && Point.Frequency == frequency)
        {
            result = this;
        }
        else
        {
            foreach (var child in ChildCells)
            {
                result = child.Find(curveType, frequency);
                if (result is not null)
                {
                    break;
                }
            }
        }

        return result;
    }
}
