/*
 * Wraps the native NAL-NL2 prescription functions in NalNl2WrapperNative. The public fields and
 * list setters hold the fitting inputs, which each method passes to one native call. CompSpeed,
 * AdultChild, TonalLanguage, Experience and Gender are sent to the native side as soon as they are
 * assigned and are not stored here. Each gain and MPO method allocates a fresh 19-element buffer
 * and turns it into a DomainCurve. The average and individual correction properties query the
 * native side and round on every read. CrossOverFrequencies allocates the crossOver array that
 * SetBWC sends, so it must run first.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CyveZo.XPlatform.Curves;
using CyveZo.XPlatform.Common;
using CyveZo.XPlatform.FittingRules.ThirdParty.Native;
using CyveZo.XPlatform.FittingRules.Interfaces;

namespace CyveZo.XPlatform.FittingRules.ThirdParty
{
    /// <summary>
    /// Stateful per-session wrapper; fields must be set before the methods that read them are
    /// called.
    /// </summary>
    class NAL_NL2Wrapper
    {
        #region Private Constant Variables

        /// <summary>
        /// Length of each result buffer; it must equal the count of NAL_NL2Frequencies, or
        /// CreateCurveFromDoubleArray returns null.
        /// </summary>
        private const int NAL_NL2 = 19;
        private const int graph = 9;

        #endregion Private Constant Variables


        #region Private Instance Variables

        private string _CurrentDllPath;

        /// <summary>
        /// Size of the lineType buffer passed to EarSimulatorGain and TccCouplerGain.
        /// </summary>
        public const int lineTypeCt = 100;
        private const int MaxChannels = 18;
        /// <summary>
        /// Fixed date of birth that RECDadult_avg and REUGadult_avg pass in place of DateOfBirth.
        /// </summary>
        private const int DateOfBirthAdult = 19700101;

        /// <summary>
        /// Null until CrossOverFrequencies runs, and then reallocated to Channels entries on each
        /// call.
        /// </summary>
        private double[] crossOver;

        #endregion Private Instance Variables


        #region Public Instance Variables

        /// <summary>
        /// Write-only; the value goes straight to the native call and nothing keeps it, so there is
        /// nothing to read back.
        /// </summary>
        public int CompSpeed
        {
            set
            {
                NalNl2WrapperNative.SetCompSpeed(value);
            }
        }

        /// <summary>
        /// Sends the current DateOfBirth along with the value, so DateOfBirth must be set first;
        /// later changes to DateOfBirth are not resent.
        /// </summary>
        public int AdultChild
        {
            set
            {
                NalNl2WrapperNative.SetAdultChild(value, this.DateOfBirth);
            }
        }

        public int Channels;
        /// <summary>
        /// Used by GainAt, EarSimulatorGain and TccCouplerGain; the real-ear gain methods take
        /// their own InputLevel parameter, which hides this field.
        /// </summary>
        public double InputLevel;
        public int Limiting;
        public int Mic;
        public int Direction;
        public int Target;
        public int TargetType;
        public int AidQuantity;
        public int AidType;
        public int Tubing;
        public int Vent;
        public int DateOfBirth;
        public int RECDtType;
        public int RECDhType;
        public int REDDType;
        public int REUGType;
        public int RECDmeasType;
        public int EarPiece;
        public int BandWidth;
        public int WideBandCompressionThreshold;
        public int Selection;
        /// <summary>
        /// FittingDepth and RefCoupler feed the RECD native calls.
        /// </summary>
        public int FittingDepth;
        public int RefCoupler;
        private int _MajorVersion;
        private int _MinorVersion;

        public int TonalLanguage
        {
            set 
            {
                NalNl2WrapperNative.SetTonalLanguage(value);
            }
        }

        public int Experience
        {
            set
            {
                NalNl2WrapperNative.SetExperience(value);
            }
        }

        public int Gender
        {
            set
            {
                NalNl2WrapperNative.SetGender(value);
            }
        }
        
        #endregion Public Instance Variables


        #region Private Array Variables

        /// <summary>
        /// Audiogram buffers are doubles here; their 9-element defaults stay in use until a list
        /// setter replaces them.
        /// </summary>
        private double[] _AirConduction = new double[9];
        private double[] _BoneConduction = new double[9];
        private double[] _AirConductionOther = new double[9];
        private double[] _MeasuredRECD = new double[9];
        private double[] _MeasuredREUG = new double[9];

        // index of freqInCh = 0, frequency = 0 => 125 Hz
        private readonly int[] freqInCh = new int[NAL_NL2];

        // index of freqInCh = 0, frequency = 0 => 125 Hz
        private readonly int[] lineType = new int[lineTypeCt];

        // index of _REIR, _REAR, _TccCG, _MPO, _CT = 0, frequency = 0 => 125 Hz
        private readonly double[] cT = new double[NAL_NL2];

        // index of RECD, REUR, rEDD = 0, frequency = 1 => 250 Hz
        private double[] rECDt = new double[graph];
        private double[] rECDh = new double[graph];
        private double[] rEUR = new double[graph];
        private double[] rEDD = new double[graph];


        /// <summary>
        /// All 19 flags are 1 and nothing here changes them; they are passed to
        /// CompressionThreshold.
        /// </summary>
        public int[] calcCh = new[]
        {
           1, 1, 1, 1, 1, 1, 1, 1, 1, 1, 1, 1, 1, 1, 1, 1, 1, 1, 1
        };

        public double[] GainRealEarInsertion = new double[NAL_NL2];


        #endregion Private Variables


        #region Public Properties

        #region MeasuredAudiogramAirConduction
        /// <summary>
        /// Write-only; a null list is ignored, and ToArray copies the list so later changes to it
        /// have no effect.
        /// </summary>
        public List<double> AirConduction
        {
            set
            {
                // index of AC, BC, ACo = 0, frequency = 10 => 250 Hz
                if (value != null)
                    _AirConduction = value.ToArray();
            }
        }
        #endregion MeasuredAudiogramAirConduction


        #region MeasuredAudiogramAirConductionOther
        public List<double> AirConductionOther
        {
            set
            {
                // index of AC, BC, ACo = 0, frequency = 10 => 250 Hz
                if (value != null)
                    _AirConductionOther = value.ToArray();
            }
        }
        #endregion MeasuredAudiogramAirConductionOther


        #region MeasuredAudiogramBoneConduction
        public List<double> BoneConduction
        {
            set
            {
                // index of AC, BC, ACo = 0, frequency = 10 => 250 Hz
                if (value != null)
                    _BoneConduction = value.ToArray();
            }
        }
        #endregion MeasuredAudiogramBoneConduction


        #region MeasuredRECD
        /// <summary>
        /// Copies the list into three separate arrays, so a later native read into rECDt does not
        /// change rECDh.
        /// </summary>
        public List<double> MeasuredRECD
        {
            set
            {
                // index of RECD = 0, frequency = 0 => 125 Hz
                if (value != null)
                {
                    _MeasuredRECD = value.ToArray();
                    rECDt = value.ToArray();
                    rECDh = value.ToArray();
                }
            }
        }
        #endregion MeasuredRECD

        #region MeasuredREUG
        public List<double> MeasuredREUG
        {
            set
            {
                // index of REUG = 0, frequency = 0 => 125 Hz
                if (value != null)
                {
                    _MeasuredREUG = value.ToArray();
                    rEUR = value.ToArray();
                }
            }
        }
        #endregion REUGUse

        #region MeasuredREDD
        /// <summary>
        /// Replaces only rEDD, the buffer used by GetREDDindiv9 and SetREDDindiv9.
        /// </summary>
        public List<double> MeasuredREDD
        {
            set
            {
                // index of REUG = 0, frequency = 0 => 125 Hz
                if (value != null)
                {
                    rEDD = value.ToArray();
                }
            }
        }
        #endregion MeasuredREDD

        
        #region REDD adult avg
        /// <summary>
        /// Each read makes a native call with type 0 into a new 9-element buffer, rounds it, and
        /// returns a new list.
        /// </summary>
        public List<double> REDDadult_avg
        {
            get
            {
                // index of REDD = 0, frequency = 0 => 125 Hz;
                double[] REDDadult_avg = new double[9];
                NalNl2WrapperNative.GetREDDindiv9(REDDadult_avg, 0);
                Round(ref REDDadult_avg);
                return REDDadult_avg.ToList();
            }
        }
        #endregion REDD adult avg

        #region RECDh adult avg
        public List<double> RECDadult_avg
        {
            get
            {
                double[] RECDadult_avg = new double[9];
                // Uses DateOfBirthAdult and passes 0 for the type and coupler arguments, where
                // GetRECDhindiv9 passes RECDhType and RefCoupler.
                NalNl2WrapperNative.GetRECDh_indiv9_NL2(RECDadult_avg, 0, DateOfBirthAdult, this.AidType, Tubing, Vent, 0, FittingDepth);
                Round(ref RECDadult_avg);
                return RECDadult_avg.ToList();
            }
        }
        #endregion RECDh adult avg

        #region RECDt_indiv
        public List<double> RECDt_indiv
        {
            get
            {
                double[] RECDt_indiv = new double[9];
                // Uses this instance's DateOfBirth and earpiece settings, with 0 for the type and
                // coupler arguments.
                NalNl2WrapperNative.GetRECDt_indiv9_NL2(RECDt_indiv, 0, DateOfBirth, this.AidType, this.Tubing, this.Vent, this.EarPiece, 0, this.FittingDepth);
                Round(ref RECDt_indiv);
                return RECDt_indiv.ToList();
            }
        }
        #endregion RECDt_indiv

        #region REUG_avg
        public List<double> REUGindiv
        {
            get
            {
                double[] REUG_avg = new double[9];
                // Passes REUGType and DateOfBirth but a literal 1 in place of Mic.
                NalNl2WrapperNative.GetREURindiv9(REUG_avg, REUGType, DateOfBirth, Direction, 1);
                Round(ref REUG_avg);
                return REUG_avg.ToList();
            }
        }
        #endregion REUG_avg

        #region REUG_avg
        public List<double> REUGadult_avg
        {
            get
            {
                double[] REUG_avg = new double[9];
                // Type 0 and DateOfBirthAdult give the adult average; Mic is again replaced by 1.
                NalNl2WrapperNative.GetREURindiv9(REUG_avg, 0, DateOfBirthAdult, Direction, 1);
                Round(ref REUG_avg);
                return REUG_avg.ToList();
            }
        }
        #endregion REUG_avg




        #region MajorVersion
        /// <summary>
        /// Filled by GetVersion through the ref backing field; the private setter is never used.
        /// </summary>
        public int MajorVersion
        {
            get { return _MajorVersion; }
            private set { _MajorVersion = value; }
        }
        #endregion MajorVersion


        #region MinorVersion
        public int MinorVersion
        {
            get { return _MinorVersion; }
            private set { _MinorVersion = value; }
        }
        #endregion MinorVersion


        #endregion Public Properties


        #region Internal Methods

        /// <summary>
        /// Returns null unless the length matches NAL_NL2Frequencies, and copies values in
        /// AllFrequencies order without replacing any of them.
        /// </summary>
        private DomainCurve CreateCurveFromDoubleArray(double[] targets, CurveType curveType)
        {
            DomainCurve returnCurve = null;
            if (targets != null && targets.Count() == (int)FittingRuleNALConstants.NAL_NL2Frequencies.Count())
            {
                returnCurve = new DomainCurve(curveType, FittingRuleNALConstants.NAL_NL2Frequencies, CyveZo.XPlatform.Common.InputLevel.Soft, Double.NaN);
                int arrayIndex = 0;
                foreach (short frequency in returnCurve.AllFrequencies)
                {
                    returnCurve[frequency] = targets[arrayIndex++];
                }
            }
            return returnCurve;
        }

        #endregion Public Methods


        #region NAL2_CSharp.cs

        #region GainAt
        /// <summary>
        /// Makes one native call per frequency index from 0 to the count minus one; each call
        /// returns that index's gain as a double, which is stored even though the variable is named
        /// err.
        /// </summary>
        public DomainCurve GainAt()
        {
            double[] result = new double[NAL_NL2];

            double err = -1;
            for (int i = 0; i < FittingRuleNALConstants.NAL_NL2Frequencies.Length; i++)
            {
                err = NalNl2WrapperNative.GainAt_NL2(i, TargetType, _AirConduction, _BoneConduction, InputLevel, Limiting, Channels, Direction, Mic, _AirConductionOther, AidQuantity, BandWidth,Target,  AidType, Tubing, Vent, RECDmeasType);
                result[i] = err;
            }

            return CreateCurveFromDoubleArray(result, CurveType.Target);
        }

        #endregion GainAt

        #region RealEarInsertionGain
        /// <summary>
        /// The int InputLevel parameter hides the field; the result becomes a CurveType.Target
        /// curve.
        /// </summary>
        public DomainCurve GetRealEarInsertionGain(int InputLevel)
        {
            double[] result = new double[NAL_NL2];
            int err = NalNl2WrapperNative.RealEarInsertionGain_NL2(result, _AirConduction, _BoneConduction, InputLevel, Limiting, Channels, Direction, Mic, _AirConductionOther, AidQuantity);
            
            return CreateCurveFromDoubleArray(result, CurveType.Target);
        }

        #endregion RealEarInsertionGain

        #region RealAidedGain
        /// <summary>
        /// Same inputs as the insertion gain but with a double level; the result becomes a
        /// CurveType.TCC curve.
        /// </summary>
        public DomainCurve GetRealAidedGain(double InputLevel)
        {
            double[] result = new double[NAL_NL2];
            int err = NalNl2WrapperNative.RealEarAidedGain_NL2(result, _AirConduction, _BoneConduction, InputLevel, Limiting, Channels, Direction, Mic, _AirConductionOther, AidQuantity);
            
            return CreateCurveFromDoubleArray(result, CurveType.TCC);
        }
        #endregion RealAidedGain
        #region Earsimulatorgain
        /// <summary>
        /// Uses the InputLevel field and the shared lineType buffer.
        /// </summary>
        public DomainCurve EarSimulatorGain()
        {
            double[] result = new double[NAL_NL2];
            int err = NalNl2WrapperNative.EarSimulatorGain_NL2(result, _AirConduction, _BoneConduction, InputLevel, Limiting, Channels, Direction, Mic,
                  Target, AidType, _AirConductionOther, AidQuantity, Tubing, Vent, RECDmeasType, lineType);

            return CreateCurveFromDoubleArray(result, CurveType.Target);
        }
        #endregion 

        /// <summary>
        /// Unlike the older wrapper, 999 values are left as they are because this
        /// CreateCurveFromDoubleArray replaces nothing.
        /// </summary>
        public DomainCurve GenerateMPO(MPO_Type mpoType)
        {
            double[] MPO = new double[NAL_NL2];
            int err = NalNl2WrapperNative.getMPO_NL2(MPO, (int)mpoType, _AirConduction, _BoneConduction, Channels, Limiting);
            
            return CreateCurveFromDoubleArray(MPO, CurveType.MPO);
        }

        #region TccCouplerGain
        /// <summary>
        /// Same arguments as EarSimulatorGain, but a different native function.
        /// </summary>
        public DomainCurve TccCouplerGain()
        {
            double[] result = new double[NAL_NL2];
            var err = NalNl2WrapperNative.TccCouplerGain_NL2(result, _AirConduction, _BoneConduction, InputLevel, Limiting, Channels, Direction, Mic,
                Target, AidType, _AirConductionOther, AidQuantity, Tubing, Vent, RECDmeasType, lineType);
            
            return CreateCurveFromDoubleArray(result, CurveType.Target);
        }

        #endregion TccCouplerGain

        #region CrossOverFrequencies

        /// <summary>
        /// Allocates Channels entries before the call; Channels = 0 gives an empty array, and a
        /// negative value makes the allocation throw OverflowException.
        /// </summary>
        public int CrossOverFrequencies()
        {
            crossOver = null;
            crossOver = new double[Channels];
            var err = NalNl2WrapperNative.CrossOverFrequencies_NL2(crossOver, Channels, _AirConduction, _BoneConduction, freqInCh);

            return err;
        }

        #endregion

        #region CompressionThreshold

        public int CompressionThreshold()
        {
            var err = NalNl2WrapperNative.CompressionThreshold_NL2(cT, BandWidth, Selection, WideBandCompressionThreshold, AidType, Direction, Mic, calcCh);

            return err;
        }

        #endregion

        #region SetBWC

        /// <summary>
        /// Sends the array from the last CrossOverFrequencies call, which holds that call's
        /// Channels entries; before any such call it is null.
        /// </summary>
        public int SetBWC()
        {
            var err = NalNl2WrapperNative.setBWC(Channels, crossOver);

            return err;
        }

        #endregion

        #region GetREDDindiv9

        public int GetREDDindiv9()
        {
            var err = NalNl2WrapperNative.GetREDDindiv9(rEDD, REDDType);

            return err;
        }

        #endregion

        #region SetREDDindiv9

        /// <summary>
        /// Rounds rEDD in place before sending it, so the stored values stay rounded afterwards.
        /// </summary>
        public int SetREDDindiv9()
        {
            Round(ref rEDD);
            var err = NalNl2WrapperNative.SetREDDindiv9(rEDD, REDDType);

            return err;
        }

        #endregion

        #region GetRECDtindiv9

        /// <summary>
        /// The native call is given rECDt, which holds the measured list or its 9-element default.
        /// </summary>
        public int GetRECDtindiv9()
        {
            var err = NalNl2WrapperNative.GetRECDt_indiv9_NL2(rECDt, RECDtType, DateOfBirth, AidType, Tubing, Vent, EarPiece, RefCoupler, FittingDepth);

            return err;
        }

        #endregion

        #region GetRECDh_indiv9

        public int GetRECDhindiv9()
        {
            var err = NalNl2WrapperNative.GetRECDh_indiv9_NL2(rECDh, RECDhType, DateOfBirth, AidType, Tubing, Vent, RefCoupler, FittingDepth);

            return err;
        }

        #endregion

        #region GetREURindiv9

        public int GetREURindiv9()
        {
            var err = NalNl2WrapperNative.GetREURindiv9(rEUR, REUGType, DateOfBirth, Direction, Mic);

            return err;
        }

        #endregion

        #region SetRECDt_indiv
        /// <summary>
        /// The RECD setters send rECDt and rECDh without rounding them first.
        /// </summary>
        public int SetRECDtindiv9()
        {
            var err = NalNl2WrapperNative.SetRECDt_indiv9_NL2(rECDt);

            return err;
        }

        #endregion SetRECDt_indiv

        #region SetRECDh_indiv
        public int SetRECDhindiv9()
        {
            var err = NalNl2WrapperNative.SetRECDh_indiv9_NL2(rECDh);

            return err;
        }

        #endregion SetRECDh_indiv

        #region SetREURindiv9
        /// <summary>
        /// Rounds rEUR in place before sending it, together with the same type, date of birth and
        /// microphone settings GetREURindiv9 uses.
        /// </summary>
        public int SetREURindiv9()
        {
            Round(ref rEUR);
            var err = NalNl2WrapperNative.SetREURindiv9(rEUR, REUGType, DateOfBirth, Direction, Mic);

            return err;
        }
        #endregion SetREURindiv9


        #endregion NAL2_CSharp.cs

        /// <summary>
        /// Checks the file and reads the version only for a new path; if Guard throws, the path is
        /// not stored and will be checked again on the next call.
        /// </summary>
        public void GetVersion(string path)
        {
            if (_CurrentDllPath != path)
            {
                Guard.FileExists(path);

                NalNl2WrapperNative.dllVersion(ref _MajorVersion, ref _MinorVersion);

                _CurrentDllPath = path;
            }
        }

        /// <summary>
        /// Math.Round rounds halves to even, so 2.5 becomes 2 and 3.5 becomes 4.
        /// </summary>
        private static void Round(ref double[] array)
        {
            for (int i = 0; i < array.Length; i++)
            {
                // Fix data so that values calculations does not differ over 1dB
                array[i] = Math.Round(array[i]);
            }
        }
    }
}
