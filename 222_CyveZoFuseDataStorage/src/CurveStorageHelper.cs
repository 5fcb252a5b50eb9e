/*
 * Converts between the in-memory SysCurve type and its serializable SysCurveStorage form, point by
 * point. It copies frequency, intensity, masking intensity, masked and no-response values. Both
 * directions return null for a null input and skip null points, so a round trip keeps every
 * non-null point. PediatricPrefStorage uses it to store and restore its nHL-to-eHL curves.
 */
using System.Collections.Generic;

using GCC = CyveZo.Fuse.Common;
using CyveZo.Fuse.Support;

namespace CyveZo.Fuse.DataStorage
{
    public class CurveStorageHelper
    {
        #region GetSysCurveStorage

        public SysCurveStorage GetSysCurveStorage(GCC.SysCurve curve)
        {
            if (curve == null)
                return null;

            SysCurveStorage sysCurveStorage = new SysCurveStorage();
            sysCurveStorage.Points = new List<SysCurvePointStorage>();

            // Points come out in the enumeration order of Pairs.Values; the keys are not stored
            // separately, since each point carries its own Frequency.
            foreach (GCC.SysCurvePoint curvePoint in curve.Pairs.Values)
            {
                SysCurvePointStorage curvePointStorage = GetSysCurvePointStorage(curvePoint);
                if (curvePointStorage != null)
                    sysCurveStorage.Points.Add(curvePointStorage);
            }

            return sysCurveStorage;
        }

        private SysCurvePointStorage GetSysCurvePointStorage(GCC.SysCurvePoint point)
        {
            if (point == null)
                return null;

            return new SysCurvePointStorage()
            {
                Frequency = point.Frequency,
                Intensity = point.Intensity,
                MaskingIntensity = point.MaskingIntensity,
                IsMasked = point.IsMasked,
                NoResponse = point.IsNoResponse
            };
        }

        #endregion

        #region GetSysCurve
        public GCC.SysCurve GetSysCurve(SysCurveStorage storageCurve)
        {
            if (storageCurve == null)
                return null;

            GCC.SysCurve curve = new GCC.SysCurve();

            // A stored curve with null Points yields an empty SysCurve rather than null.
            if (storageCurve.Points != null)
            {
                foreach (SysCurvePointStorage curvePointStorage in storageCurve.Points)
                {
                    GCC.SysCurvePoint curvePoint = GetSysCurvePoint(curvePointStorage);
                    // Each restored point is keyed by its own Frequency, so the Pairs key always
                    // matches the point's Frequency field.
                    if (curvePoint != null)
                        curve.Pairs.Add(curvePoint.Frequency, curvePoint);
                }
            }

            return curve;
        }

        private GCC.SysCurvePoint GetSysCurvePoint(SysCurvePointStorage storagePoint)
        {
            if (storagePoint == null)
                return null;

            // Frequency goes through the constructor, and NoResponse maps back to IsNoResponse.
            return new GCC.SysCurvePoint(storagePoint.Frequency)
            {
                Intensity = storagePoint.Intensity,
                MaskingIntensity = storagePoint.MaskingIntensity,
                IsMasked = storagePoint.IsMasked,
                IsNoResponse = storagePoint.NoResponse
            };
        }

        #endregion
    }
}
