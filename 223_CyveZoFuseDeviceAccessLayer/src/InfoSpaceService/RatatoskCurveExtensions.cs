/*
 * Converts between Ratatosk numeric curves and SysCurve or CurveCollection. On the way in, it
 * turns the 200 marker back into NaN, undoing what the writers store for missing points.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using CyveZo.Fuse.Common;
using CyveZo.Fuse.DomainSupport;
using CyveZo.Fuse.Support;

namespace CyveZo.Fuse.DeviceAccessLayer.InfoSpaceService
{
    public static class RatatoskCurveExtensions
    {
        public static SysCurve ToSysCurve(this Ratatosk.Numeric.Curve curve)
        {
            if (curve == null)
                return null;

            SysCurve newcurve = null;

            try
            {
                // Any failure in conversion goes to the handler, and the method returns null.
                var pairs = curve.Pairs.ToCurvePairs();
                var curvetemp = new SysCurve(pairs);

                // A point whose value is exactly 200 becomes NaN. For example, pairs (500, 40) and
                // (1000, 200) give 40 and NaN.
                for(int ix = curvetemp.Pairs.Count - 1; ix >=0 ; ix-- )
                {
                    var frequency = curvetemp.Pairs.Keys[ix];
                    if (curvetemp[frequency] == 200d)
                        curvetemp[frequency] = double.NaN;
                }

                newcurve = curvetemp;
            }
            catch (Exception e)
            { ExceptionHandler.HandleException(e); }

            return newcurve;
        }

        public static Ratatosk.Numeric.Curve[] ToAlgoCurve(this CurveCollection curveCollection)
        {
            List<Ratatosk.Numeric.Curve> curves = new List<Ratatosk.Numeric.Curve>();
            // Null curves and curves without pairs are skipped, so the array can be shorter than
            // the collection. No 200 markers are added here.
            foreach (SysCurve curve in curveCollection)
            {
                if (curve != null && curve.Pairs != null)
                {
                    var pairs = curve.Pairs.ToCurvePairs();
                    Ratatosk.Numeric.Curve newcurve = new Ratatosk.Numeric.Curve(pairs);
                    curves.Add(newcurve);
                }
            }
            return curves.ToArray();
        }

        public static CurveCollection ToCurveCollection(this Ratatosk.Numeric.Curve[] curveCollection)
        {
            var collection = new CurveCollection();

            // A null entry in the array becomes a null entry in the collection, because ToSysCurve
            // returns null for null. A null array throws.
            foreach (var curve in curveCollection)
            {
                var sysCurve = curve.ToSysCurve();
                collection.Add(sysCurve);
            }

            return collection;
        }
    }
}
