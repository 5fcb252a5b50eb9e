/*
 * Extension helpers that remove, clear or replace curves in an observable curve collection,
 * matching domain curves by curve type and input level. Each helper does nothing when the
 * collection is null.
 */
using CyveZo.XPlatform.Common;
using CyveZo.XPlatform.Curves;
using System.Collections.ObjectModel;
namespace CyveZo.Fuse2.UICommon
{
    internal static class ChartExtentions
    {
        internal static void ClearCurve(this ObservableCollection<ICurve> curves, CurveType curveType, InputLevel level)
        {
            if (curves != null)
            {
                for (int i = 0; i < curves.Count; i++)
                {
                    if (curves[i] is IDomainCurve domainCurve && domainCurve.CurveType == curveType && domainCurve.SoundInputLevel == level)
                    {
                        curves.Remove(domainCurve);
                        // Step back because Remove shifted the following items down one index;
                        // without this, the item after a removed one would be skipped.
                        i--;
                    }
                }
            }
        }

        internal static void ClearCurves(this ObservableCollection<ICurve> curves, CurveType curveType)
        {
            if (curves != null)
            {
                for (int i = 0; i < curves.Count; i++)
                {
                    if (curves[i] is IDomainCurve domainCurve && domainCurve.CurveType == curveType)
                    {
                        curves.Remove(domainCurve);
                        i--;
                    }
                }
            }
        }

        internal static void ClearCurves(this ObservableCollection<ICurve> curves)
        {
            if (curves != null)
            {
                foreach (var curve in curves)
                {
                    // Each curve's points are cleared before the collection is, so the curve
                    // objects end up empty as well as removed.
                    curve?.CurvePoints?.Clear();
                }

                curves.Clear();
            }
        }

        /// <summary>
        /// Replaces the first curve with the same input level and curve type in place, keeping its
        /// position, or appends the curve when none matches. A null curve, or one with no points,
        /// leaves the collection unchanged.
        /// </summary>
        internal static void UpdateCurve(this ObservableCollection<ICurve> curves, IDomainCurve curve)
        {
            if (curves != null)
            {
                if (curve?.CurvePoints is not null && curve.CurvePoints.Count > 0)
                {
                    var replaceCurve = false;
                    for (int i = 0; i < curves.Count; i++)
                    {
                        if (curves[i] is IDomainCurve c && c.SoundInputLevel == curve.SoundInputLevel && c.CurveType == curve.CurveType)
                        {
                            curves[i] = curve;
                            replaceCurve = true;
                            break;
                        }
                    }

                    if (replaceCurve == false)
                    {
                        curves.Add(curve);
                    }
                }
            }
        }
    }
}
