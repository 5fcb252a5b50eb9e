/*
 * Wraps the native DSL engine in FuseDsl5WrapperNative. Callers fill the public audiogram, aid and
 * transducer members, and ApplySettings pushes them to the native side. Each Get or Generate
 * method then fetches one curve and copies it by position into a DomainCurve or AudiogramCurve.
 * The Get methods call ApplySettings themselves and the Generate methods do not, so settings must
 * be applied before generating targets or MPO. Working arrays hold the ten extended frequencies:
 * for the basic set, the setters append DSLBLANK and most results are trimmed back to nine.
 * Generation repeats while the result is all blank, until MaxDuration passes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CyveZo.XPlatform.Common;
using CyveZo.XPlatform.Curves;
using CyveZo.XPlatform.FittingRules.ThirdParty.Native;
using DomainCurve = CyveZo.XPlatform.Curves.DomainCurve;
using Transducer = CyveZo.XPlatform.Common.Transducer;

namespace CyveZo.XPlatform.FittingRules.ThirdParty
{
    public class FuseDsl5Wrapper
    {
        public int AidQuantity;
        public AidTypes AidType;
        public TubeType TubeType;
        public int ClientType;//Adult0Pediatric1
        public double AgeinMonths;
        public bool IsUsingMeasuredRECD
        {
            get { return _IsUsingMeasuredRECD; }
            set { if (_IsUsingMeasuredRECD != value) _IsUsingMeasuredRECD = value; }
        }
        /// <summary>
        /// A null list is ignored and the previous array is kept. The length is not checked: the
        /// basic set turns n values into n+1 with DSLBLANK last, and the extended set stores them
        /// unchanged. The other list setters below behave the same way.
        /// </summary>
        public List<double> AirConduction { set { if (value != null) _AirConduction = ConvertToExtended(value.ToArray()); } }
        public List<double> BoneConduction { set { if (value != null) _BoneConduction = ConvertToExtended(value.ToArray()); } }
        public bool BinauralCorrection;
        public List<double> LoudnessDiscomfort { set { if (value != null) _UCL = ConvertToExtended(value.ToArray()); } }
        public CyveZo.XPlatform.Common.Transducer AudiometricTransducer = CyveZo.XPlatform.Common.Transducer.Undefined;
        public CyveZo.XPlatform.Common.AudiometricMeasurement MeasuredIn = CyveZo.XPlatform.Common.AudiometricMeasurement.Undefined;
        public Acoustic_Transform_Procedures RecdTransducer;  //RecdProcedure
        public List<double> MeasuredRECD { set { if (value != null) _MeasuredRECD = ConvertToExtended(value.ToArray()); } }
        public Acoustic_Transform_Procedures ReugTransducer;  //ReugProcedure
        public List<double> MeasuredREUG { set { if (value != null) _MeasuredREUG = ConvertToExtended(value.ToArray()); } }
        public bool IsUsingMeasuredREUG
        {
            get { return _IsUsingMeasuredREUG; }
            set { if (_IsUsingMeasuredREUG != value) _IsUsingMeasuredREUG = value; }
        }
        /// <summary>
        /// Besides storing the converted values, this marks the correction as set. ApplySettings
        /// sends the correction only after this setter has received a non-null list, and the flag
        /// is never cleared.
        /// </summary>
        public List<double> CorrectionnHLtoeHL { set { if (value != null) { _CorrectionnHLtoeHL = ConvertToExtended(value.ToArray()); _IsNhlToeHLInitialized = true; } } }

        public enum VerificationSignal
        {
            SPEECH = 0,
            PURETONE = 1,
            SPEECH_NOISE = 2
        }
        /// <summary>
        /// The members take the default values 0 to 4 in order, so REAG is 1, REIG is 2 and
        /// COUPLER_SPL is 4. These numbers are what SetVerificationOutputFormat receives.
        /// </summary>
        public enum Verification_Format
        {
            REAR,
            REAG,
            REIG,
            COUPLER_GAIN,
            COUPLER_SPL
        }
        /// <summary>
        /// SetHiStyle receives these explicit numbers as ints, so renumbering or reordering the
        /// members changes what is sent.
        /// </summary>
        private enum Hearing_Aid_Style
        {
            BTE = 0,
            ITC = 1,
            ITE = 2,
            BODY = 3,
            CIC_DEEP = 4,
            CIC_SHALLOW = 5,
            RITE_DEEP = 6,
            RITE_SHALLOW = 7
        };

        /// <summary>
        /// Set in the constructor: the nine-entry DSL list for Basic or the ten-entry list for
        /// Extended, each paired with the matching target frequency list.
        /// </summary>
        private readonly short[] _DSLFrequencies;
        private readonly short[] _TargetFrequencies;
        internal short[] DSLFrequencies => _DSLFrequencies;
        internal short[] TargetFrequencies => _TargetFrequencies;

        private double[] _AirConduction;
        private double[] _BoneConduction;
        private double[] _UCL;
        private double[] _MeasuredRECD;
        private double[] _MeasuredREUG;
        /// <summary>
        /// Holds ten zeros until the setter runs, and it is not sent to the native side before then
        /// because _IsNhlToeHLInitialized stays false.
        /// </summary>
        private double[] _CorrectionnHLtoeHL = new double[FittingRuleDSLConstants.DSLAudiometricFrequenciesTotal];
        private bool _IsNhlToeHLInitialized = false;

        private readonly FrequencySet _FrequencySet = FrequencySet.Basic;
        /// <summary>
        /// Fixed input level that both MPO methods pass.
        /// </summary>
        private readonly int MPOInputLevel = 90;
        private bool _IsUsingMeasuredRECD = false;
        private bool _IsUsingMeasuredREUG = false;

        // Claculating Target Curves takes a long time, maybe because DSL is outputting 
        //   things on the console etc. Limit how many times we try.
        // Timing: First 2 Calls DSL takes +-300ms then it starts to converge to ~45 ms
        private static readonly TimeSpan MaxDuration = new TimeSpan(0, 0, 0, 0, milliseconds: 100);

        /// <summary>
        /// Accepts only Basic and Extended and throws NotSupportedException for any other set. All
        /// working arrays start as ten zeros whichever set is chosen. ConvertToExtended and
        /// ConvertToNonExtended bridge the nine-entry basic data to that length.
        /// </summary>
        internal FuseDsl5Wrapper(FrequencySet frequencySet)
        {
            _FrequencySet = frequencySet;
            if (_FrequencySet == FrequencySet.Basic)
            {
                _DSLFrequencies = FittingRuleDSLConstants.DSLFrequencies;
                _TargetFrequencies = FittingRuleConstants.TargetFrequencies;
            }
            else if (_FrequencySet == FrequencySet.Extended)
            {
                _DSLFrequencies = FittingRuleDSLConstants.DSLFrequenciesExtendedBandwidth;
                _TargetFrequencies = FittingRuleConstants.TargetFrequenciesExtended;
            }
            else
            {
                throw new NotSupportedException($"Fitting Rule does not support Frequency Set: {_FrequencySet}");
            }
            _AirConduction = new double[FittingRuleDSLConstants.DSLAudiometricFrequenciesTotal];
            _BoneConduction = new double[FittingRuleDSLConstants.DSLAudiometricFrequenciesTotal];
            _UCL = new double[FittingRuleDSLConstants.DSLAudiometricFrequenciesTotal];
            _MeasuredRECD = new double[FittingRuleDSLConstants.DSLAudiometricFrequenciesTotal];
            _MeasuredREUG = new double[FittingRuleDSLConstants.DSLAudiometricFrequenciesTotal];
        }

        /// <summary>
        /// Calls action to fill target, then repeats while IsBlank reports every entry is still
        /// DSLBLANK. The time check runs only after a call, so there is always at least one call,
        /// and the last one may start just before 100 ms and end well after. On timeout the target
        /// stays blank and no error is raised; InitializeCurveWithValue is where callers notice it.
        /// A null action leaves the zero-filled array, which is not blank, so the loop ends at
        /// once.
        /// </summary>
        private static void GenerateCurveHelper(double[] target, short shInputLevel, short verificationSignal, WrapperCall action)
        {
            bool bRetry = true;
            DateTime start = DateTime.Now;
            while (bRetry)
            {
                action?.Invoke(target, shInputLevel, verificationSignal);
                bRetry = IsBlank(target);
                // We get start from the dotnet side, since, this is a while loop that 
                //   keeps getting called repeatedly in a runloop till it hits the termination condition.
                
                if ((bRetry) && (DateTime.Now > start.Add(MaxDuration)))
                {
                    break;
                }
            }
        }

        /// <summary>
        /// The (int) cast truncates toward zero, so DSLBLANK -999.9 becomes -999, and any value
        /// from just above -1000 up to -999.0 counts as blank: -999.2 counts and -998.9 does not. A
        /// null array counts as blank, and so does an empty one, because All is true on no
        /// elements.
        /// </summary>
        private static bool IsBlank(double[] curve)
        {
            return (curve != null) ? curve.All(t => (int)t == (int)FittingRuleDSLConstants.DSLBLANK) : true;
        }

        /// <summary>
        /// Fills every frequency with value only when the curve's AssignedFrequencies is empty, as
        /// follows when every entry handed to CreateDomainCurveFromDoubleValues was blank, and
        /// returns true in that case. GenerateTargetCurves and GenerateREAGCurves expose this
        /// result as bError.
        /// </summary>
        private bool InitializeCurveWithValue(ref DomainCurve curve, double value)
        {
            bool bInitialized = false;
            if (curve.AssignedFrequencies.Count == 0)
            {
                bInitialized = true;
                foreach (short frequency in curve.AllFrequencies)
                    curve[frequency] = value;
            }
            return bInitialized;
        }

        /// <summary>
        /// Copies values onto the curve by position in AllFrequencies order. Blank entries and
        /// positions past the end of values are skipped, which leaves those frequencies unassigned.
        /// Entries beyond the curve's frequency count are never read.
        /// </summary>
        private void CreateDomainCurveFromDoubleValues(ref DomainCurve curve, double[] values)
        {
            int Index = 0;
            foreach (short frequency in curve.AllFrequencies)
            {
                if (Index < values.Length && (int)values[Index] != (int)FittingRuleDSLConstants.DSLBLANK)
                    curve[frequency] = values[Index];
                Index++;
            }
        }

        /// <summary>
        /// Same positional copy as above, for an AudiogramCurve.
        /// </summary>
        private void CreateDomainCurveFromDoubleValues(ref AudiogramCurve curve, double[] values)
        {
            int Index = 0;
            foreach (short frequency in curve.AllFrequencies)
            {
                if (Index < values.Length && (int)values[Index] != (int)FittingRuleDSLConstants.DSLBLANK)
                    curve[frequency] = values[Index];
                Index++;
            }
        }

        /// <summary>
        /// Applies the current settings first, so the result reflects every member set since the
        /// last call.
        /// </summary>
        public AudiogramCurve GetAdjustedThresholds()
        {
            AudiogramCurve thresholdCurve = new AudiogramCurve(AudiogramCurveType.AdjustedThresholds, _DSLFrequencies);
            double[] Thresholds = new double[FittingRuleDSLConstants.DSLAudiometricFrequenciesTotal];
            ApplySettings();
            FuseDsl5WrapperNative.GetAdjustedThreasold(Thresholds);
            Thresholds = ConvertToNonExtended(Thresholds);
            CreateDomainCurveFromDoubleValues(ref thresholdCurve, Thresholds);
            return thresholdCurve;
        }

        /// <summary>
        /// The transducer argument goes to the native estimate directly as a short. It is separate
        /// from RecdTransducer, which ApplySettings sends as the procedure type.
        /// </summary>
        public DomainCurve GetEstimatedRecd(Acoustic_Transform_Procedures transducer)
        {
            DomainCurve recdCurve = new DomainCurve(CurveType.Recd, _DSLFrequencies);
            double[] Recd = new double[FittingRuleDSLConstants.DSLAudiometricFrequenciesTotal];
            ApplySettings();

            FuseDsl5WrapperNative.GetEstimatedRECD(Recd, (short)transducer);
            Recd = ConvertToNonExtended(Recd);
            CreateDomainCurveFromDoubleValues(ref recdCurve, Recd);

            return recdCurve;
        }

        /// <summary>
        /// Builds the curve on the target frequency list rather than the DSL list, so the
        /// positional copy places values onto those frequencies in their order. isfor2ccCoupler
        /// chooses which native threshold call fills the array.
        /// </summary>
        public AudiogramCurve GetThresholdsIndbSPL(bool isfor2ccCoupler)
        {
            AudiogramCurve thresholdCurve = new AudiogramCurve(AudiogramCurveType.AdjustedThresholds, _TargetFrequencies);
            double[] Thresholds = new double[FittingRuleDSLConstants.DSLAudiometricFrequenciesTotal];
            ApplySettings();
            if (isfor2ccCoupler)
            {
                FuseDsl5WrapperNative.Get2ccThreasoldsIndbSPL(Thresholds);
            }
            else
            {
                FuseDsl5WrapperNative.GetThreasoldsIndbSPL(Thresholds);
            }
            Thresholds = ConvertToNonExtended(Thresholds);
            CreateDomainCurveFromDoubleValues(ref thresholdCurve, Thresholds);
            return thresholdCurve;
        }

        public DomainCurve GetEstimatedReug(Acoustic_Transform_Procedures transducer)
        {
            DomainCurve reugCurve = new DomainCurve(CurveType.EstimatedReug, _DSLFrequencies);
            double[] Reug = new double[FittingRuleDSLConstants.DSLAudiometricFrequenciesTotal];
            ApplySettings();
            FuseDsl5WrapperNative.GetEstimatedREUG(Reug, (short)transducer);
            Reug = ConvertToNonExtended(Reug);
            CreateDomainCurveFromDoubleValues(ref reugCurve, Reug);
            return reugCurve;
        }

        /// <summary>
        /// As with the thresholds, the result is placed on the target frequencies, and the flag
        /// chooses between the 2cc and the other native UCL estimate.
        /// </summary>
        public AudiogramCurve GetEstimatedUCL(bool isfor2ccCoupler)
        {
            AudiogramCurve uclCurve = new AudiogramCurve(AudiogramCurveType.EstimatedUCL, _TargetFrequencies);
            double[] UCL = new double[FittingRuleDSLConstants.DSLAudiometricFrequenciesTotal];
            ApplySettings();
            if (isfor2ccCoupler)
            {
                FuseDsl5WrapperNative.GetEstimated2ccUCL(UCL);
            }
            else
            {
                FuseDsl5WrapperNative.GetEstimatedUCL(UCL);
            }
            UCL = ConvertToNonExtended(UCL);
            CreateDomainCurveFromDoubleValues(ref uclCurve, UCL);
            return uclCurve;
        }

        /// <summary>
        /// Maps AidTypes to the native style: CIC is taken as shallow, and unlisted types fall back
        /// to BTE. A thin tube overrides the aid type, so an ITE with TubeType.Thin is sent as
        /// RITE_SHALLOW, value 7.
        /// </summary>
        private void SetHearingAidStyle()
        {
            Hearing_Aid_Style aidStyle = Hearing_Aid_Style.BTE;
            switch (AidType)
            {
                case AidTypes.BTE: aidStyle = Hearing_Aid_Style.BTE; break;
                case AidTypes.CIC: aidStyle = Hearing_Aid_Style.CIC_SHALLOW; break;
                case AidTypes.ITC: aidStyle = Hearing_Aid_Style.ITC; break;
                case AidTypes.ITE: aidStyle = Hearing_Aid_Style.ITE; break;
                case AidTypes.Receiver_in_the_Ear: aidStyle = Hearing_Aid_Style.RITE_SHALLOW; break; // assume shallow to avoid occlusion
                default: aidStyle = Hearing_Aid_Style.BTE; break;
            }
            if (TubeType == TubeType.Thin)
            {
                aidStyle = Hearing_Aid_Style.RITE_SHALLOW; // assume shallow to avoid occlusion
            }
            FuseDsl5WrapperNative.SetHiStyle((int)aidStyle);
        }

        /// <summary>
        /// Pushes all wrapper state into the native engine. Nothing reaches the native side until
        /// this runs, and every Generate method relies on it having been called beforehand.
        /// </summary>
        public void ApplySettings()
        {
            FuseDsl5WrapperNative.SetAge(AgeinMonths);
            FuseDsl5WrapperNative.SetClientType(ClientType);

            // This rewrites the public member itself, so the change persists after the call.
            if (AudiometricTransducer == CyveZo.XPlatform.Common.Transducer.Undefined)
                AudiometricTransducer = CyveZo.XPlatform.Common.Transducer.Unknown;
            FuseDsl5WrapperNative.SetTransducerType((int)AudiometricTransducer);

            SetHearingAidStyle();

            FuseDsl5WrapperNative.SetThresholdData(_AirConduction);
            FuseDsl5WrapperNative.SetBctData(_BoneConduction);
            FuseDsl5WrapperNative.SetUpperLimitData(_UCL);
            
            // This runs after the transducer step above, so an Undefined transducer also forces
            // MeasuredIn to Unknown. MeasuredIn then stays Unknown until a caller assigns it
            // again, even if a known transducer is set later.
            if (MeasuredIn == CyveZo.XPlatform.Common.AudiometricMeasurement.Undefined || AudiometricTransducer == CyveZo.XPlatform.Common.Transducer.Unknown)
                MeasuredIn = CyveZo.XPlatform.Common.AudiometricMeasurement.Unknown;

            FuseDsl5WrapperNative.SetMeasuredIn((short)MeasuredIn);
            FuseDsl5WrapperNative.SetRECDProcedureType((short)RecdTransducer);
            FuseDsl5WrapperNative.SetMeasuredRECDData(_MeasuredRECD);
            FuseDsl5WrapperNative.SetREUGProcedureType((short)ReugTransducer);
            FuseDsl5WrapperNative.SetMeasuredREUGData(_MeasuredREUG);
            if(_IsNhlToeHLInitialized)
                FuseDsl5WrapperNative.SetnHLeHLData(_CorrectionnHLtoeHL);
            if (BinauralCorrection)
            {
                FuseDsl5WrapperNative.SetBinaural(1);
            }
            else
            {
                FuseDsl5WrapperNative.SetBinaural(0);
            }
        }

        /// <summary>
        /// Uses the REAR native call and selects no verification format first. If every retry came
        /// back blank, the curve is filled flat with inputLevel instead, and no error flag is
        /// returned.
        /// </summary>
        public DomainCurve GenerateOutputTargetsinDBSPL(short inputLevel, VerificationSignal vsSignal)
        {
            DomainCurve outputTargets = new DomainCurve(CurveType.Target, _DSLFrequencies);
            double[] target = new double[FittingRuleDSLConstants.DSLAudiometricFrequenciesTotal];

            GenerateCurveHelper(target, inputLevel, (short)vsSignal, delegate (double[] curve, short shInputLevel, short verificationSignal)
            {
                FuseDsl5WrapperNative.GenerateREARTargetCurvesByInputLevel(curve, shInputLevel, verificationSignal);
            });
            target = ConvertToNonExtended(target);
            CreateDomainCurveFromDoubleValues(ref outputTargets, target);
            InitializeCurveWithValue(ref outputTargets, inputLevel);

            return outputTargets;
        }

        /// <summary>
        /// Selects COUPLER_SPL (4) before generating and skips ConvertToNonExtended; the positional
        /// copy reads only as many entries as the curve has frequencies. An all-blank result is
        /// filled with inputLevel.
        /// </summary>
        public DomainCurve Generate2ccOutputTargetsinDBSPL(short inputLevel, VerificationSignal vsSignal)
        {
            DomainCurve outputTargets = new DomainCurve(CurveType.Target, _DSLFrequencies);
            double[] target = new double[FittingRuleDSLConstants.DSLAudiometricFrequenciesTotal];

            FuseDsl5WrapperNative.SetVerificationOutputFormat((short)Verification_Format.COUPLER_SPL);
            GenerateCurveHelper(target, inputLevel, (short)vsSignal, delegate (double[] curve, short shInputLevel, short verificationSignal)
            {
                FuseDsl5WrapperNative.GenerateTargetCurvesByInputLevel(curve, shInputLevel, verificationSignal);
            });
            CreateDomainCurveFromDoubleValues(ref outputTargets, target);
            InitializeCurveWithValue(ref outputTargets, inputLevel);

            return outputTargets;
        }

        /// <summary>
        /// Discards the error flag from the overload below.
        /// </summary>
        public DomainCurve GenerateTargetCurves(short inputLevel, VerificationSignal vsSignal)
        {
            bool bError = false;
            return GenerateTargetCurves(inputLevel, vsSignal, out bError);
        }

        /// <summary>
        /// Selects REIG (2) before the native call. bError is true when only blanks came back and
        /// the curve was filled with 0.
        /// </summary>
        public DomainCurve GenerateTargetCurves(short inputLevel, VerificationSignal vsSignal, out bool bError)
        {
            DomainCurve outputTargets = new DomainCurve(CurveType.Target, _DSLFrequencies);
            double[] target = new double[FittingRuleDSLConstants.DSLAudiometricFrequenciesTotal];
            
            FuseDsl5WrapperNative.SetVerificationOutputFormat((short)Verification_Format.REIG);
            GenerateCurveHelper(target, inputLevel, (short)vsSignal, delegate (double[] curve, short shInputLevel, short verificationSignal)
            {
                FuseDsl5WrapperNative.GenerateTargetCurvesByInputLevel(curve, shInputLevel, verificationSignal);
            });
            target = ConvertToNonExtended(target);
            CreateDomainCurveFromDoubleValues(ref outputTargets, target);
            bError = InitializeCurveWithValue(ref outputTargets, 0);

            return outputTargets;
        }
        /// <summary>
        /// Same as GenerateTargetCurves, except that it selects REAG (1) and tags the curve as
        /// REAG.
        /// </summary>
        public DomainCurve GenerateREAGCurves(short inputLevel, VerificationSignal vsSignal, out bool bError)
        {
            DomainCurve outputTargets = new DomainCurve(CurveType.REAG, _DSLFrequencies);
            double[] target = new double[FittingRuleDSLConstants.DSLAudiometricFrequenciesTotal];

            FuseDsl5WrapperNative.SetVerificationOutputFormat((short)Verification_Format.REAG);
            GenerateCurveHelper(target, inputLevel, (short)vsSignal, delegate (double[] curve, short shInputLevel, short verificationSignal)
            {
                FuseDsl5WrapperNative.GenerateTargetCurvesByInputLevel(curve, shInputLevel, verificationSignal);
            });
            target = ConvertToNonExtended(target);
            CreateDomainCurveFromDoubleValues(ref outputTargets, target);
            bError = InitializeCurveWithValue(ref outputTargets, 0);

            return outputTargets;
        }

        /// <summary>
        /// Calls the 2cc coupler gain routine without selecting a verification format. An all-blank
        /// result becomes a flat 0 curve, with no error reported.
        /// </summary>
        public DomainCurve GenerateCouplerTargetCurves(short inputLevel, VerificationSignal vsSignal)
        {
            DomainCurve outputTargets = new DomainCurve(CurveType.Target, _DSLFrequencies);
            double[] target = new double[FittingRuleDSLConstants.DSLAudiometricFrequenciesTotal];
            GenerateCurveHelper(target, inputLevel, (short)vsSignal, delegate (double[] curve, short shInputLevel, short verificationSignal)
            {
                FuseDsl5WrapperNative.Generate2ccCouplerGain(curve, shInputLevel, verificationSignal);
            });

            target = ConvertToNonExtended(target);
            CreateDomainCurveFromDoubleValues(ref outputTargets, target);
            InitializeCurveWithValue(ref outputTargets, 0);

            return outputTargets;
        }

        /// <summary>
        /// Runs at the fixed input level of 90 with signal 0, the SPEECH value. No fill step
        /// follows, so blank entries stay unassigned in the returned curve.
        /// </summary>
        public DomainCurve GenerateMPO()
        {
            DomainCurve mpoCurve = new DomainCurve(CurveType.Mpo, _DSLFrequencies);
            double[] MPO = new double[FittingRuleDSLConstants.DSLAudiometricFrequenciesTotal];
            GenerateCurveHelper(MPO, (short)MPOInputLevel, 0, delegate (double[] curve, short shInputLevel, short verificationSignal)
            {
                FuseDsl5WrapperNative.GenerateMPO(curve, shInputLevel, verificationSignal);
            });
            MPO = ConvertToNonExtended(MPO);
            CreateDomainCurveFromDoubleValues(ref mpoCurve, MPO);
            return mpoCurve;
        }

        /// <summary>
        /// Differs from GenerateMPO only in passing 4, the COUPLER_SPL value, in the verification
        /// signal slot.
        /// </summary>
        public DomainCurve Generate2ccCouplerMPO()
        {
            DomainCurve mpoCurve = new DomainCurve(CurveType.Mpo, _DSLFrequencies);
            double[] MPO = new double[FittingRuleDSLConstants.DSLAudiometricFrequenciesTotal];
            GenerateCurveHelper(MPO, (short)MPOInputLevel, (short)Verification_Format.COUPLER_SPL, delegate (double[] curve, short shInputLevel, short verificationSignal)
            {
                FuseDsl5WrapperNative.GenerateMPO(curve, shInputLevel, verificationSignal);
            });
            MPO = ConvertToNonExtended(MPO);
            CreateDomainCurveFromDoubleValues(ref mpoCurve, MPO);
            return mpoCurve;
        }


        /// <summary>
        /// For Basic, drops the last entry, turning ten values into nine and removing the 8 kHz
        /// slot. For Extended, returns the same array reference, not a copy.
        /// </summary>
        private double[] ConvertToNonExtended(double[] input)
        {
            double[] output;
            if (_FrequencySet == FrequencySet.Basic)
            {
                output = new double[input.Length - 1];
                Array.Copy(input, output, output.Length);
            }
            else if (_FrequencySet == FrequencySet.Extended)
            {
                output = input;
            }
            else
            {
                throw new NotSupportedException($"Fitting Rule does not support Frequency Set: {_FrequencySet}");
            }
            return output;
        }

        /// <summary>
        /// For Basic, appends DSLBLANK, so nine audiogram values become ten with the 8 kHz slot
        /// marked blank. For Extended, the input array itself is returned.
        /// </summary>
        private double[] ConvertToExtended(double[] input)
        {
            double[] output;
            if (_FrequencySet == FrequencySet.Basic)
            {
                output = new double[input.Length + 1];
                Array.Copy(input, output, input.Length);
                output[output.Length -1] = FittingRuleDSLConstants.DSLBLANK;
            }
            else if (_FrequencySet == FrequencySet.Extended)
            {
                output = input;
            }
            else
            {
                throw new NotSupportedException($"Fitting Rule does not support Frequency Set: {_FrequencySet}");
            }
            return output;
        }

        /// <summary>
        /// Signature shared by the delegates handed to GenerateCurveHelper; each one forwards to a
        /// single native generation call.
        /// </summary>
        private delegate void WrapperCall(double[] curve, short shInputLevel, short verificationSignal);
    }
}
