/*
 * Holds fixed domain values for DFS feedback calculation: acquisition time, slot count bounds, the
 * calibration frequency grid, per-aid-type calculation settings and two reference curves over that
 * grid. It also holds small types for mismatch flags, feedback settings and connection outcomes.
 * The dictionary and the curve list are built on the first read of their properties, and the same
 * instance is returned after that, so a change made by any caller is seen by all. The curves are
 * built from DFSCalibrationFrequencies as it stands at that first read.
 */
using System.Collections.Generic;

namespace CyveZo.Fuse.Common
{
    /// <summary>
    /// Provides constants for the Domain Layer
    /// </summary>
    public static class DomainConstants
    {
        /// <summary>
        /// Provides a value of 10 s for the baseline DFS acquisition time in seconds
        /// </summary>
        public const double DFSDuration = 10.0;

        /// <summary>
        /// MaximumSlotCount and MinimumSlotCount bound a slot count to 1 through 4; unlike the
        /// const members they are writable static fields, so a change made at runtime applies to
        /// every reader.
        /// </summary>
        public static ushort MaximumSlotCount = 4;

        public static ushort MinimumSlotCount = 1;

        /// <summary>
        /// Provides a value of 30 dB for the minimum Maximum Stable Gain necessary for the device to function
        /// </summary>
        public const double DFSMinReduction = 30d;

        //Temporary calibration frequencies (Hz).  This should not be passed in Audiogram data
        public static double[] DFSCalibrationFrequencies = new[]
        {
            125.0, 250.0, 500.0, 750.0, 1000.0, 1500.0, 2000.0, 3000.0,
            4000.0, 6000.0, 8000.0
        };


        static Dictionary<AidTypes, FeedBackCalculationInfo> feedbackLevelCalculationInfo;
        public static Dictionary<AidTypes, FeedBackCalculationInfo> FeedbackLevelCalculationInfo
        {
            get {
                if (feedbackLevelCalculationInfo == null) {
                    feedbackLevelCalculationInfo = new Dictionary<AidTypes, FeedBackCalculationInfo>();
                    // The four aid types, BTE, ITC, ITE and CIC, are all read at 2000 Hz with
                    // factor 0.25 and curve index 1; only the offset differs, 70 for BTE and 64
                    // for the rest. Add throws on a duplicate key, so each type may appear only
                    // once.
                    feedbackLevelCalculationInfo.Add(AidTypes.BTE, new FeedBackCalculationInfo(){Frequency = 2000.0, Offset = 70.0, Factor = 0.25, CurveIndex=1});
                    feedbackLevelCalculationInfo.Add(AidTypes.ITC, new FeedBackCalculationInfo(){Frequency = 2000.0, Offset = 64.0, Factor = 0.25, CurveIndex=1});
                    feedbackLevelCalculationInfo.Add(AidTypes.ITE, new FeedBackCalculationInfo(){Frequency = 2000.0, Offset = 64.0, Factor = 0.25, CurveIndex=1});
                    feedbackLevelCalculationInfo.Add(AidTypes.CIC, new FeedBackCalculationInfo(){Frequency = 2000.0, Offset = 64.0, Factor = 0.25, CurveIndex=1 });
                }
                return feedbackLevelCalculationInfo;
            }
            
        }

        static List<SysCurve> feedbackCalculationCurve;
        public static List<SysCurve> FeedbackCalculationCurve
        {
            get
            {
                if (feedbackCalculationCurve == null)
                {
                    feedbackCalculationCurve = new List<SysCurve>();

                    // Both curves are created over the eleven calibration frequencies, and the
                    // values below are set at exactly those frequencies. Curve 1 is higher than
                    // curve 0 at each frequency, for example 22.0 against 15.0 at 2000 Hz, which
                    // is the frequency every entry above uses.
                    feedbackCalculationCurve.Add(new SysCurve(DFSCalibrationFrequencies));
                    feedbackCalculationCurve.Add(new SysCurve(DFSCalibrationFrequencies));
                    
                    feedbackCalculationCurve[0][125.0] = 22.7;
                    feedbackCalculationCurve[0][250.0] = 14.2;
                    feedbackCalculationCurve[0][500.0] = 9.8;
                    feedbackCalculationCurve[0][750.0] = 9.7;
                    feedbackCalculationCurve[0][1000.0] = 8.8;
                    feedbackCalculationCurve[0][1500.0] = 10.3;
                    feedbackCalculationCurve[0][2000.0] = 15.0;
                    feedbackCalculationCurve[0][3000.0] = 15.0;
                    feedbackCalculationCurve[0][4000.0] = 12.4;
                    feedbackCalculationCurve[0][6000.0] = 12.1;
                    feedbackCalculationCurve[0][8000.0] = 19.1;
                    
                    feedbackCalculationCurve[1][125.0] = 26.7;
                    feedbackCalculationCurve[1][250.0] = 18.2;
                    feedbackCalculationCurve[1][500.0] = 14.8;
                    feedbackCalculationCurve[1][750.0] = 15.7;
                    feedbackCalculationCurve[1][1000.0] = 15.3;
                    feedbackCalculationCurve[1][1500.0] = 17.3;
                    feedbackCalculationCurve[1][2000.0] = 22.0;
                    feedbackCalculationCurve[1][3000.0] = 21.5;
                    feedbackCalculationCurve[1][4000.0] = 18.4;
                    feedbackCalculationCurve[1][6000.0] = 18.1;
                    feedbackCalculationCurve[1][8000.0] = 24.6;
                    
                }
                return feedbackCalculationCurve;
            }
        }
    }

    /// <summary>
    /// A struct, so a default instance has all three flags false.
    /// </summary>
    public struct AGMismatchInfo
    {
        public bool AskedKeepCurrent { get; set; }
        public bool IsRightMismatched { get; set; }
        public bool IsLeftMismatched { get; set; }
    }

    /// <summary>
    /// Being a struct, an entry read from the dictionary is a copy; to change one, assign a whole
    /// new value back under its key.
    /// </summary>
    public struct FeedBackCalculationInfo
    {
        public double Frequency { get; set; }
        public double Offset { get; set; }
        public double Factor { get; set; }
        public int CurveIndex { get; set; }
    }

    public class ConnectionResult
    {
        public ConnectionWindowResults ConnectionWindowResult { get; set; }

        public EarSide FullFactoryRestoreSide { get; set; }

        /// <summary>
        /// A new result defaults to Complete with no ear marked for full factory restore, so
        /// callers set only what differs.
        /// </summary>
        public ConnectionResult()
        {
            this.ConnectionWindowResult = ConnectionWindowResults.Complete;
            this.FullFactoryRestoreSide = EarSide.NO_EARS;
        }
    }
}
