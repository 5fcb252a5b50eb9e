/*
 * Exposes a native hearing-aid fitting-rule library to managed code, taking audiometric inputs in
 * and returning SysCurve targets. Callers fill the public fields and list properties, which are
 * stored as double arrays. ApplySettings then pushes each setting and array into the library
 * through static P/Invoke calls that take no handle, so every instance shares whatever settings
 * were pushed last. The Get* methods call ApplySettings themselves before reading results, while
 * the Generate* methods do not and rely on settings pushed earlier. Each result array is copied
 * into a new SysCurve by position, and some target curves get a fallback value when no point was
 * assigned.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using CyveZo.Fuse.Common;

namespace CyveZo.Fuse.FittingRules
{
    /// <summary>
    /// This class acts as a wrapper to the DSL5 Fitting Rule library
    /// </summary>
    public class FuseDsl5Wrapper
    {
        /// <summary>
        ///    Hearing Aid Style
        /// </summary>
        private enum Hearing_Aid_Style
        {
            /// <summary>
            /// Members keep default numbering from 0 and are cast to int for SetHiStyle, so
            /// inserting or reordering members changes the values the library receives.
            /// </summary>
            BTE,
            ITC,
            ITE,
            BODY,
            CIC_DEEP,
            CIC_SHALLOW,
            RITE_DEEP,
            RITE_SHALLOW
        }
        /// <summary>
        ///    Verification Signal Type
        /// </summary>
        public enum VerificationSignal
        {
            /// <summary>
            /// Cast to short as the signal argument of the generate calls, so member order fixes
            /// the numbers sent: SPEECH is 0, PURETONE 1, SPEECH_NOISE 2.
            /// </summary>
            SPEECH,
            PURETONE,
            SPEECH_NOISE
        }
        /// <summary>
        ///    verification Signal format
        /// </summary>
        public enum Verification_Format
        {
            /// <summary>
            /// Cast to short for SetVerificationOutputFormat and as the last argument of
            /// GenerateMPO; by position REAR is 0, REIG is 2 and COUPLER_SPL is 4.
            /// </summary>
            REAR,
            REAG,
            REIG,
            COUPLER_GAIN,
            COUPLER_SPL
        }

        /// <summary>
        /// Base Level Fitting Rule Model Parameters
        /// </summary>
        private double[] _AirConduction = new double[9];
        /// <summary>
        /// Each array starts as nine zeros and is replaced wholesale by the matching list property;
        /// ApplySettings passes whichever array is current, whatever its length.
        /// </summary>
        private double[] _BoneConduction = new double[9];
        private double[] _UCL = new double[9];
        private double[] _MeasuredRECD = new double[9];
        private double[] _MeasuredREUG = new double[9];
        /// <summary>
        /// Holds ten entries by default, one more than the other curves, and reaches the library
        /// only after the CorrectionnHLtoeHL setter has run.
        /// </summary>
        private double[] _CorrectionnHLtoeHL = new double[10];

        /// <summary>
        ///     Indicates whether the nHL to eHL correction has been assigned
        /// </summary>
        private bool _IsNhlToeHLInitialized;

        /// <summary>
        /// Undefined is replaced with the zero-degree loudspeaker value by ApplySettings, and that
        /// replacement stays in this field afterwards.
        /// </summary>
        public CyveZo.Fuse.Common.Transducer AudiometricTransducer = Transducer.Undefined;
        /// <summary>
        /// ApplySettings overwrites this with dbHL when it is Undefined or when the transducer is
        /// the loudspeaker, so a value set here is ignored for loudspeaker testing.
        /// </summary>
        public CyveZo.Fuse.Common.AudiometricMeasurement MeasuredIn = AudiometricMeasurement.Undefined;
        public int AidQuantity;
        public CyveZo.Fuse.Common.AidTypes AidType;
        public int ClientType;
        /// <summary>
        /// Sent as-is through SetAge; no range check happens in this class.
        /// </summary>
        public double AgeinMonths;
        /// <summary>
        /// Translated by ApplySettings into 1 or 0 for SetBinaural.
        /// </summary>
        public bool BinauralCorrection;
        /// <summary>
        /// Cast to short for SetRECDProcedureType in ApplySettings; the estimate methods take their
        /// own procedure argument instead.
        /// </summary>
        public CyveZo.Fuse.Common.Acoustic_Transform_Procedures RecdTransducer;
        public CyveZo.Fuse.Common.Acoustic_Transform_Procedures ReugTransducer;
        private bool _IsUsingMeasuredRECD;
        private bool _IsUsingMeasuredREUG;

        /// <summary>
        /// Every native entry point uses the Cdecl convention, and the array arguments are managed
        /// double arrays that the library reads or fills, so output buffers must be allocated by
        /// the caller.
        /// </summary>
        [DllImport("FuseDSL5Wrapper.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern void SetAge(double AgeinMonths);

        [DllImport("FuseDSL5Wrapper.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern void SetBinaural(short Binaural);

        [DllImport("FuseDSL5Wrapper.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern void SetCircuitType(int CircuitType);

        [DllImport("FuseDSL5Wrapper.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern void SetClientType(int ClientType);

        [DllImport("FuseDSL5Wrapper.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern void SetTransducerType(int Transducer);

        [DllImport("FuseDSL5Wrapper.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern void SetHiStyle(int HiStyle);

        [DllImport("FuseDSL5Wrapper.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern void SetProgramType(short ProgramType);

        [DllImport("FuseDSL5Wrapper.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern void SetREUGProcedureType(short ReugProcedureType);

        [DllImport("FuseDSL5Wrapper.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern void SetRECDProcedureType(short RecdProcedureType);

        [DllImport("FuseDSL5Wrapper.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern void SetVerificationOutputFormat(short verificationFormat);

        /// <summary>
        /// Fills the first argument in place; the methods below size this buffer at ten entries.
        /// </summary>
        [DllImport("FuseDSL5Wrapper.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern void GetEstimatedRECD(double[] EstimatedRecd, short RecdProcedureType);

        [DllImport("FuseDSL5Wrapper.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern void GetEstimatedREUG(double[] EstimatedReug, short ReugProcedureType);

        [DllImport("FuseDSL5Wrapper.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern void GetEstimatedUCL(double[] ucl);

        /// <summary>
        /// The call has no format argument; the wrapper methods set the format through
        /// SetVerificationOutputFormat just before each use.
        /// </summary>
        [DllImport("FuseDSL5Wrapper.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern void GenerateTargetCurvesByInputLevel(double[] target, short shInputLevel, short verificationSignal);
 
        [DllImport("FuseDSL5Wrapper.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern void SetThresholdData(double[] ThresholdData);

        [DllImport("FuseDSL5Wrapper.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern void GenerateMPO(double[] MPO, short shInputLevel, short verificationSignal);

        [DllImport("FuseDSL5Wrapper.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern void SetBctData(double[] BctData);

        [DllImport("FuseDSL5Wrapper.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern void SetUpperLimitData(double[] ucl);

        [DllImport("FuseDSL5Wrapper.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern void SetMeasuredREUGData(double[] MeasuredREUG);

        [DllImport("FuseDSL5Wrapper.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern void SetnHLeHLData(double[] nHLToeHL);

        [DllImport("FuseDSL5Wrapper.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern void SetMeasuredRECDData(double[] MeasuredRECD);

        [DllImport("FuseDSL5Wrapper.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern void GetAdjustedUpperLimit(double[] ucl);

        [DllImport("FuseDSL5Wrapper.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern void GetAdjustedThreasold(double[] ThresholdData);
       
        [DllImport("FuseDSL5Wrapper.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern void SetMeasuredIn(short measuredIn);

        [DllImport("FuseDSL5Wrapper.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern void GetThreasoldsIndbSPL(double[] ThresholdData);

        [DllImport("FuseDSL5Wrapper.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern void Generate2ccCouplerGain(double[] target, short shInputLevel, short verificationSignal);

        [DllImport("FuseDSL5Wrapper.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern void GenerateREARTargetCurvesByInputLevel(double[] target, short shInputLevel, short verificationSignal);

        [DllImport("FuseDSL5Wrapper.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern void Get2ccThreasoldsIndbSPL(double[] ThresholdData);

        [DllImport("FuseDSL5Wrapper.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern void GetEstimated2ccUCL(double[] ucl);

        /// <summary>
        /// Write-only. A null list is ignored and the previous array stays; otherwise the list is
        /// copied with ToArray, so later edits to the caller's list have no effect until it is
        /// assigned again.
        /// </summary>
        public List<double> AirConduction
        {
            set
            {
                if (value != null)
                {
                    _AirConduction = value.ToArray();
                }
            }
        }

        public List<double> BoneConduction 
        {
            set
            {
                if (value != null)
                {
                    _BoneConduction = value.ToArray();
                }
            }
        }

       /// <summary>
       /// Stored as the upper-limit curve passed to SetUpperLimitData.
       /// </summary>
       public List<double> LoudnessDiscomfort
        {
            set
            {
                if (value != null)
                {
                    _UCL = value.ToArray();
                }
            }
        }

       public List<double> MeasuredRECD
       {
           set
           {
               if (value != null)
               {
                   _MeasuredRECD = value.ToArray();
               }
           }
       }

       public List<double> MeasuredREUG
       {
           set
           {
               if (value != null)
               {
                   _MeasuredREUG = value.ToArray();
               }
           }
       }

       public bool IsUsingMeasuredRECD
       {
           get
           {
               return _IsUsingMeasuredRECD;
           }
           set
           {
               if (_IsUsingMeasuredRECD != value)
                   _IsUsingMeasuredRECD = value;
           }
       }

       public bool IsUsingMeasuredREUG
       {
           get
           {
               return _IsUsingMeasuredREUG;
           }
           set
           {
               if (_IsUsingMeasuredREUG != value)
                   _IsUsingMeasuredREUG = value;
           }
       }

       /// <summary>
       /// Assigning a non-null list also marks the correction as set, which makes ApplySettings
       /// send it; assigning null clears neither the flag nor the stored values.
       /// </summary>
       public List<double> CorrectionnHLtoeHL
       {
           set
           {
               if (value != null)
               {
                   _CorrectionnHLtoeHL = value.ToArray();
                   _IsNhlToeHLInitialized = true;
               }
           }
       }

        /// <summary>
        /// Initialize a curve with the given value if not assigned with values 
        /// </summary>
        /// <param name="curve">initized curve</param>
        /// <param name="value">value for initialization</param>
        private void InitializeCurveWithValue(ref SysCurve curve, double value)
        {
            // Tests the count of assigned frequencies rather than the values, so the fill happens
            // only when the curve reports none. A curve with even one assigned point is left as it
            // is. Example: with value 65 and nothing assigned, every key becomes 65.
            if (curve.AssignedFrequencies.Count == 0)
            {
                foreach (double key in curve.Pairs.Keys)
                {
                    curve[key] = value;
                }
            }
        }

        /// <summary>
        ///  Creates Sys curve from double values
        /// </summary>
        /// <param name="curve"> Curve Model</param>
        /// <param name="values">DSL5 generated Target Values</param>
        private void CreateSysCurveFromDoubleValues(ref SysCurve curve, double[] values)
        {
            // Maps results by position: the key's index in Pairs.Keys selects the array entry. The
            // array must therefore hold at least as many entries as the curve has keys, in
            // matching order.
            foreach (double key in curve.Pairs.Keys)
            {
                // IndexOf searches the key list on each pass rather than using a running counter.
                int Index = curve.Pairs.Keys.IndexOf(key);
                // The entry is truncated to int before the comparison, so -999.4 is skipped like
                // -999, while -998.9 becomes -998 and is copied. Skipped points keep the value the
                // curve was built with.
                if ((int)values[Index] != -999)
                {
                    curve[key] = (double)values[Index];
                }
            }
        }

        /// <summary>
        /// Get Adjusted Medium Flat Hearing Level
        /// </summary>
        /// <returns>HearingLevel</returns>
        public SysCurve GetAdjustedThreasolds()
        {
            SysCurve hearingLevel = new SysCurve(FittingRuleConstants.DSLFrequencies, CurveTypes.AirConduction, 0);
            double[] hearingData = new double[9];
            // Pushes all current settings first so the adjusted thresholds reflect the latest
            // fields and arrays; this also rewrites AudiometricTransducer and MeasuredIn when they
            // were Undefined.
            ApplySettings();
            GetAdjustedThreasold(hearingData);
            CreateSysCurveFromDoubleValues(ref hearingLevel, hearingData);
            return hearingLevel;
        }

        /// <summary>
        /// Get Calculated RECD in dB Target Frequencies
        /// </summary>
        /// <param name="transducer">Acoustic transform procedure</param>
        /// <returns>RECD</returns>
        public SysCurve GetEstimatedRecd(Acoustic_Transform_Procedures transducer)
        {
            // Built over the extended frequency list with a ten-entry buffer, unlike the
            // nine-entry threshold and UCL results.
            SysCurve recd = new SysCurve(FittingRuleConstants.ExtendedTargetFrequencies, CurveTypes.RECD, 0);
            double[] recdData = new double[10];
            ApplySettings();
            // The procedure argument goes straight to the library and can differ from the
            // RecdTransducer value that ApplySettings just sent.
            GetEstimatedRECD(recdData, (short)transducer);
            CreateSysCurveFromDoubleValues(ref recd, recdData);
            return recd;
        }

        /// <summary>
        /// Get Thresholds in DB SPL for the earphone transducers
        /// </summary>
        /// <returns>Thresholds</returns>
        public SysCurve GetThreasoldsIndbSPL(bool isfor2ccCoupler)
        {
            SysCurve thresholds = new SysCurve(FittingRuleConstants.TargetFrequencies, CurveTypes.AirConduction, 0);
            double[] hearingLevelData = new double[9];

            ApplySettings();
            // Chooses between the 2cc-coupler and the ordinary dB SPL threshold entry point; both
            // fill the same nine-entry buffer.
            if (isfor2ccCoupler)
            {
                Get2ccThreasoldsIndbSPL(hearingLevelData);
            }
            else
            {
                GetThreasoldsIndbSPL(hearingLevelData);
            }
            CreateSysCurveFromDoubleValues(ref thresholds, hearingLevelData);
            return thresholds;
        }

        /// <summary>
        /// Get Calculated REUG in dB Target Frequencies
        /// </summary>
        /// <param name="transducer">Acoustic transform procedure</param>
        /// <returns>REUG</returns>
        public SysCurve GetEstimatedReug(Acoustic_Transform_Procedures transducer)
        {
            // Unlike the RECD curve, no initial value argument is given to the SysCurve
            // constructor here.
            SysCurve reug = new SysCurve(FittingRuleConstants.ExtendedTargetFrequencies, CurveTypes.REUG);
            double[] reugData = new double[10];
            ApplySettings();
            GetEstimatedREUG(reugData, (short)transducer);
            CreateSysCurveFromDoubleValues(ref reug, reugData);
            return reug;
        }

        /// <summary>
        /// Get Calculated UCL in dB Target Frequencies
        /// </summary>
        /// <param name="isfor2ccCoupler">Whether the UCL is for the 2cc coupler</param>
        /// <returns>UCL</returns>
        public SysCurve GetEstimatedUCL(bool isfor2ccCoupler)
        {
            SysCurve ucl = new SysCurve(FittingRuleConstants.TargetFrequencies, CurveTypes.UCL, 0);
            double[] loudnessData = new double[9];
            ApplySettings();
            if (isfor2ccCoupler)
            {
                GetEstimated2ccUCL(loudnessData);
            }
            else
            {
                GetEstimatedUCL(loudnessData);
            }
            CreateSysCurveFromDoubleValues(ref ucl, loudnessData);
            return ucl;
        }

        /// <summary>
        /// Set Mold Style based on Aid Type
        /// </summary>
        public void SetHearingAidStyle()
        {
            // Starts at BTE, and the default branch also yields BTE, so any aid type without its
            // own case is sent as BTE.
            Hearing_Aid_Style hearingAidStyle = Hearing_Aid_Style.BTE;
            switch (AidType)
            {
                case AidTypes.BTE:
                    hearingAidStyle = Hearing_Aid_Style.BTE;
                    break;
                // CIC is sent as the shallow variant; this switch never chooses the deep variant
                // or the RITE styles.
                case AidTypes.CIC:
                    hearingAidStyle = Hearing_Aid_Style.CIC_SHALLOW;
                    break;
                case AidTypes.ITC:
                    hearingAidStyle = Hearing_Aid_Style.ITC;
                    break;
                case AidTypes.ITE:
                    hearingAidStyle = Hearing_Aid_Style.ITE;
                    break;
                default:
                    hearingAidStyle = Hearing_Aid_Style.BTE;
                    break;
            }
            SetHiStyle((int)hearingAidStyle);
        }

        /// <summary>
        /// Set Fitting Rule Model Parameters
        /// </summary>
        public void ApplySettings()
        {
            // Order of calls: scalar settings, transducer and style, then the threshold, bone and
            // upper-limit arrays, then measurement units, RECD and REUG data, the optional
            // correction and finally the binaural flag.
            SetAge(AgeinMonths);
            SetClientType(ClientType);
            // Defaulting here writes the public field, so later reads of AudiometricTransducer see
            // the loudspeaker value rather than Undefined.
            if (AudiometricTransducer == Transducer.Undefined)
            {
                AudiometricTransducer = Transducer.LOUDSPEAKERZERODEGREE;
            }
            SetTransducerType((int)AudiometricTransducer);
            // Reads AidType, so AidType must be set before this call for the style to change.
            SetHearingAidStyle();
            SetThresholdData(_AirConduction);
            SetBctData(_BoneConduction);
            SetUpperLimitData(_UCL);

            // The test runs after the transducer default, so an Undefined transducer also forces
            // dbHL.
            if (MeasuredIn == AudiometricMeasurement.Undefined || (AudiometricTransducer == Transducer.LOUDSPEAKERZERODEGREE))
            {
                MeasuredIn = AudiometricMeasurement.dbHL;
            }
            SetMeasuredIn((short)MeasuredIn);
            SetRECDProcedureType((short)RecdTransducer);
            SetMeasuredRECDData(_MeasuredRECD);
            SetREUGProcedureType((short)ReugTransducer);
            SetMeasuredREUGData(_MeasuredREUG);

            // If the setter has never run, no correction array is sent on this call.
            if (_IsNhlToeHLInitialized)
            {
                SetnHLeHLData(_CorrectionnHLtoeHL);
            }
            if (BinauralCorrection)
            {
                SetBinaural(1);
            }
            else
            {
                SetBinaural(0);
            }
        }

        public SysCurve GenerateOutputTargetsinDBSPL(short inputLevel, VerificationSignal signal)
        {
            // Neither calls ApplySettings nor sets the output format, so it relies on settings
            // pushed earlier by ApplySettings or any Get* method.
            SysCurve rearTargets = new SysCurve(FittingRuleConstants.DSLFrequencies, CurveTypes.Response);
            double[] rearData = new double[9];
            GenerateREARTargetCurvesByInputLevel(rearData, inputLevel, (short)signal);
            CreateSysCurveFromDoubleValues(ref rearTargets, rearData);
            // If no point was assigned, every frequency takes the input level itself, for example
            // 55 for inputLevel 55.
            InitializeCurveWithValue(ref rearTargets, (double)inputLevel);
            return rearTargets;
        }
        public SysCurve Generate2ccOutputTargetsinDBSPL(short inputLevel, VerificationSignal signal)
        {
            SysCurve cplTargets = new SysCurve(FittingRuleConstants.DSLFrequencies, CurveTypes.Response);
            double[] data = new double[9];
            // Setting COUPLER_SPL here also leaves it active for any later call that does not set
            // its own format.
            SetVerificationOutputFormat((short)Verification_Format.COUPLER_SPL);
            GenerateTargetCurvesByInputLevel(data, inputLevel, (short)signal);
            CreateSysCurveFromDoubleValues(ref cplTargets, data);
            InitializeCurveWithValue(ref cplTargets, (double)inputLevel);
            return cplTargets;
        }

        /// <summary>
        /// Gemerate Fitting Rule Target Curves
        /// </summary>
        /// <param name="inputLevel">Speech Input Level</param>
        /// <param name="vsSignal">Verification Signal</param>
        /// <returns>Target Curve</returns>
        public SysCurve GenerateTargetCurves(short inputLevel, VerificationSignal vsSignal)
        {
            SysCurve targetCurve = new SysCurve(FittingRuleConstants.DSLFrequencies, CurveTypes.Response);
            double[] targetData = new double[9];
            // Set Verification Format to get targets
            SetVerificationOutputFormat((short)Verification_Format.REIG);
            GenerateTargetCurvesByInputLevel(targetData, inputLevel, (short)vsSignal);
            CreateSysCurveFromDoubleValues(ref targetCurve, targetData);
            // Gain targets fall back to 0.0, unlike the output-level methods, which fall back to
            // the input level.
            InitializeCurveWithValue(ref targetCurve, 0.0);
            return targetCurve;
        }

        /// <summary>
        /// Gemerate Fitting Rule Coupler Target Curves
        /// </summary>
        /// <param name="inputLevel">Speech Input Level</param>
        /// <param name="vsSignal">Verification Signal</param>
        /// <returns>Target Curve</returns>
        public SysCurve GenerateCouplerTargetCurves(short inputLevel, VerificationSignal vsSignal)
        {
            SysCurve targetCurve = new SysCurve(FittingRuleConstants.DSLFrequencies, CurveTypes.Response);
            double[] targetData = new double[9];
            // Uses a dedicated coupler-gain entry point, so no format is set first; the other
            // settings still come from the last ApplySettings.
            Generate2ccCouplerGain(targetData, inputLevel, (short)vsSignal);
            CreateSysCurveFromDoubleValues(ref targetCurve, targetData);
            InitializeCurveWithValue(ref targetCurve, 0.0);
            return targetCurve;
        }

        /// <summary>
        /// Gemerate Fitting Rule MPO Curves
        /// </summary>
        /// <returns>MPO Curve</returns>
        public SysCurve GenerateMPO()
        {
            SysCurve mpoCurve = new SysCurve(FittingRuleConstants.DSLFrequencies, CurveTypes.MPO);
            double[] mpoData = new double[9];
            // Uses a fixed input level of 90 and passes the REAR format value, 0, in the signal
            // position.
            GenerateMPO(mpoData, 90, (short)Verification_Format.REAR);
            CreateSysCurveFromDoubleValues(ref mpoCurve, mpoData);
            return mpoCurve;
        }

        /// <summary>
        /// Gemerate 2cc coupler MPO Curves
        /// </summary>
        /// <returns>MPO Curve</returns>
        public SysCurve Generate2ccCouplerMPO()
        {
            SysCurve mpoCurve = new SysCurve(FittingRuleConstants.DSLFrequencies, CurveTypes.MPO);
            double[] mpoData = new double[9];
            // Differs from GenerateMPO only in passing the COUPLER_SPL value, 4; neither MPO
            // method applies a fallback fill.
            GenerateMPO(mpoData, 90, (short)Verification_Format.COUPLER_SPL);
            CreateSysCurveFromDoubleValues(ref mpoCurve, mpoData);
            return mpoCurve;
        }
    }
}
