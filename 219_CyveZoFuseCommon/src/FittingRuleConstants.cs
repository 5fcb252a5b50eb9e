using System.Collections.Generic;

namespace CyveZo.Fuse.Common
{
	/// <summary>
	/// Frequency arrays and the tables read alongside them are parallel by index; inserting a
	/// frequency in one means updating every table of the same length.
	/// </summary>
	public class FittingRuleConstants
	{

		/// <summary>
		/// The Fitting Rule Preference Name
		/// </summary>
		public const string FITTING_RULE_PREFERENCE = "TargetRule";
		/// <summary>
		/// The dB steps between neighbouring input levels of the power bands (50/65/80, 50/70/90).
		/// </summary>
		public const double FifteenDbInputDifference = 15;
		public const double TwentyDbInputDifference = 20;
		public const double ThirtyDbInputDifference = 30;
		/// <summary>
		/// Invalid Channel index returned. For Mono value '1' is Returned whereas
		/// for Stereo value '2' is Returned
		/// </summary>
		public const short INVALID_CHANNEL = -1;
		/// <summary>
		/// The value for Bilateral Fitting  wgere there 2 Channales
		/// </summary>
		public const short DEFAULT_CHANNEL = 4;
		/// <summary>
		/// Marks an age that is not known; PediatricAgeInMonths is 192 months, so comparisons
		/// against it must screen out this -1 first.
		/// </summary>
		public const short INVALID_AGEINMONTH = -1;
		/// <summary>
		/// A sentinel, far below any valid threshold or measurement range declared here, so it
		/// cannot be confused with a real value.
		/// </summary>
		public const double DSLBLANK = -999.9;

		/// <summary>
		/// The value for Inavlid Audiometric Point value 255dB
		/// </summary>
		public const double ASSIST_APP_NOPOINT_VALUE = 255;

		/// <summary>
		/// The value for Inavlid Audiometric Point value -10dB . This is used for clipping the values to this value when &lt; -10
		/// 2011 CHANGE .
		/// </summary>
		public const double AudiometricPointMinDB = -10;

		/// <summary>
		/// The value for Inavlid Audiometric Point value 130dB. This is used for clipping the values to this value when &gt; 130
		/// </summary>
		public const double AudiometricPointMaxDB = 130;

	/// <summary>
	/// The value for Inavlid Audiometric Point value 110dB. This is used for clipping the values to this value when &gt; 110
	/// </summary>
	public const double AudiometricPointMaxDBDSL = 110;
		/// <summary>
		/// The value for minimum RE for in-ear RE measurement(Normalied to Occlusion Effect(OE) value =35dB) 
		/// 2011 change.
		/// </summary>
		public const double RemPointMinDB = -40;

		/// <summary>
		/// The value for maximum RE for in-ear RE measurement(Normalied to Occlusion Effect(OE) value =35dB) 
		/// 2011 change.
		/// </summary>
		public const double RemPointMaxDB = 60;

		/// <summary>
		/// Max_Air_Gap
		/// 2011 change.
		/// </summary>
		public const double Max_AirBone_Gap = 15;

		/// <summary>
		/// Built lazily on first read of NAL_RP_Offsets; nothing here guards that build, so two
		/// threads reading at once could both construct it or see a partly filled dictionary.
		/// </summary>
		private static Dictionary<int, int> nal_RP_Offsets;

		/// <summary>
		/// Same lazy, unguarded build as nal_RP_Offsets; callers receive the shared dictionary
		/// itself, so any change they make is seen by every later caller.
		/// </summary>
		private static Dictionary<AidTypes, double[]> corfig;

		/// <summary>
		/// Gets the value for NAL RP Offset for 
		/// </summary>
		public static Dictionary<int, int> NAL_RP_Offsets
		{
			// Keys are frequencies in Hz, values whole-dB offsets; 3000 and 6000 are literal keys
			// because no FREQ_ constant exists for them.
			get
			{
				if (nal_RP_Offsets == null)
				{
					nal_RP_Offsets = new Dictionary<int, int>();
					// Adding a key twice makes Dictionary.Add throw, so each frequency may appear
					// only once in this list.
					nal_RP_Offsets.Add(FREQ_250, -17);
					nal_RP_Offsets.Add(FREQ_500, -8);
					nal_RP_Offsets.Add(FREQ_1k, 1);
					nal_RP_Offsets.Add(FREQ_2k, -1);
					nal_RP_Offsets.Add(3000, -2);
					nal_RP_Offsets.Add(FREQ_4k, -2);
					nal_RP_Offsets.Add(6000, -2);
				}

				return nal_RP_Offsets;
			}
		}

		/// <summary>
		/// The No of Audiometric Frequencies Supported by DSL PLUS = 9
		/// 125 and 8000 are the Additonal props 
		/// Freqs 125Hz	250Hz	500Hz	750Hz	1000Hz	1500Hz	2000Hz	3000Hz	4000Hz	6000Hz	8000Hz
		/// </summary>
		public const int DSL_Audiometric_Frequencies = 9;

		/// <summary>
		/// The REM Frequencies
		/// </summary>
		public const int REM_FREQUENCIES = 10;

		/// <summary>
		/// Same 110 dB ceiling as AudiometricPointMaxDBDSL, below the general 130 dB clip.
		/// </summary>
		public const int DEFAULT_UPPER_UCL_LIMIT = 110;
		/// <summary>
		/// The Default Frequencies
		/// </summary>
		public static readonly double[] DefaultGainFrequencies = 
			{250, 500, 750, 1000, 1500, 2000, 3000, 4000, 6000};

		/// <summary>
		/// The Graph frequencies
		/// </summary>
		public static readonly double[] GraphFrequencies = 
			{250, 500, 1000, 1500, 2000, 3000, 4000, 6000, 8000};

		/// <summary>
		/// Audiogram Frequencies
		/// </summary>
		public static readonly double[] AudiogramFrequencies = 
			{125, 250, 500, 750, 1000, 1500, 2000, 3000, 4000, 6000, 8000};

		/// <summary>
		/// BuildTarget Frequencies
		/// </summary>
		public static readonly double[] TargetFrequencies = 
			{250, 500, 750, 1000, 1500, 2000, 3000, 4000, 6000};
		/// <summary>
		/// Extedned Target Frequencies
		/// </summary>
		public static readonly double[] ExtendedTargetFrequencies = 
			{250, 500, 750, 1000, 1500, 2000, 3000, 4000, 6000, 8000};


		/// <summary>
		/// Speech Banana Frequencies
		/// </summary>
		public static readonly double[] SpeechBananaFrequencies = 
			{250, 500, 3500, 6000};
		/// <summary>
		/// Speech Banana Lower DB
		/// </summary>
		public static readonly double[] SpeechBananaLowerDecibels = 
			{10, 20, 20, 10};
		/// <summary>
		/// Speech Banana Upper DB
		/// </summary>
		public static readonly double[] SpeechBananaUpperDecibels = 
			{40, 50, 50, 40};

		/// <summary>
		/// Natural EAR Offsets
		/// </summary>
		public static readonly double[] NaturalEarOffsets = 
			{0, 0, 0, 1, 4, 12, 17, 15, 8};
		/// <summary>
		/// Gets the coupler offsets per aid type
		/// </summary>
		public static Dictionary<AidTypes, double[]> Corfig
		{
			// Each row has nine values, one per entry of DefaultGainFrequencies and
			// TargetFrequencies (250 to 6000 Hz), so a row must keep that length and order.
			get
			{
				if (corfig == null)
				{
					corfig = new Dictionary<AidTypes, double[]>();
					// An aid type not added here has no entry, and indexing the dictionary with it
					// throws KeyNotFoundException.
					corfig.Add(AidTypes.BTE, new double[] {0, -0.06, -0.51, -1.64, -0.98, 3.83, 5.24, -0.28, -20.57});
					corfig.Add(AidTypes.CIC, new double[] {-7, -7, -7, -7, -8, -4.5, -5.5, -11.5, -13});
					corfig.Add(AidTypes.ITC, new double[] {-3, -3, -3, -3, -4, -0.5, -1.5, -7.5, -9});
					corfig.Add(AidTypes.ITE, new double[] {-1.27, -1.4, -1.58, -2.33, -1.75, 1.53, 1.84, -3.68, -6.66});
				}

				return corfig;
			}
		}

		/// <summary>
		/// Coupler MPO Conversion
		/// </summary>
		public static readonly double[] CouplerMPO711To2CCOffsets = 
			{ -3, -3, -4, -5, -7, -8, -9, -11, -13 };//Non Linear Case

		/// <summary>
		/// dslnHLToeHLCorrections
		/// </summary>
		public static readonly double[] DSLnHLToeHLCorrections = 
			{ 30, 20, 17, 15, 12, 10, 7, 5, 5, 5 };

		/// <summary>
		/// The Low Frequency values
		/// </summary>
		public static readonly double[] LowFrequencyValues = 
			{ 250, 500, 750, 1000 };

		/// <summary>
		/// The Pediatric Age In Months
		/// </summary>
		public const int PediatricAgeInMonths =  192; // 16 yrs

		/// <summary>
		/// Safe MPO values to be set for MAx Frequencies
		/// </summary>
		public static readonly double[] SafeMPOFrequencies = 
			{ 250, 500, 1000, 2000, 4000, 6000 };
		/// <summary>
		/// The Assist App Frequencies
		/// </summary>
		public static readonly double[] AssistAppAudiogramFrequencies = { 250, 500, 1000, 2000, 3000, 4000, 6000, 8000 };
		/// <summary>
		/// The Assist App WB or WR decibels
		/// </summary>
		public static readonly double[] AssistAppWRDecibels = { 50, 60, 70, 80, 90, 100, 110, 120 };
		/// <summary>
		/// DSLs decibels convert to dB SPL -- Dividing the DSL Vales(in dBHL) by 0.626
		/// The value at 125Hz is same as that of value at 250Hz
		/// </summary>
		public static readonly double[] DSLADULTCORRECTIONSDBSPL = { 17.5, 9.5, 6, 5.5, 9.5, 11.5, 13, 15, 16, 15.5 };

		/// <summary>
		/// The NALInputFrequencies ( Manual RE)
		/// </summary>
		public static readonly double[] NALInputFrequencies = { 250, 500, 1000, 1500, 2000, 3000, 4000, 6000, 8000 };


        /// <summary>
        /// The NALFrequencies. To NAL 13
        /// </summary>
        public static readonly double[] NALFrequencies = { 125, 160, 200, 250, 315, 400, 500, 630, 800, 1000, 1250, 1600, 2000, 2500, 3150, 4000, 5000, 6300,8000 };

		/// <summary>
		/// NAL_RP_Frequencies
		/// </summary>
		public static readonly double[] NAL_RP_Frequencies = { 250, 500, 1000, 2000, 3000, 4000, 6000 };

		/// <summary>
		/// NAL_RP_PC_Ranges
		/// </summary>
		public static readonly double[] NAL_RP_PC_Ranges = { 90, 95, 100, 105, 110, 115, 120 };
		/// <summary>
		/// NAL_RP_OFFSETS for various offsets
		/// </summary>
		public static readonly double[][] NAL_RP_PC_Offsets = new double[][]{
		new double[]{0, 0, 0, 0, 0, 0,0},
		new double[]{4,3,0,-2,-2,-2,-2},
		new double[]{6,4,0,-3,-3,-3,-3},
		new double[]{8,5,0,-5,-5,-5,-5},
		new double[]{11,7,0,-6,-6,-6,-6},
		new double[]{13,8,0,-8,-8,-8,-8},
		new double[]{15,9,0,-9,-9,-9,-9}
		};
		/// <summary>
		/// DSLFrequencies
		/// </summary>
		public static readonly double[] DSLFrequencies = { 250, 500, 750, 1000, 1500, 2000, 3000, 4000, 6000 };
		/// <summary>
		/// The Audiogram Plus Input frequencies
		/// </summary>
		public static readonly double[] AudiogramPlusInputFrequencies = { 125, 250, 500, 750, 1000, 1500, 2000, 3000, 4000, 6000, 8000 };

		/// <summary>
		/// The Audiogram plus frequencies 
		/// </summary>
		public static readonly double[] AudiogramPlusFrequencies = { 250, 500, 750, 1000, 1500, 2000, 3000, 4000, 6000 };

		/// <summary>
		/// The BAFA frequencies
		/// </summary>
		public static readonly double[] BAFAFrequencies = { 250, 500, 750, 1000, 1500, 2000, 3000, 4000, 6000 };

		/// <summary>
		/// The NAL NL2 frequencies
		/// </summary>
		public static readonly double[] NAL_NL2Frequencies = { 125, 160, 200, 250, 315, 400, 500, 630, 800, 1000, 1250, 1600, 2000, 2500, 3150, 4000, 5000, 6300, 8000 };

        /// <summary>
        /// Frequency values for DSL
        /// </summary>
        public static readonly double[] LOW_FREQ_AVERAGE = { 250, 500 };
        /// <summary>
        /// Freqyency Values for DSL
        /// </summary>
        public static readonly double[] Mid_FREQ_AVERAGE = { 1000, 2000 };

		/// <summary>
		/// Bounds in dB HL checked against the averages over LOW_FREQ_AVERAGE (250 and 500 Hz) and
		/// Mid_FREQ_AVERAGE (1000 and 2000 Hz); for example, 40 and 44 average to 42, which falls
		/// in the 41 to 44 band.
		/// </summary>
		public const int LOW_FREQ_AVERAGE_MINHTL = 41;
		public const int LOW_FREQ_AVERAGE_MAXHTL = 44;
		/// <summary>
		/// The BTE suffix ties this limit to that aid type only.
		/// </summary>
		public const int MID_FREQ_AVERAGE_MAXHTL_BTE = 70;
		public const int MID_HIGH_FREQ_AVERAGE_MAXHTL = 84;

		/// <summary>
		/// Used as keys in NAL_RP_Offsets, so changing a value here moves the key that lookups must
		/// use.
		/// </summary>
		public const int FREQ_250 = 250;
		public const int FREQ_500 = 500;
		public const int FREQ_2k = 2000;
		public const int FREQ_1k = 1000;
        public const int FREQ_4k = 4000;

        /// <summary>
        /// A sentinel kept separate from ASSIST_APP_NOPOINT_VALUE (255) and DSLBLANK (-999.9); each
        /// has to be tested against its own value.
        /// </summary>
        public const double NAL_NL_UNDefined = 999;

		/// <summary>
		/// Bare file names, so the DLL search path decides which copy is loaded; a rename here must
		/// match the file shipped with the program.
		/// </summary>
		public const string nanDllFile = "Nalnl1.dll";
        public const string dslDllFile = "DSL32v42.dll";
        public const string nal2DllFile = "Nal-nl2.dll";
        public const string FuseDsl5WrapperDllFile = "FuseDSL5Wrapper.dll";
    }
}
