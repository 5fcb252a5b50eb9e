using System;
using System.Collections.Generic;
using System.Linq;

using CyveZo.Fuse.FittingRules;
using DomainSupport = CyveZo.Fuse.DomainSupport;
using FuseCommon = CyveZo.Fuse.Common;

namespace CyveZo.Fuse.Domain
{
    /// <summary>
    /// DSL 5 compatible wrapper helper class
    /// </summary>
    public class FuseDSLv5WrapperHelper : IDisposable
    {
        /// <summary>
        /// Sentinel for a frequency with no value; every curve handed to the wrapper is pre-filled
        /// with it, so unmeasured points reach the engine as this marker, never as zero.
        /// </summary>
        private const double NoPoint = -999.9;
        /// <summary>
        /// Every value copied into the wrapper is clamped to the range -10 to 130; for example 140
        /// becomes 130 and -20 becomes -10.
        /// </summary>
        private const double DSLMinLimit = -10.0;
        private const double DSLMaxLimit = 130.0;

        private FittingRules.FuseDsl5Wrapper _DSLWrapper;
        /// <summary>
        /// True only while GetHearingLossLevelsIndbSPL runs; it makes conventional air-conduction
        /// curves interpolate their gaps before they are copied.
        /// </summary>
        private Boolean _InterpolateMissingPoints;
        /// <summary>
        /// Chooses between the in-situ and the conventional air-conduction curve, and is set by
        /// each public method before InitializeWrapperMembers reads it.
        /// </summary>
        private Boolean _UsingInsitu;

        public FuseDSLv5WrapperHelper()
        {
            _DSLWrapper = new FuseDsl5Wrapper();
        }

        #region Private Methods

        /// <summary>
        /// Populates incoming curve into the wrapper
        /// </summary>
        /// <param name="curveMeasured">Measured recd or reug curve</param>
        /// <param name="dataType">Recd or reug</param>
        private void SetMeasuredCurveValues(FuseCommon.SysCurve curveMeasured, FuseCommon.RemDataType dataType)
        {
            if (_DSLWrapper != null)
            {
                // The full DSL frequency grid filled with NoPoint, so the wrapper always gets a
                // list of the same length even if the curve is null or empty.
                FuseCommon.SysCurve fromDatabaseFormatHigh = new FuseCommon.SysCurve(FuseCommon.FittingRuleConstants.DSLFrequencies, FuseCommon.CurveTypes.Undefined, FuseCommon.InputLevels.Undefined, NoPoint);

                if (curveMeasured != null && curveMeasured.AssignedFrequencies.Count() > 0)
                {
                    foreach (double freq in FuseCommon.FittingRuleConstants.DSLFrequencies)
                    {
                        if (curveMeasured.AssignedFrequencies.Contains(freq))
                        {
                            // Only frequencies found on both grids are copied; any other frequency
                            // keeps NoPoint.
                            fromDatabaseFormatHigh[freq] = Math.Min(Math.Max(curveMeasured[freq], DSLMinLimit), DSLMaxLimit);
                        }
                    }
                }

                //sets the ream dta point
                if (dataType == FuseCommon.RemDataType.RECD)
                {
                    // A null or unused measurement still overwrites the previous one with an
                    // all-NoPoint list, so data from an earlier call or the other ear is not left
                    // behind.
                    _DSLWrapper.MeasuredRECD = new List<double>(fromDatabaseFormatHigh.GetIntensities());
                }
                else
                {
                    _DSLWrapper.MeasuredREUG = new List<double>(fromDatabaseFormatHigh.GetIntensities());
                }
            }
        }

        /// <summary>
        /// Sets the recd and reug data into the dsl wrapper
        /// </summary>
        /// <param name="side">Ear side for which test box data has to be extracted</param>
        private void InititalizeRealEarMeasurementData(FuseCommon.EarSide side)
        {
            // Without a definite left or right side, the RECD, REUG and transducer values already
            // in the wrapper are not changed.
            if (side != FuseCommon.EarSide.NO_EARS && side != FuseCommon.EarSide.NO_EARS && _DSLWrapper != null)
            {
                //extract the recd/reug measurement.
                FuseCommon.RealEarMeasurementData recdMeasurment = (side == FuseCommon.EarSide.RIGHT_EAR) ? Session.Instance.RECDRight : Session.Instance.RECDLeft;

                FuseCommon.RealEarMeasurementData reugMeasurment = (side == FuseCommon.EarSide.RIGHT_EAR) ? Session.Instance.REUGRight : Session.Instance.REUGLeft;

                //Sets the values into the variable.
                if (recdMeasurment != null)
                {
                    _DSLWrapper.RecdTransducer = recdMeasurment.Transducer;

                    // A curve that exists but is not marked as used is sent as all NoPoint; the
                    // transducer is still set.
                    if (recdMeasurment.UsingMeasured && recdMeasurment.Measured != null)
                        SetMeasuredCurveValues(recdMeasurment.Measured.Clone(), FuseCommon.RemDataType.RECD);
                    else
                        SetMeasuredCurveValues(null, FuseCommon.RemDataType.RECD);
                }

                if (reugMeasurment != null)
                {
                    _DSLWrapper.ReugTransducer = reugMeasurment.Transducer;

                    if (reugMeasurment.UsingMeasured && reugMeasurment.Measured != null)
                        SetMeasuredCurveValues(reugMeasurment.Measured.Clone(), FuseCommon.RemDataType.REUG);
                    else
                        SetMeasuredCurveValues(null, FuseCommon.RemDataType.REUG);
                }
            }
        }

        /// <summary>
        /// Gets the single curve (ac, insitu ac, bc, ldl) frmo the audiogram>
        /// , necessary paddings are done along with the nopoint marker.
        /// </summary>
        /// <param name="audiogram">audiogram</param>
        /// <param name="curveType">CurveType to look into</param>
        /// <returns>SysCurve</returns>
        private FuseCommon.SysCurve GetCurveFromAudiogram(Fuse.DomainSupport.Audiogram audiogram, FuseCommon.CurveTypes curveType)
        {
            FuseCommon.SysCurve resultCurve = new FuseCommon.SysCurve(FuseCommon.FittingRuleConstants.DSLFrequencies, curveType, FuseCommon.InputLevels.Undefined, NoPoint);

            if (curveType == FuseCommon.CurveTypes.AirConduction || curveType == FuseCommon.CurveTypes.InSituAirConduction || curveType == FuseCommon.CurveTypes.BoneConduction || curveType == FuseCommon.CurveTypes.UCL)
            {
                FuseCommon.SysCurve curveRead = null;

                switch (curveType)
                {
                    case FuseCommon.CurveTypes.AirConduction:
                        if (audiogram.GetConventionalACCurve() != null)
                            curveRead = audiogram.GetConventionalACCurve().Clone();
                        break;
                    case FuseCommon.CurveTypes.InSituAirConduction:
                        if (audiogram.GetInSituACCurve() != null)
                            curveRead = audiogram.GetInSituACCurve().Clone();
                        break;
                    case FuseCommon.CurveTypes.BoneConduction:
                        if (audiogram.BoneConduction != null)
                            curveRead = audiogram.BoneConduction.Clone();
                        break;
                    case FuseCommon.CurveTypes.UCL:
                        if (audiogram.LoudnessDiscomfort != null)
                            curveRead = audiogram.LoudnessDiscomfort.Clone();
                        break;
                    default:
                        break;
                }

                if (curveRead != null)
                {
                    // Only conventional air conduction is prepared; in-situ, bone and discomfort
                    // curves are sent unchanged. Prepare runs on the clone, so the audiogram is
                    // not changed.
                    if (curveRead.Type == FuseCommon.CurveTypes.AirConduction && _InterpolateMissingPoints)//hl for impulse noise
                    {
                        //prepare the curve
                        curveRead.Prepare();
                    }

                    foreach (double freq in FuseCommon.FittingRuleConstants.DSLFrequencies)
                    {
                        if (curveRead.AssignedFrequencies.Contains(freq))//to keep spd and spl frequency points together
                            resultCurve[freq] = Math.Min(Math.Max(curveRead[freq], DSLMinLimit), DSLMaxLimit);
                    }
                }
            }
            return resultCurve;
        }

        /// <summary>
        /// Sets the required wrapper members.
        /// </summary>
        /// <param name="audiogram">Audiogram from database</param>
        /// <param name="transducer">Audiometric measurement transducer</param>
        private void InitializeWrapperMembers(Fuse.DomainSupport.Audiogram audiogram, FuseCommon.Transducer transducer, FuseCommon.AidTypes hiStyle, Int16 ageInMonths, FuseCommon.AudiometricMeasurement measuredIn)
        {
            if (_DSLWrapper != null && audiogram != null)
            {
                // In-situ and conventional air conduction go into the same AirConduction slot, so
                // _UsingInsitu has to be set before this runs.
                FuseCommon.SysCurve AsVAC = _UsingInsitu ? GetCurveFromAudiogram(audiogram, FuseCommon.CurveTypes.InSituAirConduction) : GetCurveFromAudiogram(audiogram, FuseCommon.CurveTypes.AirConduction);
                FuseCommon.SysCurve BC = GetCurveFromAudiogram(audiogram, FuseCommon.CurveTypes.BoneConduction);
                FuseCommon.SysCurve UCL = GetCurveFromAudiogram(audiogram, FuseCommon.CurveTypes.UCL);

                _DSLWrapper.AirConduction = new List<double>(AsVAC.GetIntensities());
                _DSLWrapper.BoneConduction = new List<double>(BC.GetIntensities());
                _DSLWrapper.LoudnessDiscomfort = new List<double>(UCL.GetIntensities());

                _DSLWrapper.AudiometricTransducer = transducer;
                _DSLWrapper.AidType = hiStyle;
                _DSLWrapper.AgeinMonths = ageInMonths;
                _DSLWrapper.MeasuredIn = measuredIn;

                //sets the recd, reug
                InititalizeRealEarMeasurementData(audiogram.EarSide);
            }
        }
        #endregion

        #region Public Methods

        /// <summary>
        /// To get the adult equivalent hearing threasold curve.
        /// </summary>
        /// <param name="audiogram">audiogram</param>
        /// <param name="curveType">CurveType to look into</param>
        /// <returns>Values of SPLs</returns>
        public FuseCommon.SysCurve GetAdultEquivalentHearingLoss(Fuse.DomainSupport.Audiogram audiogram, FuseCommon.CurveTypes curveType, FuseCommon.Transducer transducer, FuseCommon.AidTypes hiStyle, Int16 ageInMonths, FuseCommon.AudiometricMeasurement measuredIn)
        {
            FuseCommon.SysCurve resultCurve = null;
            FuseCommon.SysCurve hlLevels = null;
            // Has to be set before InitializeWrapperMembers, which picks the air-conduction curve
            // from it.
            _UsingInsitu = curveType == FuseCommon.CurveTypes.InSituAirConduction;
            InitializeWrapperMembers(audiogram, transducer, hiStyle, ageInMonths, measuredIn);
            FuseCommon.SysCurve readCurve = GetCurveFromAudiogram(audiogram, curveType);

            if ((curveType == FuseCommon.CurveTypes.AirConduction || curveType == FuseCommon.CurveTypes.InSituAirConduction))
            {
                // Always computed with the RECD-based path (false), not the 2cc coupler.
                hlLevels = _DSLWrapper.GetThreasoldsIndbSPL(false);
            }
            else
            {
                // For any other curve type the audiogram's raw discomfort curve is used, not a
                // wrapper result; if it is null, the method returns null.
                hlLevels = audiogram.LoudnessDiscomfort;
            }

            if (hlLevels != null)
            {
                resultCurve = new FuseCommon.SysCurve(curveType);

                int corIndex = 0;
                double resultValue = 0.0;
                    foreach(double freq in FuseCommon.FittingRuleConstants.DSLFrequencies)
                {
                    // Only frequencies that hold a real value in the requested curve appear in the
                    // result, so the result can have fewer points than the DSL grid.
                    if (readCurve.AssignedFrequencies.Contains(freq) && readCurve[freq] != NoPoint)
                    {
                        // The correction is picked by where freq falls in readCurve's own pairs.
                        // readCurve is built on the DSL grid, so this lines up with
                        // DSLADULTCORRECTIONSDBSPL.
                        corIndex = readCurve.Pairs.IndexOfKey(freq);

                        // The adult correction for this frequency is subtracted; for example an
                        // SPL of 60 with a correction of 12 gives 48 before rounding.
                        resultValue = hlLevels[freq] - FuseCommon.FittingRuleConstants.DSLADULTCORRECTIONSDBSPL[corIndex];

                        resultCurve.Pairs.Add(freq, new FuseCommon.SysCurvePoint(freq, resultValue));
                    }
                }

                if (resultCurve != null)
                    resultCurve.ConvertToIntegers();
            }

            return resultCurve;
        }

        #region DSL wrapper public methosd
        /// <summary>
        /// Gets the estimated recd values
        /// </summary>
        /// <param name="dataType">reug or recd</param>
        /// <param name="transducer">tranducer being used</param>
        /// <param name="ageinMonths">age in months</param>
        /// <returns>curve with padding of no points</returns>
        public FuseCommon.SysCurve GetEstimatedValues(FuseCommon.RemDataType dataType, FuseCommon.Acoustic_Transform_Procedures transducer, Int16 ageinMonths)
        {
            FuseCommon.SysCurve resultCurve = null;

            // Only the age is set here; the curves from the last Initialize call stay in the
            // wrapper.
            _DSLWrapper.AgeinMonths = ageinMonths;

            if (dataType == FuseCommon.RemDataType.RECD)
            {
                resultCurve = _DSLWrapper.GetEstimatedRecd(transducer);
            }
            else
            {
                resultCurve = _DSLWrapper.GetEstimatedReug(transducer);
            }

            if (resultCurve != null)
                resultCurve.ConvertToIntegers();

            return resultCurve;
        }

        /// <summary>
        /// Gets the estimated ucl
        /// </summary>
        /// <param name="transducer">transducer used for measurement</param>
        /// <param name="ageInMonths">age in months</param>
        /// <param name="measuredIn">was audiometric data measured in hl or spl?</param>
        /// <param name="isFor2ccCoupler">flag to indicate whether the calculation should be based on 2cc curve or RECD</param>
        /// <returns>dsl wrapper values(curve)</returns>
        public FuseCommon.SysCurve GetEstimatedUCL(Fuse.DomainSupport.Audiogram audiogram, FuseCommon.Transducer transducer, FuseCommon.AidTypes hiStyle, Int16 ageInMonths, FuseCommon.AudiometricMeasurement measuredIn, Boolean isFor2ccCoupler)
        {
            FuseCommon.SysCurve resultCurve = null;

            // The wrapper's audiometric curves and RECD/REUG are reloaded on every call, so
            // results do not depend on an earlier call's audiogram; _UsingInsitu is taken from
            // this audiogram's own flag.
            _UsingInsitu = audiogram != null && audiogram.UsingInSituCurves;
            InitializeWrapperMembers(audiogram, transducer, hiStyle, ageInMonths, measuredIn);

            resultCurve = _DSLWrapper.GetEstimatedUCL(isFor2ccCoupler);

            if (resultCurve != null)
                resultCurve.ConvertToIntegers();

            return resultCurve;
        }

        /// <summary>
        /// Gets the threasolds(thrlevels)
        /// </summary>
        /// <param name="transducer">transducer used for measurement</param>
        /// <param name="ageInMonths">age in months</param>
        /// <param name="measuredIn">was audiometric data measured in hl or spl?</param>
        /// <param name="isFor2ccCoupler">flag to indicate whether the calculation should be based on 2cc curve or RECD</param>
        /// <returns>dsl wrapper values(curve)</returns>
        public FuseCommon.SysCurve GetThreasoldsIndbSPL(Fuse.DomainSupport.Audiogram audiogram, FuseCommon.Transducer transducer, FuseCommon.AidTypes hiStyle, Int16 ageInMonths, FuseCommon.AudiometricMeasurement measuredIn, Boolean isFor2ccCoupler)
        {
            FuseCommon.SysCurve resultCurve = null;

            // The audiogram's own flag picks the in-situ or conventional curve, unlike
            // GetAdultEquivalentHearingLoss, which uses its curveType argument.
            _UsingInsitu = audiogram.UsingInSituCurves;

            InitializeWrapperMembers(audiogram, transducer, hiStyle, ageInMonths, measuredIn);

            resultCurve = _DSLWrapper.GetThreasoldsIndbSPL(isFor2ccCoupler);

            if (resultCurve != null)
                resultCurve.ConvertToIntegers();

            return resultCurve;
        }

        /// <summary>
        /// Gets the hlLevels(thrlevels)(regardless hl or spl data is measured, both will be based on spl only)
        /// used for impulse noise and calibrations.
        /// </summary>
        /// <param name="transducer">transducer used for measurement</param>
        /// <param name="ageInMonths">age in months</param>
        /// <param name="measuredIn">was audiometric data measured in hl or spl?</param>
        /// <param name="isFor2ccCoupler">flag to indicate whether the calculation should be based on 2cc curve or RECD</param>
        /// <returns>dsl wrapper values(curve)</returns>
        public FuseCommon.SysCurve GetHearingLossLevelsIndbSPL(Fuse.DomainSupport.Audiogram audiogram, FuseCommon.Transducer transducer, FuseCommon.AidTypes hiStyle, Int16 ageInMonths, FuseCommon.AudiometricMeasurement measuredIn, Boolean isFor2ccCoupler)
        {
            FuseCommon.SysCurve resultCurve = null;

            try
            {
                // The flag is read inside InitializeWrapperMembers, so it must be set before that
                // call.
                _InterpolateMissingPoints = true;//this is to limit the missing points interpolation to this call only(so as not to alter the other calculation results)
                _UsingInsitu = audiogram != null && audiogram.UsingInSituCurves;

                InitializeWrapperMembers(audiogram, transducer, hiStyle, ageInMonths, measuredIn);

                resultCurve = _DSLWrapper.GetThreasoldsIndbSPL(isFor2ccCoupler);

                if (resultCurve != null)
                    resultCurve.ConvertToIntegers();
            }
            finally
            {
                // Reset in finally so that an exception thrown by the wrapper cannot leave
                // interpolation on for later calls.
                _InterpolateMissingPoints = false;//to be safe
            }

            return resultCurve;
        }
        #endregion
        #endregion

        #region IDisposable Members

        public void Dispose()
        {
            // Only drops the reference; every public method after this would throw on the null
            // wrapper.
            _DSLWrapper = null;
        }

        #endregion
    }
}
