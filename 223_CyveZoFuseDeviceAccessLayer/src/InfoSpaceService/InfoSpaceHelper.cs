/*
 * Builds the compressed info-space bytes for one ear from a dictionary of curve arrays keyed by
 * audiogram name. Each known key is turned into an unmasked and optionally a masked SysCurve, and
 * both are typed. Air and bone curves are then merged so masked points override unmasked ones at
 * the same frequency. The resulting curves go through CurveStorageHelper into the storage's
 * Audiogram, together with the side and dates, and the storage is serialized with ToByteArray.
 * Null is returned for an unsupported side, an empty or null dictionary, or any exception.
 */
using CyveZo.Fuse.Common;
using CyveZo.Fuse.Support;
using System;
using System.Collections.Generic;
using CyveZo.Fuse.DataStorage;
using CyveZo.Ratatosk.Numeric;
using System.Linq;

namespace CyveZo.Fuse.DeviceAccessLayer.InfoSpaceService
{
    public class InfoSpaceHelper
    {

        /// <summary>
        /// The result is either null or the deflate-compressed binary XML from ToByteArray, which
        /// ToInfoSpaceStorage can read back.
        /// </summary>
        public static Byte[] ConvertToInfoSpaceStorage(EarSide side, Dictionary<string, Curve[]> InstrumentAudiograms, DateTime FirstFittingDate, DateTimeOffset dateModified)
        {
            Byte[] storage = null;

            SysCurve curve = null;
            SysCurve curveMasked = null;

            SysCurve bcurve = null;
            SysCurve bcurveMasked = null;

            SysCurve ldlCurve = null;
            SysCurve ldlCurveMasked = null;

            SysCurve mclCurve = null;
            SysCurve mclCurveMasked = null;

            // An audiogram here describes exactly one ear, so both-ears and no-ear requests
            // produce no storage.
            if (side == EarSide.BOTH_EARS || side == EarSide.NO_EARS) return null;

            CurveStorageHelper curveStorageHelper = new CurveStorageHelper();

            try
            {
                var infoSpace = new InfoSpaceStorage();

                // With no audiograms nothing is serialized, so storage stays null rather than
                // becoming an empty storage.
                if (curveStorageHelper != null && InstrumentAudiograms != null && InstrumentAudiograms.Count() > 0)
                {
                    foreach (string key in InstrumentAudiograms.Keys)
                    {
                        // Keys that match none of these cases are skipped silently, and their
                        // curve variables stay null.
                        switch (key)
                        {
                            #region Air
                            case "FittingSoftwareData.AudiogramThr":
                                ConvertToCurrentSysCurve(InstrumentAudiograms["FittingSoftwareData.AudiogramThr"], ref curve, ref curveMasked);
                                if (curve != null)
                                    curve.Type = CurveTypes.AirConduction;
                                if (curveMasked != null)
                                    curveMasked.Type = CurveTypes.AirConduction_Masked;

                                // Example: unmasked 500→20 and 1000→30 plus a masked point 1000→40
                                // flagged IsMasked gives 500→20, 1000→40, typed AirConduction.
                                curve = MergeCurves(curveMasked, curve, CurveTypes.AirConduction);
                                break;
                            #endregion

                            #region Bone
                            case "FittingSoftwareData.AudiogramBCL":
                                ConvertToCurrentSysCurve(InstrumentAudiograms["FittingSoftwareData.AudiogramBCL"], ref bcurve, ref bcurveMasked);

                                if (bcurve != null)
                                    bcurve.Type = CurveTypes.BoneConduction;
                                if (bcurveMasked != null)
                                    bcurveMasked.Type = CurveTypes.BoneConduction_Masked;

                                bcurve = MergeCurves(bcurveMasked, bcurve, CurveTypes.BoneConduction);
                                break;
                            #endregion

                            #region LDL

                            case "FittingSoftwareData.AudiogramLDL":
                                ConvertToCurrentSysCurve(InstrumentAudiograms["FittingSoftwareData.AudiogramLDL"], ref ldlCurve, ref ldlCurveMasked);

                                // wihout masked curves there is no need to merge them
                                if (ldlCurve != null)
                                    ldlCurve.Type = CurveTypes.LDL;
                                break;

                            #endregion

                            #region MCL
                            case "FittingSoftwareData.AudiogramMCL":
                                ConvertToCurrentSysCurve(InstrumentAudiograms["FittingSoftwareData.AudiogramMCL"], ref mclCurve, ref mclCurveMasked);

                                // wihout masked curves there is no need to merge them
                                if (mclCurve != null)
                                    mclCurve.Type = CurveTypes.MCL;

                                break;
                                #endregion
                        }
                    }

                    if (infoSpace.Audiogram != null)
                    {
                        infoSpace.Audiogram.Side = side;
                        // The default DateTimeOffset.MinValue is kept as DateTime.MinValue; any
                        // other value is stored as its UTC time.
                        infoSpace.Audiogram.CreationDate = dateModified == DateTimeOffset.MinValue ? DateTime.MinValue : dateModified.UtcDateTime;
                        infoSpace.Audiogram.UsingInSituCurves = false;

                        infoSpace.Audiogram.AirConduction = curveStorageHelper.GetSysCurveStorage(curve);
                        infoSpace.Audiogram.BoneConduction = curveStorageHelper.GetSysCurveStorage(bcurve);
                        infoSpace.Audiogram.LDL = curveStorageHelper.GetSysCurveStorage(ldlCurve);
                        infoSpace.Audiogram.MCL = curveStorageHelper.GetSysCurveStorage(mclCurve);
                    }

                    infoSpace.FirstFittingDate = FirstFittingDate;

                    storage = infoSpace.ToByteArray();

                }
            }
            catch (Exception error)
            {
                ExceptionHandler.HandleException(error);
            }
            finally
            {
                curveStorageHelper = null;
            }
            return storage;
        }

        /// <summary>
        /// Element 0 is the unmasked curve. Element 1 is taken as the masked curve only when the
        /// array has exactly two entries, so with three or more the masked reference is left as it
        /// was.
        /// </summary>
        private static void ConvertToCurrentSysCurve(Curve[] instrumentAudSysCurve, ref SysCurve curve, ref SysCurve curveMasked)
        {
            if (instrumentAudSysCurve != null && instrumentAudSysCurve.Count() > 0)
            {
                curve = instrumentAudSysCurve[0].ToSysCurve();

                if (instrumentAudSysCurve.Count() == 2)
                    curveMasked = instrumentAudSysCurve[1].ToSysCurve();
            }
        }

        /// <summary>
        /// Builds a new curve of the given type, so neither input is changed. Unmasked pairs are
        /// copied first, then every masked-curve point flagged IsMasked replaces or adds the pair
        /// at its frequency. Unflagged points in the masked curve are ignored.
        /// </summary>
        private static SysCurve MergeCurves(SysCurve masked, SysCurve unMasked, CurveTypes type)
        {
            // When both are absent the result stays null, so a missing audiogram is stored as
            // missing, not as an empty curve.
            if (masked == null && unMasked == null) return null;

            SysCurve curve = new SysCurve(type);
            if (unMasked != null) curve.CopyPairs(unMasked);

            if (masked != null)
            {
                foreach (var point in masked.Pairs.Values.Where(p => p.IsMasked))
                {
                    double frequency = point.Frequency;
                    // Cloning keeps the merged curve from sharing point objects with the masked
                    // curve.
                    var newPoint = point.Clone();

                    if (curve.Pairs.ContainsKey(frequency))
                        curve.Pairs[frequency] = newPoint;
                    else
                        curve.Pairs.Add(frequency, newPoint);
                }
            }
            return curve;
        }

        private static void RemoveInvalidPoints(SysCurve curve)
        {
            if (curve == null) return;

            List<double> keys = new List<Double>(curve.Pairs.Keys);
            foreach (double frequency in keys)
            {
                if (curve[frequency] == 200)
                    curve[frequency] = double.NaN;
            }
        }

    }
}
