/*
 * Wraps the native NAL prescription functions in NalWrapperNative. Callers set the public fitting
 * fields and the audiogram and measurement lists first, and each method then passes that state to
 * one native call. GainAt and GenerateMPO turn 19-point results into DomainCurve objects, while
 * the other methods return the native status code and keep their results in private arrays. Some
 * arrays are shared between calls: GainAt, RealEarInsertionGain and RealEarAidedGain all use rEIR
 * and rEAR, and SetBWC uses the crossOver values left by CrossOverFrequencies, so the order of
 * calls matters. GetVersion checks the library path once per distinct path.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using CyveZo.XPlatform.Curves;
using CyveZo.XPlatform.Common;
using CyveZo.XPlatform.FittingRules.ThirdParty.Native;
using CyveZo.XPlatform.FittingRules.Interfaces;

namespace CyveZo.XPlatform.FittingRules.ThirdParty
{
    /// <summary>
    /// Holds one fitting session's parameters and result buffers; an instance is stateful and each
    /// call reads whatever fields and arrays are set at that moment.
    /// </summary>
    class NALWrapper
    {
        #region Private Constant Variables

        /// <summary>
        /// Length of every per-frequency result array here; GainAt fills indexes 1 to 18 in
        /// channel-sized batches and sets index 0 from its first native call.
        /// </summary>
        private const int nal = 19;
        private const int graph = 9;
        public const int G50Smoothing = 7;
        /// <summary>
        /// Length of crossOver; GainAt's result and freqs buffers hold one more slot so that slots
        /// 1..Channels fit, which means Channels must be from 1 to 4.
        /// </summary>
        public const int CrossOverFreqMaximum = 4;

        #endregion Private Constant Variables


        #region Private Instance Variables

        /// <summary>
        /// Last path accepted by GetVersion; it starts null, so the first call always checks the
        /// file.
        /// </summary>
        private string _CurrentDllPath;

		#endregion Private Instance Variables


		#region Public Instance Variables
		
		/// <summary>
		/// Batch size in GainAt and the count of active slots per group of four in ResetCh; a value
		/// of 0 makes GainAt's division throw.
		/// </summary>
		public int Channels;
        public int Limiting;
        public int Mic;
        public int Direction;
        public int Target;
        public int AidQuantity;
        public int AidType;
        public int Tubing;
        public int Vent;
        public int DateOfBirth;
        public int RealEarMeasurementType;
        public int RECDmeasType;
        public int Level;
        public int MeasType;
        public int ValueUse;
        public int BandWidth;
        public int WideBandCompressionThreshold;
        public int Selection;
        private int _MajorVersion;
        private int _MinorVersion;
        /// <summary>
        /// Passed with Level to the aided-gain and coupler-gain native calls.
        /// </summary>
        public bool UseLevel;

        #endregion Public Instance Variables


        #region Private Array Variables

        // index of AC, BC, ACo = 0, frequency = 10 => 250 Hz
        // index of RECD, REUG = 0, frequency = 0 => 125 Hz
        private int[] _AirConduction = new int[9];
        /// <summary>
        /// These 9-element defaults stay in use until a list setter replaces them with an array the
        /// length of the list.
        /// </summary>
        private int[] _BoneConduction = new int[9];
        private int[] _AirConductionOther = new int[9];
        private double[] _MeasuredRECD = new double[9];
        private double[] _MeasuredREUG = new double[9];

        // index of freqInCh = 0, frequency = 0 => 125 Hz
        private readonly int[] freqInCh = new int[]
        {
            1, 1, 1, 1, 1, 1, 1, 1, 1, 1,
            1, 1, 1, 1, 1, 1, 1, 1, 1
        };

        // index of freqInCh = 0, frequency = 0 => 125 Hz
        private readonly int[] lineType = new int[nal];

        // index of _REIR, _REAR, _TccCG, _MPO, _CT = 0, frequency = 0 => 125 Hz
        private readonly double[] rEIR = new double[nal];
        private readonly double[] rEAR = new double[nal];
        private readonly double[] tccCG = new double[nal];
        private readonly double[] mpo = new double[nal];
        private readonly double[] cT = new double[nal];

        // index of RECD, REUR, rEDD = 0, frequency = 1 => 250 Hz
        private double[] rECD = new double[16];
        private double[] rEUR = new double[graph];
        private double[] rEDD = new double[graph];

        // index of CrossOver = 0, channel = 1 => channel 1
		private readonly double[] crossOver = new double[CrossOverFreqMaximum];
        private readonly double[] crossOver9 = new double[graph];

        /// <summary>
        /// One flag per frequency point, written by ResetCh and passed to CompressionThreshold.
        /// </summary>
        public byte[] calcCh = new byte[nal];

        /// <summary>
        /// Public copies of results; GainRealEarInsertion is written by both RealEarInsertionGain
        /// and TccCouplerGain, so it holds whichever of the two ran last.
        /// </summary>
        public double[] GainRealEarInsertion = new double[nal];
        public double[] GainRealEarAided = new double[nal];
        public double[] MPO = new double[nal];


        #endregion Private Variables


		#region Public Properties

		#region MeasuredAudiogramAirConduction
		/// <summary>
		/// Write-only; a null list is ignored and keeps the previous array, and ToArray takes a
		/// copy, so later changes to the list have no effect.
		/// </summary>
		public List<int> AirConduction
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
        public List<int> AirConductionOther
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
		public List<int> BoneConduction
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
		/// Sets both the stored measurement and rECD, which is the buffer that GetRECDindiv9 and
		/// SetRECDindiv9 use; rECD's 16-element default is replaced by the list's length.
		/// </summary>
		public List<double> MeasuredRECD
        {
            set
            {
                // index of RECD = 0, frequency = 0 => 125 Hz
                if (value != null)
                {
                    _MeasuredRECD = value.ToArray();
                    rECD = value.ToArray();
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
		/// Only rEDD is replaced; it is the buffer used by GetREDDindiv9 and SetREDDindiv9.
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


		#region MajorVersion
		/// <summary>
		/// Filled by GetVersion, which passes the backing field by ref to the native call; the
		/// private setter is never used.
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


		#region Private Internal Methods

        /// <summary>
        /// Copies up to the shorter of the two lengths. Doubles are rounded and then parsed from
        /// invariant text, and other values are parsed from ToString. A failed parse writes 0.
        /// Math.Round rounds halves to even, so 2.5 becomes 2 and 3.5 becomes 4.
        /// </summary>
        private static void FillArray(System.Collections.IList collection, ref int[] array)
        {
            for (int i = 0; i < array.Length && i < collection.Count; i++)
            {
                Object value = collection[i];

                if (value.GetType() == typeof(double))
                {
                    double parseDouble = Math.Round((double)value);
                    int.TryParse(parseDouble.ToString(CultureInfo.InvariantCulture), out array[i]);
                }
                else
                {
                    int.TryParse(value.ToString(), out array[i]);
                }
            }
        }

        /// <summary>
        /// Copies min(array.Length, collection.Count) items by formatting and then parsing each
        /// one; a failed parse writes 0, and slots past the copied range keep their old values.
        /// </summary>
        private static void FillArray(System.Collections.IList collection, ref double[] array)
        {
            for (int i = 0; i < array.Length && i < collection.Count; i++)
            {
                double.TryParse(collection[i].ToString(), out array[i]);
            }
        }

        #endregion Private Internal Methods


        #region Inernal Methods
		/// <summary>
		/// Walks calcCh in groups of four and sets the first Channels slots of each group to 1 and
		/// the rest to 0. For example, with Channels = 2 the 19 bytes become 1,1,0,0 repeated, and
		/// the last partial group (indexes 16 to 18) becomes 1,1,0.
		/// </summary>
		public void ResetCh()
        {
            for (int i = 0; i < calcCh.Length; i += 4)
            {
                for (int j = 0; j < 4 && i + j < calcCh.Length; j++)
                {
                    if (j < Channels)
                        calcCh[i + j] = 1;
                    else
                        calcCh[i + j] = 0;
                }
            }
		}

		/// <summary>
		/// Returns null unless the array has exactly as many entries as NALFrequencies. Values are
		/// assigned in the order of AllFrequencies, so array index 0 goes to the first frequency.
		/// </summary>
		private DomainCurve CreateCurveFromDoubleArray(double[] targets, CurveType curveType)
        {
            DomainCurve returnCurve = null;
            if (targets != null && targets.Count() == (int)FittingRuleNALConstants.NALFrequencies.Count())
            {
                returnCurve = new DomainCurve(curveType, FittingRuleNALConstants.NALFrequencies, InputLevel.Soft, Double.NaN);
                int arrayIndex = 0;
                foreach (short frequency in returnCurve.AllFrequencies)
                {
                    var value = targets[arrayIndex++];

                    //These rules set target gain to MaxValue so first clean this value
                    if((curveType == CurveType.MPO && value == 999) || (curveType == CurveType.Target && value > 130))
                    {
                        returnCurve[frequency] = double.NaN;
                    }
                    else
                    {
                        returnCurve[frequency] = value;
                    }
                }
            }
            return returnCurve;
        }

        #endregion Public Methods


        #region TCC2

        /// <summary>
        /// Fills rEIR and rEAR in batches of Channels frequency indexes per native call. With
        /// Channels = 4, setLoop is 4 and reminder is 2, so the batches are 1-4, 5-8, 9-12 and
        /// 13-16, followed by a remainder call for 17-18. With Channels = 3 the six batches cover
        /// 1-18 and there is no remainder. Both arrays get the same values, and gainTypes only
        /// chooses which one becomes the curve.
        /// </summary>
        public DomainCurve GainAt(int inputLevel, GainTypes gainTypes = GainTypes.REIG)
        {
            int err = -1;

            var setLoop = ((nal - 1) / Channels);
            var reminder = (nal - 1) % Channels;

            DomainCurve returnCurveDomain = null;
            // Any gain above 130 is replaced by the last accepted gain. This starts at 0, so if
            // the very first point is above 130 it becomes 0.
            double valueBeforeMax130 = 0;

            for (int loop = 0; loop < setLoop; loop++)
            {
                // Slot 0 of freqs stays 0, and slots 1..Channels carry the frequency indexes for
                // this call; the code then reads result[1..Channels].
                double[] result = new double[CrossOverFreqMaximum + 1];
                int[] freqs = new int[CrossOverFreqMaximum + 1];
                for (int i = 1; i <= Channels; i++)
                {
                    var freq = loop * Channels + i;
                    freqs[i] = freq;
                }

                err = NalWrapperNative.GainAt(result, inputLevel, Channels, BandWidth, Selection, freqs, _AirConduction, _BoneConduction, Direction, Mic, Limiting, Target, AidType, _AirConductionOther, AidQuantity, Tubing, Vent, RECDmeasType);

                // Only the first call sets index 0 of the outputs, from result[0].
                if (loop == 0)
                {
                    rEIR[loop] = result[loop];
                    rEAR[loop] = result[loop];
                }

                for (int i = 1; i <= Channels; i++)
                {
                    if (result[i] > 130)
                    {
                        rEIR[freqs[i]] = valueBeforeMax130;
                        rEAR[freqs[i]] = valueBeforeMax130;
                    }
                    else
                    {
                        rEIR[freqs[i]] = result[i];
                        rEAR[freqs[i]] = result[i];
                        valueBeforeMax130 = result[i];
                    }
                }
            }

            if (reminder > 0)
            {
                // The remainder call still passes Channels as the count, and the freqs slots above
                // reminder stay 0.
                double[] result = new double[CrossOverFreqMaximum + 1];
                int[] freqs = new int[CrossOverFreqMaximum + 1];
                for (int i = 1; i <= reminder; i++)
                {
                    var freq = setLoop * Channels + i;
                    freqs[i] = freq;
                }

                err = NalWrapperNative.GainAt(result, inputLevel, Channels, BandWidth, Selection, freqs, _AirConduction, _BoneConduction, Direction, Mic, Limiting, Target, AidType, _AirConductionOther, AidQuantity, Tubing, Vent, RECDmeasType);

                for (int i = 1; i <= reminder; i++)
                {
                    if (result[i] > 130)
                    {
                        rEIR[freqs[i]] = valueBeforeMax130;
                        rEAR[freqs[i]] = valueBeforeMax130;
                    }
                    else
                    {
                        rEIR[freqs[i]] = result[i];
                        rEAR[freqs[i]] = result[i];
                        valueBeforeMax130 = result[i];
                    }
                }
            }

            returnCurveDomain = CreateCurveFromDoubleArray(gainTypes == GainTypes.REAG ? rEAR : rEIR, CurveType.Target);
            return returnCurveDomain;
        }

        /// <summary>
        /// Passes the rEIR array that GainAt also writes, then copies it into GainRealEarInsertion;
        /// returns the native status code.
        /// </summary>
        public int RealEarInsertionGain(int inputLevel)
        {
            var err = NalWrapperNative.RealEarInsertionGain(rEIR, _AirConduction, _BoneConduction, inputLevel, Limiting, Channels, Direction, Mic, _AirConductionOther, AidQuantity);

            FillArray(rEIR, ref GainRealEarInsertion);

            return err;
        }

        /// <summary>
        /// Same pattern on rEAR, with UseLevel and Level added, copying into GainRealEarAided.
        /// </summary>
        public int RealEarAidedGain(int inputLevel)
        {
            var err = NalWrapperNative.RealEarAidedGain(rEAR, _AirConduction, _BoneConduction, inputLevel, Limiting, Channels, Direction, Mic, _AirConductionOther, AidQuantity, UseLevel, Level);

            FillArray(rEAR, ref GainRealEarAided);

            return err;
        }

        /// <summary>
        /// Fills the shared mpo array; 999 entries become NaN in the curve, and the curve is null
        /// on a length mismatch.
        /// </summary>
        public DomainCurve GenerateMPO(MPO_Type mpoType)
        {
            var err = NalWrapperNative.getMPO(mpo, (int)mpoType, _AirConduction, _BoneConduction, Channels, Limiting);

            return CreateCurveFromDoubleArray(mpo, CurveType.MPO);
        }

        /// <summary>
        /// Copies tccCG into GainRealEarInsertion, replacing any values RealEarInsertionGain left
        /// there.
        /// </summary>
        public int TccCouplerGain(int inputLevel)
        {
            var err = NalWrapperNative.TccCouplerGain(tccCG, _AirConduction, _BoneConduction, inputLevel, Direction, Mic, Limiting, Channels, Target, AidType, _AirConductionOther, AidQuantity, UseLevel, Level, Tubing, Vent, RECDmeasType, lineType);

            FillArray(tccCG, ref GainRealEarInsertion);

            return err;
        }

        public int CrossOverFrequencies()
        {
            var err = NalWrapperNative.CrossOverFrequencies(crossOver, Channels, _AirConduction, _BoneConduction, freqInCh);

            // crossOver has 4 entries and crossOver9 has 9, so entries 4 to 8 of crossOver9 keep
            // their previous values.
            crossOver.CopyTo(crossOver9, 0);

            return err;
        }

        public int CompressionThreshold()
        {
            var err = NalWrapperNative.CompressionThreshold(cT, BandWidth, Selection, WideBandCompressionThreshold, AidType, Direction, Mic, calcCh);

            return err;
        }

        /// <summary>
        /// Sends the current crossOver values, so CrossOverFrequencies should run first; before
        /// that they are all zeros.
        /// </summary>
        public int SetBWC()
        {
            var err = NalWrapperNative.setBWC(Channels, crossOver);

            return err;
        }

        public int GetREDDindiv9()
        {
            var err = NalWrapperNative.GetREDDindiv9(rEDD, RealEarMeasurementType);

            return err;
        }

        public int GetRECDindiv9()
        {
            var err = NalWrapperNative.GetRECDindiv9(rECD, MeasType, ValueUse, DateOfBirth, AidType, Tubing, Vent);

            return err;
        }

        public int GetREURindiv9()
        {
            var err = NalWrapperNative.GetREURindiv9(rEUR, RealEarMeasurementType, DateOfBirth, Direction, Mic);

            return err;
        }

        /// <summary>
        /// Rounds the stored array in place before sending it, so rEDD stays rounded afterwards;
        /// the other two setters work the same way on rECD and rEUR.
        /// </summary>
        public int SetREDDindiv9()
        {
            Round(ref rEDD);
            var err = NalWrapperNative.SetREDDindiv9(rEDD, RealEarMeasurementType);

            return err;
        }

        public int SetRECDindiv9()
        {
            Round(ref rECD);
            var err = NalWrapperNative.SetRECDindiv9(rECD);

            return err;
        }

        public int SetREURindiv9()
        {
            Round(ref rEUR);
            var err = NalWrapperNative.SetREURindiv9(rEUR, RealEarMeasurementType, DateOfBirth, Direction, Mic);

            return err;
        }
        /// <summary>
        /// Math.Round with no mode rounds halves to even, so 0.5 becomes 0 and 1.5 becomes 2.
        /// </summary>
        private static void Round(ref double[] array)
        {
            for (int i = 0; i < array.Length; i++)
            {
                // Fix data so that values calculations does not differ over 1dB
                array[i] = Math.Round(array[i]);
            }
        }
        #endregion NALwrapperTCC.dll


        /// <summary>
        /// Checks the file and reads the version only when the path differs from the last accepted
        /// one. If Guard throws, the path is not stored and the next call checks it again.
        /// dllVersion itself takes no path.
        /// </summary>
        public void GetVersion(string path)
        {
            if (_CurrentDllPath != path)
            {
                Guard.FileExists(path);

                NalWrapperNative.dllVersion(ref _MajorVersion, ref _MinorVersion);

                _CurrentDllPath = path;
            }
        }
    }
}
