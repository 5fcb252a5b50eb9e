/*
 * Reads an audiogram from AlgoInfoSpace when the instrument or serial number has no info-space
 * storage. When such storage exists, the request is passed to the Next reader in the chain. Each
 * read sets _Side, then ResetData clears the curve fields, loads the air, bone, LDL and MCL curves
 * for that side, and refines each one. The masked air and bone curves are then merged into their
 * unmasked curves before a DomainSupport.Audiogram is built. The instance fields carry data
 * between these steps of one read, so _Side must be set before ResetData runs.
 */
using CyveZo.Fuse.Common;
using CyveZo.Fuse.Support;
using System;
using System.Collections.Generic;
using CyveZo.Ratatosk.Numeric;
using System.Linq;

namespace CyveZo.Fuse.DeviceAccessLayer.InfoSpaceService
{
    public class LegacyAudiogramReader: AudiogramReaderBase
    {
        /// <summary>
        /// Frequency grid given to a curve that arrives with no assigned frequencies.
        /// </summary>
        private static double[] DefaultFrequencies = new double[] { 125.0, 250.0, 500.0, 750.0, 1000.0, 1500.0,
                                        2000.0, 3000.0, 4000.0, 6000.0, 8000.0 };

        #region Properties
        private SysCurve _AirConduction = null;
        private SysCurve _AirConductionMasked = null;

        private SysCurve _BoneConduction = null;
        private SysCurve _BoneConductionMasked = null;

        private SysCurve _LDL = null;
        private SysCurve _MCL = null;

        private EarSide _Side = EarSide.NO_EARS;

        #endregion

        #region Methods
        internal override DomainSupport.Audiogram Read(IRatatoskProduct instrument)
        {
            if (instrument == null) return null;

            DomainSupport.Audiogram result = null;

            try
            {
                // if the info space storage has been read, then this reader is redundant!
                if (InfoSpace.GetStorage(instrument) != null)
                {
                    // With storage present, this reader yields null when it has no successor.
                    return Next != null ? Next.Read(instrument) : null;
                }

                // The side comes from the instrument's identification field, so an unknown value
                // leads to reading curves for NO_EARS.
                _Side = InfoSpaceExtensions.GetSide(instrument);

                result = ResetData();

            }
            catch (Exception e)
            {
                ExceptionHandler.HandleException(e);
            }
            return result;
        }

        internal override DomainSupport.Audiogram Read(String serialNumber, EarSide side)
        {
            DomainSupport.Audiogram result = null;

            try
            {
                if (InfoSpace.GetStorage(serialNumber) != null)
                {
                    return Next != null ? Next.Read(serialNumber, side) : null;
                }

                _Side = side;

                result = ResetData();
            }
            catch (Exception e)
            {
                ExceptionHandler.HandleException(e);
            }

            return result;
        }

        /// <summary>
        /// Clearing every field first stops curves from an earlier read from surviving when a
        /// getter finds nothing or throws. The merge must come after all getters because it uses
        /// their refined results. LDL and MCL have no masked version and are passed through
        /// unmerged.
        /// </summary>
        private DomainSupport.Audiogram ResetData()
        {
            _AirConduction = null;
            _AirConductionMasked = null;

            _BoneConduction = null;
            _BoneConductionMasked = null;

            _LDL = null;
            _MCL = null;

            GetAirConductionCurves();
            GetBoneConductionCurves();
            GetLDLCurve();
            GetMCLCurve();

            _AirConduction = MergeCurves(_AirConductionMasked, _AirConduction, CurveTypes.AirConduction);
            _BoneConduction = MergeCurves(_BoneConductionMasked, _BoneConduction, CurveTypes.BoneConduction);

            return new DomainSupport.Audiogram(_Side) { UsingInSituCurves = false, AirConduction = _AirConduction, BoneConduction = _BoneConduction, LoudnessDiscomfort = _LDL, MostComfortable = _MCL };
        }

        /// <summary>
        /// Each getter catches its own exceptions, so one failing audiogram leaves only its curve
        /// null while the others still load.
        /// </summary>
        private void GetAirConductionCurves()
        {
            try
            {
                var curves = AlgoInfoSpace.GetAudiogram(_Side, "FittingSoftwareData.AudiogramThr");

                if (curves != null && curves.Count() > 0)
                {
                    _AirConduction = curves[0].ToSysCurve();
                    _AirConduction.Type = CurveTypes.AirConduction;
                    // The ref is needed because refining may replace the curve object, not just
                    // edit it.
                    RefineSysCurves(ref _AirConduction);
                    
                    if (curves.Count() == 2)
                    {
                        _AirConductionMasked = curves[1].ToSysCurve();
                        _AirConductionMasked.Type = CurveTypes.AirConduction_Masked;
                        RefineSysCurves(ref _AirConductionMasked);
                    }
                }
            }
            catch (Exception e)
            {
                ExceptionHandler.HandleException(e);
            }

        }

        private void GetBoneConductionCurves()
        {
            try
            {
                var curves = AlgoInfoSpace.GetAudiogram(_Side, "FittingSoftwareData.AudiogramBCL");

                if (curves != null && curves.Count() > 0)
                {
                    _BoneConduction = curves[0].ToSysCurve();
                    _BoneConduction.Type = CurveTypes.BoneConduction;
                    RefineSysCurves(ref _BoneConduction);

                    if (curves.Count() == 2)
                    {
                        _BoneConductionMasked = curves[1].ToSysCurve();
                        _BoneConductionMasked.Type = CurveTypes.BoneConduction_Masked;
                        RefineSysCurves(ref _BoneConductionMasked);
                    }
                }
            }
            catch (Exception e)
            {
                ExceptionHandler.HandleException(e);
            }

        }

        private void GetLDLCurve()
        {
            try
            {
                var curves = AlgoInfoSpace.GetAudiogram(_Side, "FittingSoftwareData.AudiogramLDL");

                if (curves != null && curves.Count() > 0)
                {
                    _LDL = curves[0].ToSysCurve();
                    _LDL.Type = CurveTypes.LDL;
                    RefineSysCurves(ref _LDL);
                }
            }
            catch (Exception e)
            {
                ExceptionHandler.HandleException(e);
            }

        }

        private void GetMCLCurve()
        {
            try
            {
                var curves = AlgoInfoSpace.GetAudiogram(_Side, "FittingSoftwareData.AudiogramMCL");

                if (curves != null && curves.Count() > 0)
                {
                    _MCL = curves[0].ToSysCurve();
                    _MCL.Type = CurveTypes.MCL;
                    RefineSysCurves(ref _MCL);
                }
            }
            catch (Exception e)
            {
                ExceptionHandler.HandleException(e);
            }

        }

        /// <summary>
        /// Same merge rule as in InfoSpaceHelper: unmasked pairs first, then IsMasked points from
        /// the masked curve override or add at their frequency.
        /// </summary>
        private SysCurve MergeCurves(SysCurve masked, SysCurve unMasked, CurveTypes type)
        {
            if (masked == null && unMasked == null) return null;

            SysCurve curve = new SysCurve(type);
            if (unMasked != null)
                curve.CopyPairs(unMasked);

            if (masked != null)
            {
                foreach (SysCurvePoint point in masked.Pairs.Values.Where(p => p.IsMasked))
                {
                    var frequency = point.Frequency;
                    var newPoint = point.Clone();

                    if (curve.Pairs.ContainsKey(frequency))
                        curve.Pairs[frequency] = newPoint;
                    else
                        curve.Pairs.Add(frequency, newPoint);
                }
            }
            return curve;
        }


        /// <summary>
        /// An empty curve becomes a new curve of the same type on the default frequencies, at input
        /// level DB65 and with every value NaN. Then every pair whose value is exactly 200 is
        /// removed. For example, 500→30 and 1000→200 leave only 500→30.
        /// </summary>
        private void RefineSysCurves(ref SysCurve curve)
        {
            if (curve == null)
                return;

            if (curve.AssignedFrequencies.Count == 0)
            {
                SysCurve replaceCurve = new SysCurve(DefaultFrequencies, curve.Type, InputLevels.DB65, double.NaN);
                curve = replaceCurve;
            }

            // Iterating over a copy of the keys lets pairs be removed without enumerating the
            // collection that is being changed.
            List<double> keys = new List<Double>(curve.Pairs.Keys);
            foreach (Double frequency in keys)// remove all invalid pairs
            {
                if (curve[frequency] == 200)
                    curve.Pairs.Remove(frequency);
            }
        }

        #endregion

    }
}
