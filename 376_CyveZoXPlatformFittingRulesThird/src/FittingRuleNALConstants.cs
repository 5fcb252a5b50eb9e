/*
 * Gathers fixed tables for NAL-based fitting: several frequency grids in Hz, sentinel and limit
 * values, a grid of offsets per range, and two dictionaries keyed by frequency and by aid type.
 * The two dictionaries are built on the first read of their properties, and the same instance is
 * returned afterwards. Everything else is fixed when the type is initialized.
 */
using System.Collections.Generic;
using CyveZo.XPlatform.Common;

namespace CyveZo.XPlatform.FittingRules.ThirdParty
{
    internal class FittingRuleNALConstants
    {
        public const int FREQ_250 = 250;
        public const int FREQ_500 = 500;
        public const int FREQ_2k = 2000;
        public const int FREQ_1k = 1000;
        public const int FREQ_4k = 4000;
        /// <summary>
        /// Sentinel for an undefined value. NALDefaultIntensity takes the same 999, so a default
        /// intensity cannot be told apart from an undefined one.
        /// </summary>
        public const double NAL_NL_UNDefined = 999;
        public const double NALDefaultIntensity = NAL_NL_UNDefined;
        public const double NALRelMinImpl = -10;
        public const double NALRelMaxImpl = 120;

        /// <summary>
        /// Nine input frequencies. Each array in Corfig also holds nine values, the same count.
        /// </summary>
        public static readonly short[] NALInputFrequencies = new short[] { 250, 500, 1000, 1500, 2000, 3000, 4000, 6000, 8000 };
        public static readonly short[] NALFrequencies = new short[] { 125, 160, 200, 250, 315, 400, 500, 630, 800, 1000, 1250, 1600, 2000, 2500, 3150, 4000, 5000, 6300, 8000 };
        public static readonly short[] NAL_RP_Frequencies = new short[] { 250, 500, 750, 1000, 1500, 2000, 3000, 4000, 6000, 8000 }; //500Hz is pivot
        public static readonly short[] NAL_RP_FrequenciesNormal = new short[] { 250, 500, 750, 1000, 1500, 2000, 3000, 4000, 6000 };  //some parts of NAL excludes 8khz, using this in those circumstances //500Hz is pivot
        public static readonly short[] NAL_NL2Frequencies = new short[] { 125, 160, 200, 250, 315, 400, 500, 630, 800, 1000, 1250, 1600, 2000, 2500, 3150, 4000, 5000, 6300, 8000 }; //500Hz is pivot
        public static readonly short[] NAL_NL3Frequencies = new short[] { 125, 160, 200, 250, 315, 400, 500, 630, 800, 1000, 1250, 1600, 2000, 2500, 3150, 4000, 5000, 6300, 8000 }; //500Hz is pivot
        /// <summary>
        /// Seven ranges. NAL_RP_PC_Offsets below has seven rows of seven entries, so both of its
        /// dimensions match this array's length.
        /// </summary>
        public static readonly double[] NAL_RP_PC_Ranges = new double[] { 90, 95, 100, 105, 110, 115, 120 };
        /// <summary>
        /// The first row is all zero, and the third column is zero in every row.
        /// </summary>
        public static readonly double[][] NAL_RP_PC_Offsets = new double[][]{
          new double[] { 0,  0,   0,   0,  0,   0,   0   },
          new double[] { 4,  3,   0,  -2, -2,  -2,  -2  },
          new double[] { 6,  4,   0,  -3, -3,  -3,  -3  },
          new double[] { 8,  5,   0,  -5, -5,  -5,  -5  },
          new double[] { 11, 7,   0,  -6, -6,  -6,  -6  },
          new double[] { 13, 8,   0,  -8, -8,  -8,  -8  },
          new double[] { 15, 9,   0,  -9, -9,  -9,  -9  }
        };
        private static Dictionary<int, int> nal_RP_Offsets;
        public static Dictionary<int, int> NAL_RP_Offsets
        {
            get
            {
                // Built on the first read. It covers seven frequencies; 750, 1500 and 8000 from
                // NAL_RP_Frequencies have no entry, so reading those keys through the indexer
                // throws KeyNotFoundException.
                if (nal_RP_Offsets == null)
                {
                    nal_RP_Offsets = new Dictionary<int, int>();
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


        private static Dictionary<AidTypes, double[]> corfig;
        public static Dictionary<AidTypes, double[]> Corfig
        {
            get
            {
                if (corfig == null)
                {
                    // Only BTE, CIC, ITC and ITE get entries, and any other AidTypes value is
                    // absent. Each array has nine values, matching the length of
                    // NALInputFrequencies.
                    corfig = new Dictionary<AidTypes, double[]>();
                    corfig.Add(AidTypes.BTE, new double[] { -0.00, -0.06, -0.51, -1.64, -0.98, 3.83, 5.24, -0.28, -20.57 });
                    corfig.Add(AidTypes.CIC, new double[] { -7.00, -7.00, -7.00, -7.00, -8.00, -4.5, -5.5, -11.5, -13.0 });
                    corfig.Add(AidTypes.ITC, new double[] { -3.00, -3.00, -3.00, -3.00, -4.00, -0.5, -1.5, -7.5, -9.0 });
                    corfig.Add(AidTypes.ITE, new double[] { -1.27, -1.40, -1.58, -2.33, -1.75, 1.53, 1.84, -3.68, -6.66 });
                }
                return corfig;
            }
        }
        /// <summary>
        /// Paired by index with NAL2_Option8_Offsets: 500 Hz goes with -10, 1000 with -5, 2000 with
        /// 0 and 4000 with 5.
        /// </summary>
        public static readonly short[] NAL2_Option8_Frequencies = new short[] { 500, 1000, 2000, 4000 };
        public static readonly double[] NAL2_Option8_Offsets = new double[] { -10.00, -5.00, 0.00, 5.00 };
    }
}
