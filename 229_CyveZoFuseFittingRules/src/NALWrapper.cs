using System.Collections.Generic;
using System.Linq;
using CyveZo.Fuse.Common;
using CyveZo.XPlatform.FittingRules.ThirdParty.Native;

namespace CyveZo.Fuse.FittingRules
{
    /// <summary>
    /// The NAL-NL1 library as the NAL rule drives it: the rule sets the public fields and the
    /// audiogram, then asks for gains and MPO, which come back as curves over the 19 NAL
    /// frequencies (125 Hz to 8 kHz).
    /// </summary>
    internal class NALWrapper
    {
        private const int CrossOverFreqMaximum = 4;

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
        public bool UseLevel;

        private static readonly int Points = FittingRuleConstants.NALFrequencies.Length;
        private int[] _AirConduction = new int[9];
        private int[] _BoneConduction = new int[9];
        private int[] _AirConductionOther = new int[9];
        private readonly int[] _FreqInCh = Enumerable.Repeat(1, Points).ToArray();
        private readonly double[] _Gain = new double[Points];
        private readonly double[] _Mpo = new double[Points];
        private readonly double[] _CT = new double[Points];
        private readonly byte[] _CalcCh = new byte[Points];
        private readonly double[] _CrossOver = new double[CrossOverFreqMaximum];
        private readonly double[] _RECD = new double[16];
        private readonly double[] _REUR = new double[9];
        private readonly double[] _REDD = new double[9];

        public List<int> AirConduction { set { if (value != null) _AirConduction = value.ToArray(); } }

        public List<int> AirConductionOther { set { if (value != null) _AirConductionOther = value.ToArray(); } }

        public List<int> BoneConduction { set { if (value != null) _BoneConduction = value.ToArray(); } }

        /// <summary>
        /// Marks the first Channels of every four frequencies for the compression threshold.
        /// </summary>
        public void ResetCh()
        {
            for (int i = 0; i < _CalcCh.Length; i++)
            {
                _CalcCh[i] = (byte)(i % 4 < Channels ? 1 : 0);
            }
        }

        /// <summary>
        /// The gain at the input level, asked of the library a channel's worth of frequencies at a
        /// time; a value above 130 dB (no answer) repeats the last good one.
        /// </summary>
        public SysCurve GainAt(int inputLevel)
        {
            double last = 0;
            for (int first = 1; first < Points; first += Channels)
            {
                double[] result = new double[CrossOverFreqMaximum + 1];
                int[] freqs = new int[CrossOverFreqMaximum + 1];
                int count = System.Math.Min(Channels, Points - first);
                for (int i = 1; i <= count; i++)
                {
                    freqs[i] = first + i - 1;
                }

                NalWrapperNative.GainAt(result, inputLevel, Channels, BandWidth, Selection, freqs, _AirConduction, _BoneConduction, Direction, Mic, Limiting, Target, AidType, _AirConductionOther, AidQuantity, Tubing, Vent, RECDmeasType);
                if (first == 1)
                {
                    _Gain[0] = result[0];
                }

                for (int i = 1; i <= count; i++)
                {
                    last = result[i] > 130 ? last : result[i];
                    _Gain[freqs[i]] = last;
                }
            }

            return ToCurve(_Gain, CurveTypes.Target);
        }

        /// <summary>
        /// The MPO of the type; 999 (no value) leaves a frequency unassigned.
        /// </summary>
        public SysCurve GenerateMPO(MPO_Type mpoType)
        {
            NalWrapperNative.getMPO(_Mpo, (int)mpoType, _AirConduction, _BoneConduction, Channels, Limiting);
            return ToCurve(_Mpo, CurveTypes.MPO);
        }

        public int CrossOverFrequencies()
        {
            return NalWrapperNative.CrossOverFrequencies(_CrossOver, Channels, _AirConduction, _BoneConduction, _FreqInCh);
        }

        public int CompressionThreshold()
        {
            return NalWrapperNative.CompressionThreshold(_CT, BandWidth, Selection, WideBandCompressionThreshold, AidType, Direction, Mic, _CalcCh);
        }

        public int SetBWC()
        {
            return NalWrapperNative.setBWC(Channels, _CrossOver);
        }

        public int GetREDDindiv9()
        {
            return NalWrapperNative.GetREDDindiv9(_REDD, RealEarMeasurementType);
        }

        public int GetRECDindiv9()
        {
            return NalWrapperNative.GetRECDindiv9(_RECD, MeasType, ValueUse, DateOfBirth, AidType, Tubing, Vent);
        }

        public int GetREURindiv9()
        {
            return NalWrapperNative.GetREURindiv9(_REUR, RealEarMeasurementType, DateOfBirth, Direction, Mic);
        }

        public int SetREDDindiv9()
        {
            return NalWrapperNative.SetREDDindiv9(Rounded(_REDD), RealEarMeasurementType);
        }

        public int SetRECDindiv9()
        {
            return NalWrapperNative.SetRECDindiv9(Rounded(_RECD));
        }

        public int SetREURindiv9()
        {
            return NalWrapperNative.SetREURindiv9(Rounded(_REUR), RealEarMeasurementType, DateOfBirth, Direction, Mic);
        }

        private static double[] Rounded(double[] values)
        {
            for (int i = 0; i < values.Length; i++)
            {
                values[i] = System.Math.Round(values[i]);
            }

            return values;
        }

        private static SysCurve ToCurve(double[] values, CurveTypes curveType)
        {
            var curve = new SysCurve(FittingRuleConstants.NALFrequencies, curveType);
            for (int i = 0; i < values.Length; i++)
            {
                if (values[i] != 999)
                {
                    curve[FittingRuleConstants.NALFrequencies[i]] = values[i];
                }
            }

            return curve;
        }
    }
}
