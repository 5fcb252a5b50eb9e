using System;
using System.Collections.Generic;
using System.Linq;
using CyveZo.XPlatform.Common;
using CyveZo.XPlatform.Curves;
using CyveZo.XPlatform.FittingRules.Interfaces;

namespace CyveZo.XPlatform.FittingRules.ThirdParty
{
    /// <summary>
    /// This class will directly utilize DSL v5 implementation via FuseDSLv5Wrapper, to return a gain class object, for a given set of audiometric hearing speciﬁcation.
    /// </summary>
    public class FuseDSLv5WrapperHelper : IDisposable
    {
        
        #region Member fields
        private static FuseDsl5Wrapper _DslWrapperNative = null;
        private static bool _InterpolateMissingPoints = false;
        private static bool _UsingInsitu = false;
        #endregion
        
        #region Member Properties

        /// <summary>
        /// Gets or sets the RecdRight associated with the current Fuse DSL process.
        /// </summary>
        public static RealEarMeasurementData RecdRight
        {
            set;
            get;
        }

        /// <summary>
        /// Gets or sets the the RecdLeft associated with the current the Fuse DSL process.
        /// </summary>
        public static RealEarMeasurementData RecdLeft
        {
            set;
            get;
        }

        /// <summary>
        /// Gets or sets the the ReugLeft associated with the current the Fuse DSL process.
        /// </summary>
        public static RealEarMeasurementData ReugLeft
        {
            set;
            get;
        }

        /// <summary>
        /// Gets or sets the the ReugRight associated with the current the Fuse DSL process.
        /// </summary>
        public static RealEarMeasurementData ReugRight
        {
            set;
            get;
        }
        #endregion
        
        #region Constructors
        
        /// <summary>
        /// Constructor
        /// </summary>
        static FuseDSLv5WrapperHelper()
        {
            // The static constructor gives the shared wrapper a Full frequency set before any
            // instance exists.
            _DslWrapperNative = new FuseDsl5Wrapper(FrequencySet.Extended);
        }

        /// <summary>
        /// Parameterized Constructor
        /// </summary>
        /// <param name="frequencySet">fequency set to use</param>
        public FuseDSLv5WrapperHelper(FrequencySet frequencySet)
        {
            // Replaces the shared static wrapper for every caller, not just this instance.
            _DslWrapperNative = new FuseDsl5Wrapper(frequencySet);
        }
        #endregion

        #region Private


        /// <summary>
        /// This function sets the measured curve values
        /// </summary>
        /// <param name="curveMeasured">The curve measured.</param>
        /// <param name="dataType">Type of the data.</param>
        private static void SetMeasuredCurveValues(DomainCurve curveMeasured, RemDataType dataType)
        {
            if (null != _DslWrapperNative)
            {
                // Every DSL frequency starts at -999.9, so any frequency not measured reaches the
                // native library as that placeholder rather than being left out. The list length
                // therefore always equals DSLFrequencies.
                DomainCurve processedCurve = new DomainCurve(CurveType.Unknown, _DslWrapperNative.DSLFrequencies, InputLevel.Unknown, -999.9);

                if (null != curveMeasured && curveMeasured.AssignedFrequencies.Count() > 0)
                {
                    foreach (short frequency in _DslWrapperNative.DSLFrequencies)
                    {
                        if (curveMeasured.AssignedFrequencies.Contains(frequency))
                        {
                            // Values are clamped to -10..130 dB; for example, 140 becomes 130 and
                            // -20 becomes -10.
                            processedCurve[frequency] = Math.Min(Math.Max(curveMeasured[frequency], -10), 130);
                        }
                    }
                }

                if (dataType == RemDataType.RECD)
                {
                    _DslWrapperNative.MeasuredRECD = new List<double>(processedCurve.GetIntensities());
                }
                else 
                {
                    _DslWrapperNative.MeasuredREUG = new List<double>(processedCurve.GetIntensities());
                }
            }
        }

        /// <summary>
        /// This function Initiates real ear measurement data for a side
        /// </summary>
        /// <param name="side">ear side</param>
        private static void InititalizeRealEarMeasurementData(EarSide side)
        {
            // Real-ear data is kept per ear; Unknown and Binaural sides leave the native RECD/REUG
            // settings as they were from the last call.
            if (side != EarSide.None && side != EarSide.Both && null != _DslWrapperNative)
            {
                // Reads the static ear properties, which callers must set before requesting values
                // for that side.
                RealEarMeasurementData recd = (side == EarSide.Right ? RecdRight : RecdLeft); 
                RealEarMeasurementData reug = (side == EarSide.Right ? ReugRight : ReugLeft);
                
                if (null != recd)
                {
                    _DslWrapperNative.RecdTransducer = recd.Transducer;
                    if (recd.UsingMeasured && null != recd.Measured)
                    {
                        // The curve is cloned, so the stored measurement is not altered.
                        SetMeasuredCurveValues((Utils.Clone(recd.Measured) as DomainCurve), RemDataType.RECD);
                    }
                    else
                    {
                        // Passing null resets the native measured list to all placeholders, so
                        // data from a previous client or ear does not carry over.
                        SetMeasuredCurveValues(null, RemDataType.RECD);
                    }
                }
                else
                {
                    SetMeasuredCurveValues(null, RemDataType.RECD);
                }
                
                if (null != reug)
                {
                    _DslWrapperNative.ReugTransducer = reug.Transducer;
                    if (reug.UsingMeasured && null != reug.Measured)
                    {
                        SetMeasuredCurveValues((Utils.Clone(reug.Measured) as DomainCurve), RemDataType.REUG);
                    }
                    else
                    {
                        SetMeasuredCurveValues(null, RemDataType.REUG);
                    }
                }
            }
        }


        /// <summary>
        /// This function will return a curve from an audiogram object 
        /// </summary>
        /// <param name="audiogram">Audiogram object</param>
        /// <param name="curveType">Curve to select - AC, in-situ AC, BC, UCL or in-situ UCL</param>
        /// <returns>Hearing thresholds in dB SPL</returns>
        private static AudiogramCurve GetCurveFromAudiogram(Audiogram audiogram, AudiogramCurveType curveType)
        {
            // Same placeholder scheme as the measured curves: missing frequencies stay at -999.9,
            // and any other curve type returns an all-placeholder curve.
            AudiogramCurve adaptedCurve = new AudiogramCurve(curveType, _DslWrapperNative.DSLFrequencies, -999.9);

            if (curveType == AudiogramCurveType.AirConduction ||
                curveType == AudiogramCurveType.AC_insitu || 
                curveType == AudiogramCurveType.BoneConduction ||
                curveType == AudiogramCurveType.UCL ||
                curveType == AudiogramCurveType.UCL_insitu)
            {
                AudiogramCurve processedCurve = null;

                switch (curveType)
                {
                    case AudiogramCurveType.AirConduction:
                        if (null != audiogram.GetConventionalACCurve())
                        {
                            processedCurve = Utils.Clone((audiogram.GetConventionalACCurve())) as AudiogramCurve;
                        }
                        break;
                    case AudiogramCurveType.AC_insitu:
                        if (null != audiogram.GetInSituACCurve())
                        {
                            processedCurve = Utils.Clone(audiogram.GetInSituACCurve()) as AudiogramCurve;
                        }
                        break;

                    case AudiogramCurveType.BoneConduction:
                        if (null != audiogram.BoneConduction)
                        {
                            processedCurve = Utils.Clone((audiogram.BoneConduction)) as AudiogramCurve;
                        }
                        break;
                    case AudiogramCurveType.UCL:
                        if (null != audiogram.UnComfortableLevel)
                        {
                            processedCurve = Utils.Clone((audiogram.UnComfortableLevel)) as AudiogramCurve;
                        }
                        break;
                    case AudiogramCurveType.UCL_insitu:
                        if (null != audiogram.InsituUnComfortableLevel)
                        {
                            // The null check tests InsituUnComfortableLevel but the values cloned
                            // come from GetInSituLDLCurve().
                            processedCurve = Utils.Clone((audiogram.GetInSituLDLCurve())) as AudiogramCurve;
                        }
                        break;
                  
                }
                if(processedCurve != null)
                {
                    if (processedCurve.Type == AudiogramCurveType.AirConduction && _InterpolateMissingPoints == true)
                    {
                        // Prepare runs on the clone, so the audiogram's own AC curve is not
                        // changed.
                        processedCurve.Prepare();
                    }
                    foreach (short frequency in _DslWrapperNative.DSLFrequencies)
                    {
                        if (processedCurve.AssignedFrequencies.Contains(frequency))
                        {
                            // Clamped to -10..130 dB, the same range used for real-ear curves.
                            adaptedCurve[frequency] = Math.Min(Math.Max(processedCurve[frequency], -10), 130);
                        }
                    }
                }              
            }
            return adaptedCurve;
        }

        /// <summary>
        /// This function initialized the wrapper members(AC, BC, UCL and those of recd and reug)
        /// </summary>
        /// <param name="audiogram">Audiogram object</param>
        /// <param name="transducer">Audiometric transducer</param>
        /// <param name="hiStyle">HI style based on which to initialize members</param>
        /// <param name="ageInMonths">age in months</param>
        /// <param name="measuredIn">Audiometric measurement in Frequency of Test Signal</param>
        private static void InitializeWrapperMembers(Audiogram audiogram, Transducer transducer, AidTypes hiStyle, short ageInMonths, AudiometricMeasurement measuredIn)
        {
            // A null audiogram leaves the native wrapper holding whatever inputs the previous call
            // set.
            if (null != _DslWrapperNative && null != audiogram)
            {
                // The AC and UCL curves follow _UsingInsitu, while BC has no in-situ variant and
                // is always the conventional curve.
                AudiogramCurve ac = (_UsingInsitu ? GetCurveFromAudiogram(audiogram, AudiogramCurveType.AC_insitu) : GetCurveFromAudiogram(audiogram, AudiogramCurveType.AirConduction));
                AudiogramCurve bc = GetCurveFromAudiogram(audiogram, AudiogramCurveType.BoneConduction);

                AudiogramCurve uncomfLevel = (_UsingInsitu ? GetCurveFromAudiogram(audiogram, AudiogramCurveType.UCL_insitu) : GetCurveFromAudiogram(audiogram, AudiogramCurveType.UCL));

                _DslWrapperNative.AirConduction = new List<double>(ac.GetIntensities());
                _DslWrapperNative.BoneConduction = new List<double>(bc.GetIntensities());
                _DslWrapperNative.LoudnessDiscomfort = new List<double>(uncomfLevel.GetIntensities());
                _DslWrapperNative.AudiometricTransducer = transducer;
                _DslWrapperNative.AidType = hiStyle;
                _DslWrapperNative.AgeinMonths = ageInMonths;
                _DslWrapperNative.MeasuredIn = measuredIn;

                // Real-ear data is loaded after the audiogram curves and uses the audiogram's side
                // to choose the left or right RECD/REUG.
                InititalizeRealEarMeasurementData(audiogram.Side);
            }
        }

        #endregion

        #region Public

        /// <summary>
        /// This function returns the adult equivalent hearing loss estimate.
        /// </summary>
        /// <param name="audiogram">Audiogram object</param>
        /// <param name="curveType">Curve type to convert</param>
        /// <param name="transducer">Audiometric transducer</param>
        /// <param name="hiStyle">HI style</param>
        /// <param name="ageInMonths">age in months of target user</param>
        /// <param name="measuredIn">Audiometric measurement in frequency </param>
        /// <returns>AudiogramCurve object containing adult equivalent Hearing loss thresholds</returns>
        public static AudiogramCurve GetAdultEquivalentHearingLoss(Audiogram audiogram, AudiogramCurveType curveType, Transducer transducer, AidTypes hiStyle, short ageInMonths, AudiometricMeasurement measuredIn)
        {
            AudiogramCurve convenThreshold = null;
            AudiogramCurve childThreshold = null;

            // All public entry points share one static native wrapper, so this flag persists into
            // later calls; the other entry points set it from the audiogram.
            _UsingInsitu = curveType == AudiogramCurveType.AC_insitu || curveType == AudiogramCurveType.UCL_insitu;
            InitializeWrapperMembers(audiogram, transducer, hiStyle, ageInMonths, measuredIn);

            // This curve decides only which frequencies are included; the values subtracted come
            // from convenThreshold.
            AudiogramCurve modifiedCurve = GetCurveFromAudiogram(audiogram, curveType);

            if (curveType == AudiogramCurveType.AirConduction || curveType == AudiogramCurveType.AC_insitu)
            {
                // For AC curves the conventional values come back from the native library in dB
                // SPL. For UCL curves they come straight from the audiogram, and BC or other types
                // produce no conventional curve, so null is returned.
                convenThreshold = _DslWrapperNative.GetThresholdsIndbSPL(false);
            }
            else if (curveType == AudiogramCurveType.UCL)
            {
                convenThreshold = (audiogram.GetConventionalLDLCurve() as AudiogramCurve);
            }
            else if (curveType == AudiogramCurveType.UCL_insitu)
            {
                convenThreshold = (audiogram.InsituUnComfortableLevel as AudiogramCurve);
            }
            if (null != convenThreshold)
            {
                childThreshold = new AudiogramCurve(curveType);
                int index = 0;
                double thresholdT = 0;
                foreach (short frequency in _DslWrapperNative.DSLFrequencies)
                {
                    // Frequencies left at the -999.9 placeholder were absent or unassigned in the
                    // requested curve, so they get no point in the result; the index still
                    // advances to stay aligned with DSLADULTCORRECTIONSDBSPL.
                    if (modifiedCurve.AssignedFrequencies.Contains(frequency) && modifiedCurve[frequency] != -999.9)
                    {
                        // The correction table is indexed by position in DSLFrequencies, so it
                        // must have at least as many entries as that list. For example, a value of
                        // 60 at a frequency whose correction is 5 gives an adult equivalent of 55.
                        thresholdT = convenThreshold[frequency] - FittingRuleDSLConstants.DSLADULTCORRECTIONSDBSPL[index];
                        childThreshold.CurvePoints.Add(new AudiogramPoint(frequency, thresholdT));
                    }
                    // Incremented for every DSL frequency, including skipped ones, so the index
                    // always matches the frequency position.
                    index++;
                }
                if (null != childThreshold)
                {
                    childThreshold.ConvertToIntegers();
                }
            }
            return childThreshold;
        }

        /// <summary>
        /// This function takes in the real ear data and returns estimated values of RECD and REUG 
        /// </summary>
        /// <param name="dataType">returns estimated RECD if datatype is RECD or estimated REUG if datatype is REUG</param>
        /// <param name="transducer">The transducer object</param>
        /// <param name="ageinMonths">age in months</param>
        /// <returns>Domain Curve of estimated RECD or REUG depending on dataType parameter</returns>
        public static DomainCurve GetEstimatedValues(RemDataType dataType, Acoustic_Transform_Procedures transducer, short ageinMonths)
        {
            DomainCurve curveValues = null;

            // Only the age is updated here; other native inputs remain from earlier calls.
            _DslWrapperNative.AgeinMonths = ageinMonths;
          
            if (dataType == RemDataType.RECD)
            {
                curveValues = _DslWrapperNative.GetEstimatedRecd(transducer);
            }
            else
            {
                curveValues = _DslWrapperNative.GetEstimatedReug(transducer);
            }

            if (null != curveValues)
            {
               curveValues.ConvertToIntegers();
            }

            return curveValues;
        }

        /// <summary>
        /// This function takes in the real ear data and returns estimated values of UCL
        /// </summary>
        /// <param name="audiogram">Audiogram object</param>
        /// <param name="transducer">The transducer object</param>
        /// <param name="hiStyle">HI Style</param>
        /// <param name="ageInMonths">age in months</param>
        /// <param name="measuredIn">measurement in frequency</param>
        /// <param name="isFor2ccCoupler">whether the values are for a 2cc coupler</param>
        /// <returns>Estimated UCL converted to integers; null if failed</returns>
        public static AudiogramCurve GetEstimatedUCL(Audiogram audiogram, Transducer transducer, AidTypes hiStyle, short ageInMonths, AudiometricMeasurement measuredIn, bool isFor2ccCoupler)
        {
            AudiogramCurve curveValues = null;
            _UsingInsitu = null != audiogram && audiogram.UsingInSituCurves;
            InitializeWrapperMembers(audiogram, transducer, hiStyle, ageInMonths, measuredIn);

            curveValues = _DslWrapperNative.GetEstimatedUCL(isFor2ccCoupler);

            if (null != curveValues)
            {
                curveValues.ConvertToIntegers();
            }

            return curveValues;
        }
        
        /// <summary>
        /// This function takes in the real ear data and returns AC and BC values in db spl
        /// </summary>
        /// <param name="audiogram">Audiogram object</param>
        /// <param name="transducer">The transducer object</param>
        /// <param name="hiStyle">HI Style</param>
        /// <param name="ageInMonths">age in months</param>
        /// <param name="measuredIn">measurement in frequency</param>        
        /// <param name="isFor2ccCoupler">whether the values are for a 2cc coupler</param>
        /// <returns>AC and BC values in db spl converted to integers; null if failed</returns>
        public static AudiogramCurve GetThresholdsIndbSPL(Audiogram audiogram, Transducer transducer, AidTypes hiStyle, short ageInMonths, AudiometricMeasurement measuredIn, bool isFor2ccCoupler)
        {
            AudiogramCurve curveValues = null;
            
            // Unlike the other entry points, the in-situ choice here follows the audiogram itself.
            _UsingInsitu = audiogram.UsingInSituCurves;
            InitializeWrapperMembers(audiogram, transducer, hiStyle, ageInMonths, measuredIn);
           
            curveValues = _DslWrapperNative.GetThresholdsIndbSPL(isFor2ccCoupler);

            if (null != curveValues)
            {
                curveValues.ConvertToIntegers();
            }

            return curveValues;
        }

        /// <summary>
        /// This function takes in the real ear data and returns missing hearing loss values in dB SPL
        /// </summary>
        /// <param name="audiogram">Audiogram object</param>
        /// <param name="transducer">The transducer object</param>
        /// <param name="hiStyle">HI Style</param>
        /// <param name="ageInMonths">age in months</param>
        /// <param name="measuredIn">measurement in frequency</param>        
        /// <param name="isFor2ccCoupler">whether the values are for a 2cc coupler</param>
        /// <returns>AC and BC values in db spl converted to integers; null if failed</returns>
        public static AudiogramCurve GetHearingLossLevelsIndbSPL(Audiogram audiogram, Transducer transducer, AidTypes hiStyle, short ageInMonths, AudiometricMeasurement measuredIn, bool isFor2ccCoupler)
        {
            AudiogramCurve curveValues = null;
            try
            {
                // Only the AC curve is prepared while this flag is set (see
                // GetCurveFromAudiogram); the finally block resets it so later calls on the shared
                // state do not interpolate.
                _InterpolateMissingPoints = true;
                _UsingInsitu = null != audiogram && audiogram.UsingInSituCurves;
                InitializeWrapperMembers(audiogram, transducer, hiStyle, ageInMonths, measuredIn);

                curveValues = _DslWrapperNative.GetThresholdsIndbSPL(isFor2ccCoupler);

                if (null != curveValues)
                {
                    curveValues.ConvertToIntegers();
                }
            }
            finally
            {
                // Reset even when the native call throws, because the flag is static and would
                // otherwise affect every later request.
                _InterpolateMissingPoints = false;
            }
            return curveValues;
        }
        #endregion

        #region IDisposable Members

        public void Dispose()
        {
            // Returns the shared static wrapper to the Extended frequency set given by the static
            // constructor, so the static methods stay usable.
            _DslWrapperNative = new FuseDsl5Wrapper(FrequencySet.Extended);
        }

        #endregion
    }
}
