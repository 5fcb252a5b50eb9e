using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;

namespace CyveZo.Fuse.Hosts
{
    #region Fitting

    #region Fitting Structures

    // NUC_100 TFreqMeas.
    // IN  = Measured input <dB SPL>
    // OUT = Fitted output <dB SPL>
    // FREQ is used as an index.
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct TFreqMeasPoint // 6
    {
        /// <summary>
        /// Pack = 1 with three shorts gives 6 bytes per point, so a 169-point curve is 1014 bytes
        /// and TFreqMeas is 26 + 1014 = 1040 bytes.
        /// </summary>
        [MarshalAs(UnmanagedType.I2)]
        public short Freq;	// 200...8000 (Array has 169 elements).
        [MarshalAs(UnmanagedType.I2)]
        public short Input;	// Unit = dB SPL
        [MarshalAs(UnmanagedType.I2)]
        public short Output;	// Unit = dB SPL
    }
    // NUC_102 TFreqMeas
    // Contents: conditions (of measurement), RE curve
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct TFreqMeas
    {
        // Contents: manufacturer-id, device-type, signal-type, signal-level, frequency
        [MarshalAs(UnmanagedType.Struct)]
        public TRHMeasCond MeasCond;
        // Contents: array of RE level for different test frequencies, indexed by frequency
        // Only null values if all 0, test did not take place
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 169)]
        public TFreqMeasPoint[] FreqCrv;
    }
    // NUC_101 THDDistMeas
    // THD can be measured/calculated from 1-3 different equations. (Manual: H.Harmonic distortion)
    // Contents: array of of distortion (in dB SPL) at different frequencies
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct TTHDDistMeasPoint // 12
    {
        /// <summary>
        /// Six shorts, so 12 bytes per point. The 161-point curve in TTHDDistMeas is 1932 bytes,
        /// after a 26-byte condition block.
        /// </summary>
        [MarshalAs(UnmanagedType.I2)]
        public short Freq;			// Frequency of test (200...8000)
        [MarshalAs(UnmanagedType.I2)]
        public short Input;			// Input = dB SPL
        [MarshalAs(UnmanagedType.I2)]
        public short Output1Harm;	// Output from first THD equation = dB SPL
        [MarshalAs(UnmanagedType.I2)]
        public short Output2Harm;	// Output from second THD equation = dB SPL
        [MarshalAs(UnmanagedType.I2)]
        public short Output3Harm;	// Output from third THD equation = dB SPL
        /// <summary>
        /// Plain percent 0 to 100, unlike TSpeechPoint.ScorePct, which is in hundredths.
        /// </summary>
        [MarshalAs(UnmanagedType.I2)]
        public short THDPct;		// Real THD measure = % from 0 to 100
    }
    // NUC_102 TTHDDistMeas
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct TTHDDistMeas
    {
        // Contents: manufacturer-id, device-type, signal-level, signal-type, frequency
        [MarshalAs(UnmanagedType.Struct)]
        public TRHMeasCond MeasCond;
        // Contents: array of % distortion at given test frequencies
        // Only null values if all 0, test did not take place
        // Each element corresponds to each frequency
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 161)]
        public TTHDDistMeasPoint[] DistCrv;
    }
    // Always 0 for NoahLink
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct TTIMDistMeasPoint
    {
        /// <summary>
        /// Nine shorts, so 18 bytes per point. The 161-point TTIMDistMeas curve is 2898 bytes.
        /// </summary>
        [MarshalAs(UnmanagedType.I2)]
        public short Freq1;		// 200...8000, should be left as 915 Hz (when using NoahLink - these fields has no influence on NoahLink, though 0)
        [MarshalAs(UnmanagedType.I2)]
        public short Freq2;		// 200...8000, should be left as 1497 Hz (when using NoahLink - these fields has no influence on NoahLink, though 0)
        [MarshalAs(UnmanagedType.I2)]
        public short Input1;		// Unit = dB SPL
        [MarshalAs(UnmanagedType.I2)]
        public short Input2;		// Unit = dB SPL
        [MarshalAs(UnmanagedType.I2)]
        public short Output1;	// Unit = dB SPL ( i.e. fitted output)
        [MarshalAs(UnmanagedType.I2)]
        public short Output2;	// Unit = dB SPL (i.e. fitted output)
        [MarshalAs(UnmanagedType.I2)]
        public short OutputDif1;	// Unit = dB SPL (i.e. outout1 + output2 / 2)
        [MarshalAs(UnmanagedType.I2)]
        public short OutputDif2;	// Always 0
        [MarshalAs(UnmanagedType.I2)]
        public short TIMPct;		// 0... 100, always 0 when using NoahLink (we dont have any indication on this)
    }
    // Always 0 for NoahLink
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct TTIMDistMeas
    {
        /// <summary>
        /// Same 26-byte condition block as the other measurement records, so the curve starts at
        /// offset 26.
        /// </summary>
        [MarshalAs(UnmanagedType.Struct)]
        public TRHMeasCond MeasCond;
        /// <summary>
        /// Must hold exactly 161 points when marshalled, the same count as the harmonic distortion
        /// curve, not the 169 of the frequency curves.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 161)]
        public TTIMDistMeasPoint[] DistCrv;
    }
    // NUC_102 TIOMeas
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct TIOMeasPoint // 4
    {
        /// <summary>
        /// Two shorts, so 4 bytes per point. The 61-point IO curve is 244 bytes and TIOMeas is 270
        /// bytes.
        /// </summary>
        [MarshalAs(UnmanagedType.I2)]
        public short Input;	// Unit = dB SPL
        [MarshalAs(UnmanagedType.I2)]
        public short Output;	// Unit = dB SPL
    }
    // NUC_102 TIOMeas
    // TIOMeas contains latest accepted IO measurement point.
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct TIOMeas
    {
        // Contents: manufacturer-id, device-type, signal-type, signal-level, frequency
        // WARNING: Signal type and frequency are not used (may be inherited from REIG measurement)
        [MarshalAs(UnmanagedType.Struct)]
        public TRHMeasCond MeasCond;
        // IO-curve data points
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 61)]
        public TIOMeasPoint[] IOCrv;
    }
    // NUC_100 TOcclMeas
    // Hearing aid fitting software uses the two first curves (fitted RE(O) and measured RE(OO)).
    // Edit: (From fitting manual) Only the measured array will do (openEarCrv)
    // It is suggested that users open this curve along with a product's target curve in order to verify correct venting parameterization
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct TOcclMeas
    {
        //  {Contents: array of manufacturer-id, device-type, signal-level,}
        //  {          signal-type and frequency }
        // device type: type of hearing instrument that was tested
        // Condition: unaided or measured type
        // DATA
        [MarshalAs(UnmanagedType.Struct)]
        public TRHMeasCond MeasCond; // either of this conditions can be null if test not passed (if NoahLink)
        // Contents: array of RE response conditions at different frequencies (open-ear), only there if all curve values are 0.
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 169)]
        public TFreqMeasPoint[] OpenEarCrv;
        // Contents: array of measured RE response conditions at different frequencies (occluded), only there if all curve values are 0.
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 169)]
        public TFreqMeasPoint[] OcclEarCrv; // might be null if test not passed
    }
    // NUC_102 TRemData&gt;
    // Insufficient data alert:
    //		(OpenEarCrv[].Freq== -32767) -> PROBLEM!
    //		(OpenEarCrv[i].Input !=OpenEarCrv[i+1].Input) -> PROBLEM!
    //		(OcclEarCrv[].Freq== -32767) -> PROBLEM!
    //		(OcclEarCrv[i].Input !=OcclEarCrv[i+1].Input) -> PROBLEM!
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct TRemData200
    {
        // Contents: fitting at different input levels/conditions (this is the most importand output from the NucleusFitter! Including all targets (calculated from all different fitting rules))
        // Null: if not fitted
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 3)]
        public TTargetCurve[] Target;
        
        // FREQ DOMAIN DATA
        // Unaided RE response data structure
        // Contents: response measurement in unaided condition
        // Null: if not measured
        [MarshalAs(UnmanagedType.Struct)]
        public TFreqMeas REUR;
        // Open Ear RE
        // check null
        [MarshalAs(UnmanagedType.Struct)]
        public TFreqMeas REOR;
        // Inserstion gain RE counpled to occluded ear
        // Contents: RE response measurement in the insertion gain condition (lower outer vent) at the 5 different speech shaped input levels
        // Also used to measure and_or verify the maximum power output
        // Null: if not measured
        [MarshalAs(UnmanagedType.ByValArray, SizeConst=5)]
        public TFreqMeas[] REIR;
        // NUC_102 TRemData &gt;
        // Aided RE response
        // Contents: The aided (fitted) RE response at the 5 different speech shaped input levels
        // If doing NAL analysis / calculations NULL!!! (Use ExpertFitting.FittedDis instead.)
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 5)]
        public TFreqMeas[] REAR;
        // NOAH.IO.HearingCurv meCurv
        // Fitted freq-gain-input-output graphs
        // Input-output conditions
        // Contents: IO-curve data
        // NULL: if not measured
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 5)]
        public TIOMeas[] IOMeas; // might be null when not available
        // NOAH.IO.HearingDistortion hdHrmDis
        // Harmonic (distortion)
        // Contents: array of HARMONIC distortion at different frequencies (three different SPLs)
        // Null: if not measured
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 3)]
        public TTHDDistMeas[] HrmDistortion;
        // NOAH.IO.HearingOcclusion hoOcc
        // Occlusion
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 3)]
        public TOcclMeas[] Occlusion; // might be null when not available
        // RE coupler measured at gain condition
        [MarshalAs(UnmanagedType.Struct)]
        public TRECMeas RECoupler; // only if NoahLink
    }
    // NUC_102 TRECMeas
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct TRECMeas
    {
        // Contents: manufacturer-id, device-type, signal-type, signal-level, frequency
        // WARNING: Signal type and frequency are not used (inherited from REIG measurement)
        // Contents: manufacturer-id, device-type, signal-type, signal-level, frequency
        // WARNING: Signal type and frequency are not used (may be inherited from REIG measurement)
        [MarshalAs(UnmanagedType.Struct)]
        public TRHMeasCond MeasCond;
        // Contents: Measured array of spectral levels (db SPL) of speech (signal specific)
        // Only null if all 0, test did not take place
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 169)]
        public TFreqMeasPoint[] RECDCrv;
    }
    /// <summary>
    /// Occupies 4 bytes with Pack = 1, so the 24-point array in TTargetCurve takes 96 bytes.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct TTargetPoint // 4
    {
        [MarshalAs(UnmanagedType.I2)]
        public short TargetFreq;		// 200...8000
        [MarshalAs(UnmanagedType.I2)]
        public short TargetGain;		// Unit = dB SPL
    }
    // NUC_100 TTargetCurve, Each test point for target is a structure within this structure:
    // For Cox it is calculated. Which show all points from 200 - 8000..
    // Contents for TREM:
    //		0 is the first point
    //		1 is the second point etc
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct TTargetCurve
    {
        [MarshalAs(UnmanagedType.I2)]
        public short ManufCode;					// Code of test platform manufacturer
        [MarshalAs(UnmanagedType.I2)]
        public short DevTypeCode;				// Code of hearing device type (HI type & output)
        /// <summary>
        /// Declared I2 to match the short-backed enum. Unlisted values such as 0 still marshal, so
        /// check with Enum.IsDefined before relying on a name.
        /// </summary>
        [MarshalAs(UnmanagedType.I2)]
        public TFittingRule_REM FittingRule;	// The specific fittingrule that is followed: NAL_NR, WA, TRAINED, TRAINEDWDRC, TRAINEDKNEE, TRAINEDWKNEE, COXMSU
        [MarshalAs(UnmanagedType.I2)]
        public THIType_REM HIType;				// Type of fitted instrument
        [MarshalAs(UnmanagedType.I2)]
        public short VentDiam;					// Diameter of vent being used. (not used)
        [MarshalAs(UnmanagedType.I2)]
        public short VentLen;					// Length of vent being used. (not used)
        [MarshalAs(UnmanagedType.I2)]
        public short ResGain;					// Resulting gain for test <dB>
        [MarshalAs(UnmanagedType.I2)]
        public TCouplerType_REM CouplerType;	// Type of RE conditions (2cc/ear simulator, 2cc/half occu, 2cc/occluded, FF simulator, other, 2cc/skull sim.)
        [MarshalAs(UnmanagedType.I2)]
        public short SignalLevel;				// Test signal level
        /// <summary>
        /// The marshaller copies exactly 24 points. An array of another length fails when the
        /// struct is marshalled to native memory, so allocate new TTargetPoint[24] even when fewer
        /// points are used.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 24)]
        public TTargetPoint[] Target;	// CX_MAX_FREQS_8000 <dB SPL>, only 32 was used here before. Should be 24, as the fitting manager says
        /// <summary>
        /// A fixed 51-byte block. Keep the ASCII text in 50 bytes with a terminating zero. With the
        /// 9 two-byte fields and 96 bytes of points, the record is 18 + 96 + 51 = 165 bytes.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 51)]
        public byte[] RuleName; // <ASCII>
    }
    // NUC_102 TMeasureMentCondition
    // TMeasureMentCondition test conditions are a description and the speech audiogram.
    // Only those tests are stored that were actually measured, the other fields are 0 or the empty string.
    // Curve: if nothing is measured at each frequency, all fields are null,
    // meaning that the duplex recorder with which the stored files will be opened can assume
    // that the device can not be considered for the test which is measured first in noahlink.
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct TMeasureMentCondition
    {
        /// <summary>
        /// All 34 fields are short or short-backed enums, so this record is 68 bytes with no
        /// padding. Field order is the wire order, and the paired 1 and 2 fields must stay
        /// adjacent.
        /// </summary>
        public TSignalType SignalType1;
        public TSignalType SignalType2;
        public short WarbleModFreq1;
        public short WarbleModFreq2;
        public short WarbleModSize1;
        public short WarbleModSize2;
        public TAUXParm AUXParm1;
        public TAUXParm AUXParm2;
        public TSignalOutput SignalOutput1;
        public TSignalOutput SignalOutput2;
        public TPresentType PresentType1;
        public TPresentType PresentType2;
        public short PulseModFreq1;
        public short PulseModFreq2;
        public short PulseDutyCycle1;
        public short PulseDutyCycle2;
        public short AMModSize1;
        public short AMModSize2;
        public short FMModSize1;
        public short FMModSize2;
        public short OnTime1;
        public short OnTime2;
        public short OffTime1;
        public short OffTime2;
        public short SiSiParm1;
        public short SiSiParm2;
        public TTransType TransType1;
        public TTransType TransType2;
        public TTransCalStand TransCalStand1;
        public TTransCalStand TransCalStand2;
        public TdBWeighting dBWeighting1;
        public TdBWeighting dBWeighting2;
        public THICondition Condition1;
        public THICondition Condition2;
    }
    // NUC_200 TMeasureMentCondition
    // TMeasureMentCondition test conditions are a description and the speech audiogram.
    // Only those tests are stored that were actually measured, the other fields are 0 or the empty string.
    // Curve: if nothing is measured at each frequency, all fields are null,
    // meaning that the duplex recorder with which the stored files will be opened can assume
    // that the device can not be considered for the test which is measured first in noahlink.
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct TMeasureMentCondition200
    {
        /// <summary>
        /// The first 68 bytes match TMeasureMentCondition field for field. Only the tail differs,
        /// so the version 1 layout can be read from the start of this one.
        /// </summary>
        public TSignalType SignalType1;
        public TSignalType SignalType2;
        public short WarbleModFreq1;
        public short WarbleModFreq2;
        public short WarbleModSize1;
        public short WarbleModSize2;
        public TAUXParm AUXParm1;
        public TAUXParm AUXParm2;
        public TSignalOutput SignalOutput1;
        public TSignalOutput SignalOutput2;
        public TPresentType PresentType1;
        public TPresentType PresentType2;
        public short PulseModFreq1;
        public short PulseModFreq2;
        public short PulseDutyCycle1;
        public short PulseDutyCycle2;
        public short AMModSize1;
        public short AMModSize2;
        public short FMModSize1;
        public short FMModSize2;
        public short OnTime1;
        public short OnTime2;
        public short OffTime1;
        public short OffTime2;
        public short SiSiParm1;
        public short SiSiParm2;
        public TTransType TransType1;
        public TTransType TransType2;
        public TTransCalStand TransCalStand1;
        public TTransCalStand TransCalStand2;
        public TdBWeighting dBWeighting1;
        public TdBWeighting dBWeighting2;
        public THICondition Condition1;
        public THICondition Condition2;
        // V2.0 Extention
        public TSpeechThresholdType SpeechThresType;
        // Length of Description for earphone transducer (text length)
        public UInt16 LenTransDescr;
        /// <summary>
        /// ByValTStr reserves 32 bytes. With the default Ansi char set a longer string is cut to 31
        /// characters plus a terminator. The Len field is not tied to the text by the marshaller,
        /// so set it separately.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)] // maximum string length = 32
        public string TransDescr; // an earphone transducer
        // Length of Description for HIdevice (text length)
        public UInt16 LenHIDescr;
        /// <summary>
        /// Same 32-byte rule as TransDescr. Keep LenHIDescr consistent with the text by hand.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)] // maximum string length = 32
        public string HIDescr; // an hearing aid
        // Length of  description for extra instruments (text length)
        public UInt16 LenAUXParmDescr; // additionally connected equipment
        /// <summary>
        /// Same 32-byte rule as TransDescr. Keep LenAUXParmDescr consistent with the text by hand.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)] // maximum string length = 32
        public string AUXParmDescr; // test system microphone for 'free-field' measurement
        // Length of  name of the Word List used for speech audiometry (text length)
        public UInt16 LenWordListName;
        /// <summary>
        /// Same 32-byte rule as TransDescr. Keep LenWordListName consistent with the text by hand.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)] // maximum string length = 32
        public string WordListName; // a file name
    }
    // NUC_200 TSpeechSRTAudiogram
    // NUC_102 TSpeechSRTAudiogram (Similar to TSpeechDLAudiogram)
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct TSpeechPoint // 8
    {
        /// <summary>
        /// Four shorts, so 8 bytes per point and 192 bytes for a 24-point curve.
        /// </summary>
        public short Intensity1;		// Unit = dB HL
        public short Intensity2;
        /// <summary>
        /// Hundredths of a percent, so 9984 reads as 99.84% and 10000 as 100%. A short holds up to
        /// 32767, so 100% fits without overflow.
        /// </summary>
        public short ScorePct;		// score in percent, to be multiplyed by 100 (I.e. 9984 is interpretet at 99.84%). 0 for SRT.
        public short Words;			// total number of test words presented
    }
    // NUC_102 TSpeechAudiogram (For speech DL, UCL, MCL & SRT. Sent (in sequence) before commit of Air and Bone)
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct TSpeechDLAudiogram
    {
        // Most important is: Test conditions: HI type (different types which should not be overseen: WarbleToneUnAided, 
        // WarbleToneAided, 1-4) - Fitting rule (different types: DSL_DLUCL, HSP_DLUCL, AWH_DLUCL, AWH_MCL, Speech-in-Noise) - 
        // Transducer type: EARPHONE
        // This contains much data defining the measurement test conditions
        public TMeasureMentCondition MeasCondition;
        // Contents: the speech intensity thresholds
        // Open curve structure: each element contains the freq. of the RE at the different speech intensity thresholds, also contains score percentages for any suprathreshold words (warning: SDT curve only - not for SRT and SAT curves!!!)
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 24)]
        public TSpeechPoint[] Curve;
    }
    /// <summary>
    /// Same layout as TSpeechDLAudiogram except for the 206-byte version 2 condition block. The
    /// 24-point curve therefore starts at offset 206 instead of 68.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct TSpeechDLAudiogram200
    {
        // Most important is: Test conditions: HI type (different types which should not be overseen: WarbleToneUnAided, 
        // WarbleToneAided, 1-4) - Fitting rule (different types: DSL_DLUCL, HSP_DLUCL, AWH_DLUCL, AWH_MCL, Speech-in-Noise) - 
        // Transducer type: EARPHONE
        public TMeasureMentCondition200 MeasCondition;
        // Contents: the speech intensity thresholds
        // Open curve structure: each element contains the freq. of the RE at the different speech intensity thresholds, also contains score percentages for any suprathreshold words (warning: SDT curve only - not for SRT and SAT curves!!!)
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 24)]
        public TSpeechPoint[] Curve;
    }
    // only for DL test, but linked to from srt
    // values for each point are null, if tests was not conducted
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct TSpeechSRTAudiogram
    {
        /// <summary>
        /// Version 1 condition block of 68 bytes, followed by a 24-point curve that must have
        /// exactly 24 elements when marshalled.
        /// </summary>
        public TMeasureMentCondition MeasCondition;
        // speech recognition thresholds
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 24)]
        public TSpeechPoint[] Curve;
    }
    // only for DL test, but linked to from srt
    // values for each point are null, if tests was not conducted
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct TSpeechSRTAudiogram200
    {
        /// <summary>
        /// Version 2 condition block of 206 bytes. Only the header length differs from
        /// TSpeechSRTAudiogram.
        /// </summary>
        public TMeasureMentCondition200 MeasCondition; 
        // speech recognition thresholds
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 24)]
        public TSpeechPoint[] Curve;
    }
    // only used with SDT
    // if 1, linked from TSpeechDLAudiogram  Not null if speech threshold type is SDT else null..
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct TSpeechMCLAudiogram
    {
        /// <summary>
        /// The curve below holds exactly one point, so allocate new TSpeechPoint[1], not a 24-point
        /// array.
        /// </summary>
        public TMeasureMentCondition MeasCondition;
        // speech threshold as percieved by patient (ALSO USED BY SPEECH SRT TEST) (measured by more ways)
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 1)]
        public TSpeechPoint[] Curve;
    }
    // only used with SDT
    // if 1, linked from TSpeechDLAudiogram200  Not null if speech threshold type is SDT else null..
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct TSpeechMCLAudiogram200
    {
        /// <summary>
        /// Version 2 header. The single-point curve rule is the same as for TSpeechMCLAudiogram.
        /// </summary>
        public TMeasureMentCondition200 MeasCondition;
        // speech threshold as percieved by patient (ALSO USED BY SPEECH SRT TEST) (measured by more ways)
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 1)]
        public TSpeechPoint[] Curve;
    }
    // only used with SAT
    // if 1, linked from TSpeechDLAudiogram  Not null if speech threshold type is SAT or SDT else null..
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct TSpeechUCLAudiogram
    {
        /// <summary>
        /// The curve below holds exactly one point, and a longer array fails to marshal.
        /// </summary>
        public TMeasureMentCondition MeasCondition;
        // Contents: uncomfortable loudness most uncomfortable level (measured by more ways)
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 1)]
        public TSpeechPoint[] Curve;
    }
    // only used with SAT
    // if 1, linked from TSpeechDLAudiogram200  Not null if speech threshold type is SAT or SDT else null..
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct TSpeechUCLAudiogram200
    {
        /// <summary>
        /// Version 2 header with the same one-point curve.
        /// </summary>
        public TMeasureMentCondition200 MeasCondition;
        // Contents: uncomfortable loudness most uncomfortable level (measured by more ways)
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 1)]
        public TSpeechPoint[] Curve;
    }
    // NUC_102 TSiSiAudiogram
    // + 2 extra params compared to NUC_100 - have set these to 0 as they are not used.
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct TSiSiPoint
    {
        // SIDI struct value 1: frequency of first tone
        public short Freq1;
        // SIDI struct value 2: Intenusty of first tone_(there is room for change)
        public short Intensity1;
        // SIDI struct value  3.
        public short Freq2;
        // SIDI struct value  4.
        // intenstiy 2 is directly set to the UI value, intensity 1  must be measured on fitted output to reach limit. (UI value + measured output)
        public short Intensity2;
        // SIDI struct value  5.
        public short ModSize;	// should not accept 0 and 100
        // SIDI struct value  6.
        public short NoOfHits;
        // SIDI struct value  7.
        public short NoOfIncrements;
    }
    // NUC_102
    // OUT: From SourceSafe
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct TSiSiAudiogram
    {
        // The sisi conditions: frequency of defined points TON: Must be kHz freqs (same as others) but also open freqs used.. All tests must be conducted at the same frequency!
        // easier to diable that modify.
        public TMeasureMentCondition MeasCondition;
        // Curve intensity values: steps of intensities, there can be different number of intstiytes 24
        // Open curve structure: each element contains open data at points..
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 24)]
        public TSiSiPoint[] Curve;
    }

    /// <summary>
    /// The version 2 counterpart of TSiSiAudiogram. Each TSiSiPoint is seven shorts (14 bytes), so
    /// the curve is 336 bytes after the 206-byte header.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct TSiSiAudiogram200
    {
        /// <summary>
        /// Must stay the first field so the condition block precedes the curve, as in every
        /// audiogram record here.
        /// </summary>
        public TMeasureMentCondition200 MeasCondition;
        /// <summary>
        /// Exactly 24 points are marshalled.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 24)]
        public TSiSiPoint[] Curve;
    }
    // NUC_100 TToneAudiogram; SHOULD PROBABLY BE IGNORED, WON'T BE USED!
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct TTonePoint // 10
    {
        /// <summary>
        /// Five 2-byte fields, so 10 bytes per point and 240 bytes per 24-point curve.
        /// </summary>
        public short Freq1;				// 250...8000
        public short Intensity1;			// Unit = dB HL
        public short Freq2;				// Circulatory (manual). In reality: Same as Freq1
        public short Intensity2;			// normally = Intensity1
        /// <summary>
        /// A short-backed enum, so it takes 2 bytes without a MarshalAs attribute. The value 0 maps
        /// to ps_Unknown.
        /// </summary>
        public TPointStatus Status;	// Possible values are shown in the TPointStatus explanation
    }
    // NUC_102 TStengerAudiogram
    // + 2 extra test conditions (i computed on the exisitng once..)
    // + several conditions for the structures for above code...
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct TStengerAudiogram
    {
        /// <summary>
        /// The 68-byte version 1 header. The tone curve follows at offset 68.
        /// </summary>
        public TMeasureMentCondition MeasCondition;
        // Curve values: from 250 to 8000 hz, each row has a value, marked with hz and value, no others allowed
        // null if not measured but, if not measured; status == null
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 24)] // CX_MAX_FREQS_8000 = 24
        public TTonePoint[] Curve; // 10 (240 from 10)
    }
    // NUC_200 TStengerAudiogram (NEW)
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct TStengerAudiogram200
    {
        /// <summary>
        /// The 206-byte version 2 header. The tone curve follows at offset 206.
        /// </summary>
        public TMeasureMentCondition200 MeasCondition;
        // Curve values: from 250 to 8000 hz, each row has a value, marked with hz and value, no others allowed
        // null if not measured but, if not measured; status == null
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 24)] // CX_MAX_FREQS_8000 = 24
        public TTonePoint[] Curve; // 10 (240 from 10)
    }
    // NUC_102 TToneAudiogram   OUT: noah.io.torvinordiogram.Audiogram audiogram
    // + 2 extra params (setting these to blank / 0, as i dont know what they are.
    // For AWH_MCL, DSL_DLUCLC and HSP_DLUCL, always see previous measurements. First always MCL .. then can be several fittings (since the first is made up from the MCL)
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct TToneAudiogram
    {
        /// <summary>
        /// Same layout as TStengerAudiogram, with a 68-byte header and 240-byte curve. The two are
        /// distinguished only by context, not by content.
        /// </summary>
        public TMeasureMentCondition MeasCondition;
        // Curve values: from 250 to 8000 hz, each row has a value, marked with hz and value, no others allowed
        // null if not measured but, if not measured; status == null
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 24)] // CX_MAX_FREQS_8000 = 24
        public TTonePoint[] Curve;
    }
    // NUC_200 TToneAudiogram (NEW)
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct TToneAudiogram200
    {
        /// <summary>
        /// Same layout as TStengerAudiogram200, with a 206-byte header and 240-byte curve.
        /// </summary>
        public TMeasureMentCondition200 MeasCondition;
        // Curve values: from 250 to 8000 hz, each row has a value, marked with hz and value, no others allowed
        // null if not measured but, if not measured; status == null
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 24)] // CX_MAX_FREQS_8000 = 24
        public TTonePoint[] Curve;
    }
    // NUC_102 THIDevDataFmt100, only for Ear Sim
    // Used in: PROBAB
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct THIDevDataFmt100
    {
        /// <summary>
        /// Each ByValTStr size includes one byte for the terminator. The record is 41 + 10 + 61 +
        /// 21 + 11 = 144 bytes.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 41)] // 40 (padded = 41)
        public string TypeName; // Hearing device type - "EarSim"
        // Connected Coupler Chamber Type - 9 or 10;
        // The most common type of 2cc couplers are number 9 and 10. Type 9 is an open 2cc, while type 10 includes an extended 2 cc coupler reading nozzle that approximates half the ear canal usually encounted in ear mold impressions.
        public short DeviceCategory;
        /// <summary>
        /// These four shorts carry codes without an enum here. Keep their order, because they sit
        /// between fixed offsets 43 and 51.
        /// </summary>
        public short VentType;
        public short EarMoldForm;
        public short SoundCanalType;
        public short BatteryType;
        /// <summary>
        /// Holds at most 60 characters. Longer text is truncated by the marshaller.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 61)] // 60 (padded = 61)
        public string EarMoldText;
        /// <summary>
        /// Holds at most 20 characters.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 21)] // 20 (padded = 21)
        public string SerialNumber;
        /// <summary>
        /// 11 bytes that keep the record at 144 bytes. Removing this field shortens the record.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 11)] // 10 (padded = 11)
        public string Reserved;
    }
    // NUC_200 TMeasurementsNotes
    // Contents: Not used when doing NoahLink, all information about strings etc has no size and should be ignored.
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct TMeasurementNotes
    {
        /// <summary>
        /// Each text field is paired with a preceding UInt16 length that the marshaller does not
        /// fill. Four pairs of 84 bytes plus the 68-byte date block make 404 bytes.
        /// </summary>
        public UInt16 LenMakeModel;	// Length of Make and Model
        /// <summary>
        /// 82 bytes, so at most 81 characters are kept.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 82)] // padded = 82
        public string MakeModel; // 81 + 1
        public UInt16 LenSerialNo;	// Length of Serial Number
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 82)] // padded = 82
        public string SerialNo; // 81 + 1; // system hardware serial number or other identifier
        /// <summary>
        /// Embedded inline as 68 bytes between the serial number and test method pairs, so it fixes
        /// the offset of everything after it.
        /// </summary>
        public TNOAHDateAndTime DateOfLastCalibration;
        public UInt16 LenTestMethod;	// Length of measurement procedure
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 82)] // padded = 82
        public string TestMethod;// 81 + 1; // Manal/Automatic
        public UInt16 LenTestReliability;	// Length of test reliability assessment
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 82)] // padded = 82
        public string TestReliability;// 81 + 1; // Pass/Fail for instrument & ear simulator check and low level ear simulator check
    }
    // NUC_200 TNOAHDateAndTime
    // This structure stores the date and time at which the noah supported measurement system was last calibrated
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct TNOAHDateAndTime
    {
        /// <summary>
        /// The length is kept separately from the text and must be set by the caller.
        /// </summary>
        public UInt16 LenDateAndTime;
        /// <summary>
        /// 50 bytes, so at most 49 characters. The note beside it gives the ISO 8601 basic form in
        /// UTC.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 50)]
        public string DateAndTime; // 49 + 1; // date in ISO8601 basic format; all date and time information included in the structure is specified with respect to UTC Time
        /// <summary>
        /// The lowercase name is part of the public field name, so renaming it breaks callers.
        /// </summary>
        public UInt16 lenTimeDifferential;
        /// <summary>
        /// 14 bytes, so at most 13 characters. The +HH:MM form needs 6.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 14)]
        public string timeDifferential; // 13 + 1; // Time difference (lokal tid - GMT tid); // local time and UTC time difference in the format of +HH:MM or -HH:MM
    }
    /// <summary>
    /// Every field is 2 bytes, 13 fields, so the record is 26 bytes. It opens TFreqMeas,
    /// TTHDDistMeas, TTIMDistMeas, TIOMeas, TOcclMeas and TRECMeas, so adding a field shifts every
    /// curve after it.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct TRHMeasCond
    {
        [MarshalAs(UnmanagedType.I2)]
        public short ManufCode; // From HW Type Lookup table
        [MarshalAs(UnmanagedType.I2)]
        public short DevTypeCode; // From HW Type Lookup table
        [MarshalAs(UnmanagedType.I2)]
        public TSignalType_REM SignalType;
        [MarshalAs(UnmanagedType.I2)]
        public TSignalOutput_REM SignalOutput;
        [MarshalAs(UnmanagedType.I2)]
        public short SignalLevel; // Unit = dB SPL; default msk = 0
        /// <summary>
        /// Holds a frequency despite the dB SPL unit noted beside it. Take the unit from how
        /// callers fill it, not from this note.
        /// </summary>
        [MarshalAs(UnmanagedType.I2)]
        public short SignalFreq; // Unit = dB SPL; default msk = 0
        [MarshalAs(UnmanagedType.I2)]
        public TBattType_REM BattType;
        [MarshalAs(UnmanagedType.I2)]
        public TBattPill_REM BattPill;
        /// <summary>
        /// Stored in hundredths, so 130 means 1.30 V.
        /// </summary>
        [MarshalAs(UnmanagedType.I2)]
        public short BattVoltage; // Unit = 1/100 Volt
        /// <summary>
        /// Stored in hundredths, so 250 means 2.50 Ohm.
        /// </summary>
        [MarshalAs(UnmanagedType.I2)]
        public short BattImp; // Unit = 1/100 Ohm
        [MarshalAs(UnmanagedType.I2)]
        public short UseRECoupler;
        [MarshalAs(UnmanagedType.I2)]
        public TMeasMode_REM MeasMode;
        [MarshalAs(UnmanagedType.I2)]
        public TMeasurement_REM Measurement; // For context required to process TIOMeas
    }
    #endregion

    #region Enums

    // NUC_101 TFittingRule_REM
    public enum TFittingRule_REM : short // 2
    {
        /// <summary>
        /// The short-backed enum is marshalled as 2 bytes. The gap from 11 to 100 is deliberate
        /// numbering, not missing values.
        /// </summary>
        fr_POGO = 1,
        fr_POGOII = 2,
        fr_NAL = 3,
        fr_NALProf = 4,
        fr_Berger = 5,
        fr_HalfGain = 6,
        fr_ThirdGain = 7,
        fr_DSL = 8,
        fr_LIBBY = 9,
        fr_Byrne = 10,
        /// <summary>
        /// This member uses the ft_ prefix rather than fr_. Code that matches on names sees it
        /// differently from the other rules.
        /// </summary>
        ft_CoxMSU = 11,
        fr_User1 = 100,
        fr_User2 = 101,
        fr_User3 = 102,
        fr_User4 = 103,
        fr_User5 = 104,
        fr_User6 = 105,
        fr_User7 = 106,
        fr_User8 = 107,
        fr_User9 = 108,
        fr_User10 = 109,
        /// <summary>
        /// The unset marker is -32767, not short.MinValue (-32768). Compare against this member,
        /// not against short.MinValue.
        /// </summary>
        fr_Undefined = -32767
    }
    // NUC_101 THIType_REM
    public enum THIType_REM : short // 2
    {
        /// <summary>
        /// The value 0 is not defined, so a zeroed record reads as an undefined number rather than
        /// hit_Undefined.
        /// </summary>
        hit_ITE = 1,
        hit_BTE = 2,
        hit_ITC = 3,
        hit_MITC = 4,
        hit_Body = 5,
        hit_User1 = 6,
        hit_User2 = 7,
        hit_User3 = 8,
        hit_User4 = 9,
        hit_User5 = 10,
        /// <summary>
        /// Uses the same -32767 unset marker as the other version 1 code lists.
        /// </summary>
        hit_Undefined = -32767
    }
    // NUC_101 TMeasurement_REM
    public enum TMeasurement_REM : short // 2
    {
        /// <summary>
        /// There is no 0 member. The numbering jumps from 21 to 50 for meas_InsertGain_U.
        /// </summary>
        meas_AudHand = 1,
        meas_TargHand = 2,
        meas_UnAided = 3,
        meas_OcclResp = 4,
        meas_InsertGain_C = 5,
        meas_AidedResp = 6,
        meas_InputOutput = 7,
        meas_HarmDist = 8,
        meas_OcclEff = 9,
        meas_RECD = 10,
        meas_SPL90 = 11,
        meas_FOG = 12,
        meas_FreqResp = 13,
        meas_BattCurr = 14,
        meas_InterDist = 15,
        meas_EquivNoise = 16,
        meas_AttackRec = 17,
        meas_IndCoil = 18,
        meas_User1 = 19,
        meas_User2 = 20,
        meas_User3 = 21,
        meas_InsertGain_U = 50,
        /// <summary>
        /// This is the -32767 unset marker.
        /// </summary>
        meas_NU = -32767
    };
    // NUC_101 TMeasMode_REM
    public enum TMeasMode_REM : short // 2
    {
        /// <summary>
        /// Values start at 1. A zeroed TRHMeasCond therefore carries no named mode.
        /// </summary>
        mm_Sweep = 1,
        mm_FFT = 2,
        mm_TimeMeas = 3,
        mm_Battery = 4,
        mm_User1 = 5,
        mm_User2 = 6,
        mm_User3 = 7,
        mm_NU = -32767
    }
    // NUC_101 TSignalType_REM
    public enum TSignalType_REM : short // 2
    {
        /// <summary>
        /// The numbering differs from the version 2 TSignalType, where st_Tone is 2. Values cannot
        /// be cast between the two enums directly.
        /// </summary>
        st_Tone = 1,
        st_Warble = 2,
        st_NarrNoise = 3,
        st_TwoTone = 4,
        st_WhiteNoise = 5,
        st_PinkNoise = 6,
        st_SpeechNoise = 7,
        st_Patient = 8,
        st_User1 = 9,
        st_User2 = 10,
        st_User3 = 11,
        st_NU = -32767
    }
    // NUC_102 TSignalOutput_REM.
    public enum TSignalOutput_REM : short // 2
    {
        /// <summary>
        /// Version 1 code list with a -32767 unset marker. TSignalOutput uses 0 for unknown
        /// instead, so map between them explicitly.
        /// </summary>
        so_InternalBox = 1,
        so_ExternalBox = 2,
        so_FF = 3,
        so_InternalBoxCoil = 4,
        so_ExternalBoxCoil = 5,
        so_FFCoil = 6,
        so_AC = 7,
        so_User1 = 8,
        so_User2 = 9,
        so_User3 = 10,
        so_NU = -32767
    }
    // NUC_200 TSignalOutput.
    public enum TSignalOutput : short
    {
        /// <summary>
        /// Version 2 code lists use 0 for unknown, so a zero-filled record reads as so_Unknown. The
        /// user values start at 21.
        /// </summary>
        so_Unknown = 0,   // if TtMeasurement equals none of the defined values
        so_NoSignalOutput = 1,   // if no stimuli is presented
        so_ACL = 2,
        so_ACR = 3,
        so_ACBin = 4,
        so_BCL = 5,
        so_BCR = 6,
        so_BCBin = 7,
        so_FFL = 8,
        so_FFR = 9,
        so_FFBin = 10,
        so_IPL = 11,
        so_IPR = 12,
        so_IPBin = 13,
        so_User1 = 21,   // user defined
        so_User2 = 22,   // user defined
        so_User3 = 23    // user defined
    }
    // NUC_200 TSignalType.
    public enum TSignalType : short
    {
        /// <summary>
        /// The value 0 means unknown here, unlike TSignalType_REM, whose first value 1 is st_Tone.
        /// </summary>
        st_Unknown = 0,
        st_NoSignal = 1,
        st_Tone = 2,
        st_Warble = 3,
        st_NBN = 4,
        st_SN = 5,
        st_WN = 6,
        st_PN = 7,
        st_AUX = 8,
        st_MIC = 9,
        st_User1 = 21,
        st_User2 = 22,
        st_User3 = 23
    }
    // NUC_200 THICondition.
    public enum THICondition : short
    {
        /// <summary>
        /// A zeroed condition reads as hc_Unknown. hc_NoCondition is 1.
        /// </summary>
        hc_Unknown = 0,
        hc_NoCondition = 1,
        hc_UnAided = 2,
        hc_Aided1 = 3,
        hc_Aided2 = 4,
        hc_User1 = 21,
        hc_User2 = 22,
        hc_User3 = 23
    }
    // NUC_200 TSpeechThresholdType.
    public enum TSpeechThresholdType : short
    {
        /// <summary>
        /// Stored after the 68 shared bytes of TMeasureMentCondition200.
        /// </summary>
        th_Unknown = 0, // if TSpeechThresholdType equals none of the defined values
        th_NotUsed = 1, // e.g., if SpeechAudiogram contains a list of SpeechAudiogramPoints with only the output measured (the input used in adjusted), no element of TSpeechThresholdType is used
        th_SRT = 2,     // speech recognition threshold
        th_SDT = 3,     // speech discomfort threshold
        th_SAT = 4,     // speech acceptable threshold
        th_User1 = 21,  // user defined
        th_User2 = 22,  // user defined
        th_User3 = 23   // user defined
    }
    // NUC_200 TPointStatus
    // Measurement status; indicates generally reliability of last measurement
    public enum TPointStatus : short
    {
        /// <summary>
        /// A zero-initialised TTonePoint reads as ps_Unknown, not as ps_DidNotTest.
        /// </summary>
        ps_Unknown = 0,		// If TPointStatus equals none of the defined values
        ps_NoStatus = 1,		// No result status assigned (apparent error)
        ps_AlwaysResponse = 2,		// Patient always responds and no emphasis
        ps_NoResponse = 3,		// No response at max attenuation (=treshold)
        ps_NotMeasureable = 4,		// Site of test, transducers don't match
        ps_DidNotTest = 5,		// Test canceled by clinician
        ps_CouldNotTest = 6,		// Patient could not be tested (special situation),
        ps_User1 = 21,		// User defined
        ps_User2 = 22,		// User defined
        ps_User3 = 23		// User defined
    }
    // NUC_200 TPresentType
    public enum TPresentType : short // Signal Temporal Pattern
    {
        /// <summary>
        /// The value 0 means unknown and 1 means none presented, so the two must not be merged.
        /// </summary>
        pt_Unknown = 0, // If TPresentType equals none of the defined values
        pt_NoPresentType = 1, // If no present type (e.g., if no stimuli was presented)
        pt_Continuous = 2,
        pt_Pulse = 3, // Pulsatile tone of impulse train tone
        pt_ABLB = 4, // Alternating binaurally interrupted binaurally
        pt_AM = 5, // Amplitude modulation of a carrier signal
        pt_FM = 6, // Frequency modulation of a carrier signal
        pt_Impulse = 7, // A single pulse of given Height and Length
        pt_SiSi = 8, // SiSi presentation
        pt_User1 = 21, // User defined
        pt_User2 = 22, // User defined
        pt_User3 = 23 // User defined
    }
    /// <summary>
    /// Each member is one bit, so frequencies combine with bitwise OR. For example, 500, 1000 and
    /// 2000 give 0x4 | 0x10 | 0x40 = 0x54. Without a [Flags] attribute, ToString prints such a
    /// combination as a number.
    /// </summary>
    public enum TToneAvg : ushort // 2
    {
        pta_125 = 0x1,
        pta_250 = 0x2,
        pta_500 = 0x4,
        pta_750 = 0x8,
        pta_1000 = 0x10,
        pta_1500 = 0x20,
        pta_2000 = 0x40,
        pta_3000 = 0x80,
        pta_4000 = 0x100,
        pta_6000 = 0x200,
        pta_8000 = 0x400,
        pta_12000 = 0x800,
        pta_16000 = 0x1000,
        CC_500_1k_2k = pta_500 | pta_1000 | pta_2000,
        pta_User1 = 0x2000,
        pta_User2 = 0x4000,
        /// <summary>
        /// 0x8000 is the top bit. It fits only because the underlying type is ushort, and it would
        /// overflow a short.
        /// </summary>
        pta_User3 = 0x8000
    }
    #endregion

    #region Structs only used once

    /// <summary>
    /// Four 2-byte bit masks make 8 bytes. Field order is left then right ear, first then second
    /// mask.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct TToneAvgCalcValues // 8
    {
        public TToneAvg LeftEar1;
        public TToneAvg LeftEar2;
        public TToneAvg RightEar1;
        public TToneAvg RightEar2;
    }
    
    #endregion

    #endregion
}
