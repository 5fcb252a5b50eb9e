/*
 * Turns a curve collection into view models and rebuilds curves on a fixed set of ten frequencies.
 * PopulateList picks up to four curves by input level, skipping any that are absent or not a
 * DomainCurve. The single-curve TrimToDefaultFrequencies copies the curve's type and input level
 * and takes one point per default frequency, filling gaps with zero intensity. The collection
 * overload applies it to each curve. A null input gives an empty list, a default curve or an empty
 * collection rather than null.
 */
using CyveZo.XPlatform.Common;
using CyveZo.XPlatform.Curves;
using System.Collections.Generic;
using System.Linq;
using TargetAndResponseViewer.ViewModels;

namespace TargetAndResponseViewer.Support
{
    // Support static class to extract CurveViewModels or CurveCollection filtered by default Frequencies
    public static class CurveHelper
    {
        #region *** Private Members ***

        // Default set of frequencies supported
        private static readonly short[] _DefaultFrequencies = new short[] { 250, 500, 750, 1000, 1500, 2000, 3000, 4000, 6000, 8000 };

        #endregion

        #region *** Public Methods ***

        // Extracts a List<CurveViewModel> from given CurveCollection
        public static List<CurveViewModel> PopulateList(CurveCollection curves)
        {
            List<CurveViewModel> lstCurves = new List<CurveViewModel>();
            if (curves != null)
            {
                // The as casts give null for any curve that is not a DomainCurve, so the checks
                // below drop it.
                DomainCurve crv65 = curves.GetCurveByInputLevel(InputLevel.Medium) as DomainCurve;
                DomainCurve crv80 = curves.GetCurveByInputLevel(InputLevel.Loud) as DomainCurve;
                DomainCurve crv90 = curves.GetCurveByInputLevel(InputLevel.MPO) as DomainCurve;
                DomainCurve crv50 = curves.GetCurveByInputLevel(InputLevel.Soft) as DomainCurve;

                // The order of these adds fixes the list order as medium, loud, MPO, then soft,
                // which is not ascending level.
                if (crv65 != null)
                {
                    lstCurves.Add(new CurveViewModel(crv65));
                }

                if (crv80 != null)
                {
                    lstCurves.Add(new CurveViewModel(crv80));
                }

                if (crv90 != null)
                {
                    lstCurves.Add(new CurveViewModel(crv90));
                }

                if (crv50 != null)
                {
                    lstCurves.Add(new CurveViewModel(crv50));
                }
            }

            return lstCurves;
        }

        // Extracts a DomainCurve filtered by default Frequencies
        public static DomainCurve TrimToDefaultFrequencies(DomainCurve curve)
        {
            // A null input returns this default-constructed curve, so callers never receive null.
            DomainCurve crv = new DomainCurve();
            if (curve != null)
            {
                crv = new DomainCurve(curve.CurveType, curve.SoundInputLevel);
                // Output points follow the default frequency order. For example, a curve with
                // points at 500 and 1200 gives ten points: 500 keeps its intensity, 1200 is
                // dropped, and the other nine get zero.
                foreach (short frequency in _DefaultFrequencies)
                {
                    // If several points share a frequency, only the first one is used.
                    IPoint pt = curve.CurvePoints.FirstOrDefault(p => p.Frequency == frequency);
                    if (pt != null)
                    {
                        // A new DomainPoint is built, so the result does not hold the source's
                        // point objects.
                        pt = new DomainPoint(frequency, pt.Intensity);
                    }
                    else
                    {
                        pt = new DomainPoint(frequency, 0);
                    }

                    crv.CurvePoints.Add(pt);
                }
            }

            return crv;
        }

        // extracts a CurveCollection filtered by default Frequencies
        public static CurveCollection TrimToDefaultFrequencies(CurveCollection curves)
        {
            CurveCollection crvs = new CurveCollection();
            if (curves != null)
            {
                // A null element passes through as a default curve because of the null check in
                // the single-curve overload.
                foreach (DomainCurve crv in curves)
                {
                    DomainCurve crvNew = TrimToDefaultFrequencies(crv);
                    crvs.Add(crvNew);
                }
            }

            return crvs;
        }

        #endregion
    }
}
