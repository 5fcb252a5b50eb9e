/*
 * Wraps the native Nal-nl2.dll library in an instance that holds the fitting inputs: replaceable
 * audiogram and measured-acoustics arrays, public scalar fields, and write-only properties that
 * forward straight to native setters. Curve methods pass the current arrays and fields to a native
 * calculation, receive a fixed-size double buffer and turn it into a SysCurve keyed by
 * FittingRuleConstants.NAL_NL2Frequencies. The Get and Set indiv9 pairs share private buffers with
 * the Measured setters, so a list assigned through a setter is what the Set method later sends.
 * CrossOverFrequencies has to run before SetBWC, and DateOfBirth has to be set before AdultChild.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using CyveZo.Fuse.Support;
using CyveZo.Fuse.Common;

namespace CyveZo.Fuse.FittingRules
{
	internal class NAL_NL2Wrapper
	{
		#region Constants

		/// <summary>
		/// Length of every per-frequency result buffer and of cT and freqInCh;
		/// CreateCurveFromDoubleArray returns null unless FittingRuleConstants.NAL_NL2Frequencies
		/// has the same count.
		/// </summary>
		private const int NAL_NL2 = 19;
		/// <summary>
		/// Default length of the audiogram and measured-acoustics arrays, kept only until a setter
		/// replaces an array with a list of any length.
		/// </summary>
		private const int graph = 9;
		/// <summary>
		/// Length of the lineType buffer handed to the coupler and ear-simulator calls.
		/// </summary>
		public const int lineTypeCt = 100;
		private const int MaxChannels = 18;

		#endregion

		#region Dll Methods

		/// <summary>
		/// Most of these entry points return an int status; the double arrays are blittable, so the
		/// marshaller pins them and passes them directly, and anything the native side writes into
		/// them is visible in the managed array afterwards.
		/// </summary>
		[DllImport("Nal-nl2.dll")]
		static extern void test_Set_calcOnly(bool calcOnly);

		/// <summary>
		/// Writes the version numbers into the two ref integers; the constructor uses it to fill
		/// MajorVersion and MinorVersion.
		/// </summary>
		[DllImport("Nal-nl2.dll")]
		static extern int dllVersion(ref int major, ref int minor);

		[DllImport("Nal-nl2.dll")]
		static extern int GetREDDindiv(double[] REDD, int defValues);

		[DllImport("Nal-nl2.dll")]
		static extern int GetREDDindiv9(double[] REDD, int defValues);


		[DllImport("Nal-nl2.dll")]
		static extern int GetREURindiv(double[] REUR, int defValues, int dateOfBirth, int direction, int mic);

		[DllImport("Nal-nl2.dll")]
		static extern int GetREURindiv9(double[] REUR, int defValues, int dateOfBirth, int direction, int mic);

		[DllImport("Nal-nl2.dll")]
		static extern int SetREDDindiv(double[] REDD, int defValues);

		[DllImport("Nal-nl2.dll")]
		static extern int SetREDDindiv9(double[] REDD, int defValues);

		[DllImport("Nal-nl2.dll")]
		static extern int SetREURindiv(double[] REUR, int defValues, int dateOfBirth, int direction, int mic);

		[DllImport("Nal-nl2.dll")]
		static extern int SetREURindiv9(double[] REUR, int defValues, int dateOfBirth, int direction, int mic);

		[DllImport("Nal-nl2.dll")]
		static extern int ReturnValues_NL2(double[] MAF, double[] BWC, double[] ESCD);

		[DllImport("Nal-nl2.dll")]
		static extern int SetRECDh_indiv9_NL2(double[] RECDh);

		[DllImport("Nal-nl2.dll")]
		static extern int SetRECDt_indiv9_NL2(double[] RECDt);

		[DllImport("Nal-nl2.dll")]
		static extern int GetRECDt_indiv9_NL2(double[] RECDt, int RECDtmeasType, int dateOfBirth, int aidType, int tubing, int vent, int earpiece, int coupler, int fittingDepth);

		[DllImport("Nal-nl2.dll")]
		static extern int GetRECDh_indiv9_NL2(double[] RECDh, int RECDhmeasType, int dateOfBirth, int aidType, int tubing, int vent, int coupler, int fittingDepth);

		[DllImport("Nal-nl2.dll")]
		static extern int RealEarInsertionGain_NL2(double[] REIR, double[] AC, double[] BC, double L, int limiting, int channels, int direction, int mic, double[] ACother, int noOfAids);

		[DllImport("Nal-nl2.dll")]
		static extern int RealEarAidedGain_NL2(double[] REAG, double[] AC, double[] BC, double InputLevel, int limiting, int channels, int direction, int mic, double[] ACother, int noOfAids);

		[DllImport("Nal-nl2.dll")]
		static extern int TccCouplerGain_NL2(double[] TccCG, double[] AC, double[] BC, double InputLevel, int limiting, int channels, int direction, int mic, int target, int aidType, double[] ACother, int noOfAids, int tubing, int vent, int RECDmeasType, int[] lineType);

		[DllImport("Nal-nl2.dll")]
		static extern int EarSimulatorGain_NL2(double[] ESG, double[] AC, double[] BC, double InputLevel, int limiting, int channels, int direction, int mic, int target, int aidType, double[] ACother, int noOfAids, int tubing, int vent, int RECDmeasType, int[] lineType);

		[DllImport("Nal-nl2.dll")]
		static extern int RealEarInputOutputCurve_NL2(double[] REIO, double[] REIOunl, double[] AC, double[] BC, int graphFreq, int startLevel, int finishLevel, int direction, int mic, int limiting, int channels, int target, double[] ACother, int noOfAids);

		[DllImport("Nal-nl2.dll")]
		static extern int TccInputOutputCurve_NL2(double[] TccIO, double[] TccIOunl, double[] AC, double[] BC, int graphFreq, int startLevel, int finishLevel, int limiting, int channels, int direction, int mic, int target, int aidType, double[] ACother, int noOfAids, int tubing, int vent, int RECDmeasType, int[] lineType);

		[DllImport("Nal-nl2.dll")]
		static extern int EarSimulatorInputOutputCurve_NL2(double[] ESIO, double[] ESIOunl, double[] AC, double[] BC, int graphFreq, int startLevel, int finishLevel, int limiting, int channels, int direction, int mic, int target, int aidType, double[] ACother, int noOfAids, int tubing, int vent, int RECDmeasType, int[] lineType);

		[DllImport("Nal-nl2.dll")]
		static extern int setBWC(int channels, double[] crossOver);

		[DllImport("Nal-nl2.dll")]
		static extern int CompressionThreshold_NL2(double[] CT, int bandWidth, int selection, int WBCT, int aidType, int direction, int mic, int[] calcCh);

		[DllImport("Nal-nl2.dll")]
		static extern void SetAdultChild(int adultChild, int dateOfBirth);

		[DllImport("Nal-nl2.dll")]
		static extern void SetExperience(int experience);

		[DllImport("Nal-nl2.dll")]
		static extern void SetCompSpeed(int compSpeed);

		[DllImport("Nal-nl2.dll")]
		static extern void SetTonalLanguage(int tonal);

		[DllImport("Nal-nl2.dll")]
		static extern void SetGender(int gender);

		[DllImport("Nal-nl2.dll")]
		static extern int getMPO_NL2(double[] MPO, int type, double[] AC, double[] BC, int channels, int limiting);

		[DllImport("Nal-nl2.dll")]
		static extern int GetMLE(double[] MLE, int aidType, int direction, int mic);

		[DllImport("Nal-nl2.dll")]
		static extern int AidedThreshold_NL2(double[] AT, double[] AC, double[] BC, double[] CT, int dbOption, double[] ACother, int noOfAids, int limiting, int channels, int direction, int mic);

		[DllImport("Nal-nl2.dll")]
		static extern int Speech_o_Gram_NL2(double[] Speech_rms, double[] Speech_max, double[] Speech_min, double[] Speech_thresh, double[] AC, double[] BC, double L, int limiting, int channels, int direction, int mic, double[] ACother, int noOfAids);

		[DllImport("Nal-nl2.dll")]
		static extern int CrossOverFrequencies_NL2(double[] CFArray, int channels, double[] AC, double[] BC, int[] FreqInCh);

		[DllImport("Nal-nl2.dll")]
		static extern int CenterFrequencies(int[] centerF, double[] CFArray, int channels);

		[DllImport("Nal-nl2.dll")]
		static extern int CompressionRatio_NL2(double[] CR, int channels, int[] centreFreq, double[] AC, double[] BC, int direction, int mic, int limiting, double[] ACother, int noOfAids);

		[DllImport("Nal-nl2.dll")]
		static extern double GainAt_NL2(int freqRequired, int targetType, double[] AC, double[] BC, double L, int limiting, int channels, int direction, int mic, double[] ACother, int noOfAids, int bandWidth, int target, int aidType, int tubing, int vent, int RECDmeasType);

		[DllImport("Nal-nl2.dll")]
		static extern double Get_SI_NL2(int s, double[] REAG, double[] limit);

		[DllImport("Nal-nl2.dll")]
		static extern double Get_SII(int nCompSpeed, double[] Speech_thresh, int s, double[] REAG, double[] REAGp, double[] REAGm, double[] REUR);

		[DllImport("Nal-nl2.dll")]
		static extern int GetTubing_NL2(double[] Tubing, int tubing);

		[DllImport("Nal-nl2.dll")]
		static extern int GetTubing9_NL2(double[] Tubing, int tubing);

		[DllImport("Nal-nl2.dll")]
		static extern int GetVentOut_NL2(double[] VentOut, int vent);

		[DllImport("Nal-nl2.dll")]
		static extern int GetVentOut9_NL2(double[] VentOut, int vent);

		[DllImport("Nal-nl2.dll")]
		static extern int GetRECDh_indiv_NL2(double[] RECDh, int RECDmeasType, int dateOfBirth, int aidType, int tubing, int vent, int coupler, int fittingDepth);

		[DllImport("Nal-nl2.dll")]
		static extern int GetRECDt_indiv_NL2(double[] RECDt, int RECDmeasType, int dateOfBirth, int aidType, int tubing, int vent, int earpiece, int coupler, int fittingDepth);

		[DllImport("Nal-nl2.dll")]
		static extern int SetRECDh_indiv_NL2(double[] RECDh);

		[DllImport("Nal-nl2.dll")]
		static extern int SetRECDt_indiv_NL2(double[] RECDt);

		#endregion

		#region Parameters

		/// <summary>
		/// Write-only: the value goes straight to the library and is not stored in this object, so
		/// it cannot be read back here.
		/// </summary>
		public int CompSpeed
		{
			set { SetCompSpeed(value); }
		}

		/// <summary>
		/// Sends the current DateOfBirth field along with the value, so DateOfBirth must be
		/// assigned before this property for the library to receive the intended date.
		/// </summary>
		public int AdultChild
		{
			set { SetAdultChild(value, DateOfBirth); }
		}
		public int TonalLanguage
		{
			set { SetTonalLanguage(value); }
		}
		public int Experience
		{
			set { SetExperience(value); }
		}

		public int Gender
		{
			set { SetGender(value); }
		}
		/// <summary>
		/// A null list is ignored and the previous array is kept; otherwise the list is copied into
		/// a new array of its own length, with no check against graph.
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

		/// <summary>
		/// Buffer passed to every target calculation as the air-conduction audiogram; it starts as
		/// graph zeros.
		/// </summary>
		double[] _AirConduction = new double[graph];

		public List<double> AirConductionOther
		{
			set
			{
				if (value != null)
				{
					_AirConductionOther = value.ToArray();
				}
			}
		}

		double[] _AirConductionOther = new double[graph];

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

		double[] _BoneConduction = new double[graph];

		/// <summary>
		/// Makes three independent copies, so a later native write into rECDt or rECDh leaves
		/// _MeasuredRECD and the other buffer unchanged.
		/// </summary>
		public List<double> MeasuredRECD
		{
			set
			{
				if (value != null)
				{
					_MeasuredRECD = value.ToArray();
					rECDt = value.ToArray();
					rECDh = value.ToArray();
				}
			}
		}

		double[] _MeasuredRECD = new double[graph];

		/// <summary>
		/// Copies the list into _MeasuredREUG and separately into rEUR, the buffer that
		/// SetREURindiv9 rounds and sends.
		/// </summary>
		public List<double> MeasuredREUG
		{
			set
			{
				if (value != null)
				{
					_MeasuredREUG = value.ToArray();
					rEUR = value.ToArray();
				}
			}
		}

		double[] _MeasuredREUG = new double[graph];

		/// <summary>
		/// Replaces rEDD, the one buffer used by both GetREDDindiv9 and SetREDDindiv9; no separate
		/// measured copy is kept.
		/// </summary>
		public List<double> MeasuredREDD
		{
			set
			{
				if (value != null)
				{
					rEDD = value.ToArray();
				}
			}
		}

		#endregion

		#region Public Fields

		/// <summary>
		/// Passed together with crossOver to CrossOverFrequencies_NL2, sized to NAL_NL2 entries.
		/// </summary>
		int[] freqInCh = new int[NAL_NL2];
		int[] lineType = new int[lineTypeCt];

		/// <summary>
		/// Scalar inputs read at call time by the curve and RECD methods, so they must hold the
		/// intended values before each call; nothing in this class checks their ranges.
		/// </summary>
		public int Channels;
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
		public int FittingDepth;
		public int RefCoupler;
		/// <summary>
		/// Starts null and is assigned only in CrossOverFrequencies, so SetBWC passes null until
		/// that method has run.
		/// </summary>
		double[] crossOver;
		double[] cT = new double[NAL_NL2];
		/// <summary>
		/// Every entry is 1; the array is passed as the channel selection to
		/// CompressionThreshold_NL2.
		/// </summary>
		public int[] calcCh = new int[]{1, 1, 1, 1, 1, 1, 1, 1, 1, 1, 1, 1, 1, 1, 1, 1, 1, 1, 1};
		double[] rECDt = new double[graph];
		double[] rECDh = new double[graph];
		double[] rEUR = new double[graph];
		double[] rEDD = new double[graph];
		/// <summary>
		/// Readonly, yet filled through ref in the constructor, which C# allows only inside a
		/// constructor.
		/// </summary>
		public readonly int MajorVersion;
		public readonly int MinorVersion;

		public double[] GainRealEarInsertion = new double[NAL_NL2];

		#endregion

		/// <summary>
		/// Checks for Nal-nl2.dll in the application base directory before the first native call,
		/// then reads the library version into the readonly fields.
		/// </summary>
		public NAL_NL2Wrapper()
		{
			Guard.FileExists(Path.Combine(new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory).FullName, "Nal-nl2.dll"));
			dllVersion(ref MajorVersion, ref MinorVersion);
		}

		/// <summary>
		/// Returns null when targets is null or its length differs from the frequency list.
		/// Otherwise it copies targets by position, so the value at index i goes to the i-th key of
		/// curve.Pairs. Iterating over a copied key list keeps writes through the curve indexer
		/// outside any enumeration of the live key collection.
		/// </summary>
		private SysCurve CreateCurveFromDoubleArray(double[] targets, CurveTypes curveType)
		{
			SysCurve curve = null;

			if (targets != null && targets.Count() == FittingRuleConstants.NAL_NL2Frequencies.Count())
			{
				curve = new SysCurve(FittingRuleConstants.NAL_NL2Frequencies, curveType);

				foreach (double freq in new List<double>(curve.Pairs.Keys))
				{
					int index = curve.Pairs.Keys.IndexOf(freq);
					curve[freq] = targets[index];
				}
			}

			return curve;

		}

		/// <summary>
		/// Asks the library for one value per frequency index rather than per frequency in Hz: freq
		/// runs 0, 1, 2 and so on, and the result for index k lands in targets[k]. Unlike the other
		/// curve methods, it also reads TargetType and BandWidth.
		/// </summary>
		public SysCurve GainAt()
		{
			double[] targets = new double[NAL_NL2];

			double TargetValueForFrequency = -1;

			for (int freq = 0; freq < FittingRuleConstants.NAL_NL2Frequencies.Length; freq++)
			{
				TargetValueForFrequency = GainAt_NL2(freq, TargetType, _AirConduction, _BoneConduction, InputLevel, Limiting, Channels, Direction, Mic, _AirConductionOther, AidQuantity, BandWidth, Target, AidType, Tubing, Vent, RECDmeasType);
				targets[freq] = TargetValueForFrequency;
			}

			return CreateCurveFromDoubleArray(targets, CurveTypes.Target);
		}

		/// <summary>
		/// The InputLevel parameter hides the field of the same name, so this curve uses the
		/// argument and ignores the stored InputLevel; the int is widened to the native double.
		/// </summary>
		public SysCurve GetRealEarInsertionGain(int InputLevel)
		{
			double[] targets = new double[NAL_NL2];

			RealEarInsertionGain_NL2(targets, _AirConduction, _BoneConduction, InputLevel, Limiting, Channels, Direction, Mic, _AirConductionOther, AidQuantity);

			return CreateCurveFromDoubleArray(targets, CurveTypes.Target);
		}

		/// <summary>
		/// Formats each value with two decimals and a trailing separator; for example, name "x"
		/// with {1.234, 5} gives "x : 1.23, 5.00, ".
		/// </summary>
		private void logarray(string name, double[] DataArray)
		{
			string s = name + " : ";
			for (int i = 0; i < DataArray.Length; i++)
			{
				s = s + string.Format("{0:N2}, ", DataArray[i]);
			}
			Logger.LogDebugData(s, false);
		}
		/// <summary>
		/// Takes the same fields and the same lineType buffer as TccCouplerGain; the two differ
		/// only in the native routine they call.
		/// </summary>
		public SysCurve EarSimulatorGain()
		{
			double[] targets = new double[NAL_NL2];

			EarSimulatorGain_NL2(targets, _AirConduction, _BoneConduction, InputLevel, Limiting, Channels, Direction, Mic, Target, AidType, _AirConductionOther, AidQuantity, Tubing, Vent, RECDmeasType, lineType);

			return CreateCurveFromDoubleArray(targets, CurveTypes.Target);
		}

		/// <summary>
		/// Passes the enum's underlying integer as the native type selector and tags the curve as
		/// MPO instead of Target.
		/// </summary>
		public SysCurve GenerateMPO(MPO_Type mpoType)
		{
			double[] targets = new double[NAL_NL2];

			getMPO_NL2(targets, (int)mpoType, _AirConduction, _BoneConduction, Channels, Limiting);

			return CreateCurveFromDoubleArray(targets, CurveTypes.MPO);

		}

		public SysCurve TccCouplerGain()
		{
			double[] targets = new double[NAL_NL2];

			TccCouplerGain_NL2(targets, _AirConduction, _BoneConduction, InputLevel, Limiting, Channels, Direction, Mic, Target, AidType, _AirConductionOther, AidQuantity, Tubing, Vent, RECDmeasType, lineType);

			return CreateCurveFromDoubleArray(targets, CurveTypes.Target);
		}

		/// <summary>
		/// Allocates a fresh crossOver of Channels entries on each call, so if Channels changes,
		/// this method must run again before SetBWC.
		/// </summary>
		public int CrossOverFrequencies()
		{
			crossOver = null;
			crossOver = new double[Channels];
			return CrossOverFrequencies_NL2(crossOver, Channels, _AirConduction, _BoneConduction, freqInCh);
		}

		/// <summary>
		/// The thresholds go into the private cT buffer; only the int status is returned to the
		/// caller.
		/// </summary>
		public int CompressionThreshold()
		{
			return CompressionThreshold_NL2(cT, BandWidth, Selection, WideBandCompressionThreshold, AidType, Direction, Mic, calcCh);
		}

		public int SetBWC()
		{
			return setBWC(Channels, crossOver);
		}

		public int GetREDDindiv9()
		{
			return GetREDDindiv9(rEDD, REDDType);
		}

		/// <summary>
		/// Rounds rEDD in place before sending it, so the stored buffer keeps the rounded values
		/// afterwards.
		/// </summary>
		public int SetREDDindiv9()
		{
			Round(ref rEDD);
			return SetREDDindiv9(rEDD, REDDType);
		}

		/// <summary>
		/// Passes rECDt together with the current DateOfBirth, AidType, Tubing, Vent, EarPiece,
		/// RefCoupler and FittingDepth; MeasuredRECD sets this same buffer and SetRECDtindiv9 sends
		/// it.
		/// </summary>
		public int GetRECDtindiv9()
		{
			return GetRECDt_indiv9_NL2(rECDt, RECDtType, DateOfBirth, AidType, Tubing, Vent, EarPiece, RefCoupler, FittingDepth);
		}

		public int GetRECDhindiv9()
		{
			return GetRECDh_indiv9_NL2(rECDh, RECDhType, DateOfBirth, AidType, Tubing, Vent, RefCoupler, FittingDepth);
		}

		public int GetREURindiv9()
		{
			return GetREURindiv9(rEUR, REUGType, DateOfBirth, Direction, Mic);
		}

		/// <summary>
		/// Sends rECDt without rounding, unlike the REDD and REUR Set methods.
		/// </summary>
		public int SetRECDtindiv9()
		{
			return SetRECDt_indiv9_NL2(rECDt);
		}

		public int SetRECDhindiv9()
		{
			return SetRECDh_indiv9_NL2(rECDh);
		}

		/// <summary>
		/// Rounds rEUR in place first, so the buffer keeps whole numbers after the call.
		/// </summary>
		public int SetREURindiv9()
		{
			Round(ref rEUR);
			return SetREURindiv9(rEUR, REUGType, DateOfBirth, Direction, Mic);
		}

		/// <summary>
		/// Math.Round with no mode rounds midpoints to the even neighbour: 2.5 becomes 2, 3.5
		/// becomes 4 and -1.5 becomes -2.
		/// </summary>
		static void Round(ref double[] array)
		{
			for (int i = 0; i < array.Length; i++)
			{
				array[i] = Math.Round(array[i]);
			}
		}
	}
}
