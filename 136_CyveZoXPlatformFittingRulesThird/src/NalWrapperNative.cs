using System.Runtime.InteropServices;

namespace CyveZo.XPlatform.FittingRules.ThirdParty.Native
{
    /// <summary>
    /// Raw P/Invoke surface over Nalnl1.dll. No method checks array sizes; callers must allocate
    /// every array at the length noted beside it, since the native side reads or writes that many
    /// elements and a shorter managed array lets it run past the end.
    /// </summary>
    public static class NalWrapperNative
    {

        /// <summary>
        /// Default DllImport settings apply: Winapi calling convention (cdecl on non-Windows), ANSI
        /// strings, no SetLastError. The int return is the library's status and is passed through
        /// untouched, so callers must check it themselves.
        /// </summary>
        [DllImport("Nalnl1.dll")]
        public static extern int RealEarInsertionGain(double[] REIR /*double array(size = 9)*/, /*In*/
                                                        int[] AC /*int array(size = 9)*/, /*In*/
                                                        int[] BC /*int array(size = 9)*/, /*In*/
                                                        int L, /*In*/
                                                        int limiting, /*In*/
                                                        int channels, /*In*/
                                                        int direction, /*In*/
                                                        int mic, /*In*/
                                                        int[] ACother /*int array(size = 3 or 7)*/, /*In*/
                                                        int noOfAids);  /*In*/

        /// <summary>
        /// The bool useLevel is marshalled as a 4-byte Win32 BOOL by default, not a 1-byte C bool.
        /// If the native signature uses a one-byte type, the arguments after it would shift.
        /// lineType has no size noted, so its length rests on the caller.
        /// </summary>
        [DllImport("Nalnl1.dll")]
        public static extern int TccCouplerGain(double[] TccCG /*double array(size = 9)*/, /*In*/
                                                int[] AC /*int array(size = 9)*/, /*In*/
                                                int[] BC /*int array(size = 9)*/, /*In*/
                                                int L, /*In*/
                                                int direction, /*In*/
                                                int mic, /*In*/
                                                int limiting, /*In*/
                                                int channels, /*In*/
                                                int target, /*In*/
                                                int aidType, /*In*/
                                                int[] ACother /*int array(size = 3 or 7)*/, /*In*/
                                                int noOfAids, /*In*/
                                                bool useLevel, /*In*/
                                                int level, /*In*/
                                                int tubing, /*In*/
                                                int vent, /*In*/
                                                int RECDmeasType, /*In*/
                                                int[] lineType); /*In*/

        /// <summary>
        /// Managed arrays are passed by pointer as [In] by default. For blittable element types
        /// like double, the native code writes straight into pinned managed memory, which is why
        /// the Out arrays here and below receive results without an [Out] attribute.
        /// </summary>
        [DllImport("Nalnl1.dll")]
        public static extern int CrossOverFrequencies(double[] CFArray /*double array(size = 9)*/, /*Out*/
                                                      int channels, /*In*/
                                                      int[] AC /*int array(size = 9)*/, /*In*/
                                                      int[] BC /*int array(size = 9)*/, /*In*/
                                                      int[] FreqInCh); /*In*/

        /// <summary>
        /// calcCh is a byte array, unlike the int arrays elsewhere, so each entry is one byte on
        /// the native side. Its length is not noted here.
        /// </summary>
        [DllImport("Nalnl1.dll")]
        public static extern int CompressionThreshold(double[] CT /*double array(size = 9)*/, /*Out*/
                                                        int bandWidth, /*In*/
                                                        int selection, /*In*/
                                                        int WBCT, /*In*/
                                                        int aidType, /*In*/
                                                        int direction, /*In*/
                                                        int mic, /*In*/
                                                        byte[] calcCh); /*In*/

        /// <summary>
        /// crossOver has no size noted. It is presumably expected to hold at least channels - 1
        /// entries, but the signature does not enforce this.
        /// </summary>
        [DllImport("Nalnl1.dll")]
        public static extern int setBWC(int channels, double[] crossOver);

        /// <summary>
        /// Both version parts come back through ref ints. Initialise them before the call, since an
        /// error status may leave them unwritten.
        /// </summary>
        [DllImport("Nalnl1.dll")]
        public static extern int dllVersion(ref int Major, ref int Minor);

        /// <summary>
        /// centreFreq is an input of 9 ints, matching the 9-element Gain output.
        /// </summary>
        [DllImport("Nalnl1.dll")]
        public static extern int GainAt(double[] Gain /*double array(size = 9)*/, /*Out*/
                                        int level, /*In*/
                                        int channels, /*In*/
                                        int bandWidth, /*In*/
                                        int selection, /*In*/
                                        int[] centreFreq /*int array(size = 9) */, /*In*/
                                        int[] AC /*int array(size = 9)*/, /*In*/
                                        int[] BC /*int array(size = 9)*/, /*In*/
                                        int direction, /*In*/
                                        int mic, /*In*/
                                        int limiting, /*In*/
                                        int target, /*In*/
                                        int aidType, /*In*/
                                        int[] ACother /*int array(size = 3 or 7)*/, /*In*/
                                        int noOfAids, /*In*/
                                        int tubing, /*In*/
                                        int vent, /*In*/
                                        int RECDmeasType); /*In*/

        [DllImport("Nalnl1.dll")]
        public static extern int getMPO(double[] MPO /*double array(size = 9)*/, /*Out*/
                                        int type, /*In*/
                                        int[] AC /*int array(size = 9)*/, /*In*/
                                        int[] BC /*int array(size = 9)*/, /*In*/
                                        int channels, /*In*/
                                        int limiting); /*In*/

        /// <summary>
        /// The RECD buffer is 16 doubles, unlike the 9-element arrays used elsewhere. A 9-element
        /// array here would be overrun. dateOfBirth is passed as a plain int, and its encoding is
        /// defined by the library.
        /// </summary>
        [DllImport("Nalnl1.dll")]
        public static extern int GetRECDindiv9(double[] RECD /*double array(size = 16)*/, /*Out*/
                                                int measType, /*In*/
                                                int valueUse, /*In*/
                                                int dateOfBirth, /*In*/
                                                int aidType, /*In*/
                                                int tubing, /*In*/
                                                int vent); /*In*/

        [DllImport("Nalnl1.dll")]
        public static extern int GetREDDindiv9(double[] REDD /*double array(size = 9)*/, /*Out*/
                                                int defValues);/*In*/

        [DllImport("Nalnl1.dll")]
        public static extern int GetREURindiv9(double[] REUR /*double array(size = 9)*/, /*Out*/
                                                int defValues, /*In*/
                                                int dateOfBirth, /*In*/
                                                int direction, /*In*/
                                                int mic); /*In*/

        /// <summary>
        /// Takes the same 16-element layout that GetRECDindiv9 fills, so a read buffer can be
        /// passed straight back.
        /// </summary>
        [DllImport("Nalnl1.dll")]
        public static extern int SetRECDindiv9(double[] RECD /*double array(size = 16)*/); /*In*/

        [DllImport("Nalnl1.dll")]
        public static extern int SetREDDindiv9(double[] REDD /*double array(size = 9)*/, /*In*/
                                                int defValues); /*In*/

        [DllImport("Nalnl1.dll")]
        public static extern int SetREURindiv9(double[] REUR /*double array(size = 9)*/, /*In*/
                                                int defValues, /*In*/
                                                int dateOfBirth, /*In*/
                                                int direction, /*In*/
                                                int mic); /*In*/

        /// <summary>
        /// useLevel has the same BOOL marshalling caveat as in TccCouplerGain.
        /// </summary>
        [DllImport("Nalnl1.dll")]
        public static extern int RealEarAidedGain(double[] REAG /*double array(size = 9)*/,  /*Out*/
                                                int[] AC /*int array(size = 9)*/,  /*In*/
                                                int[] BC /*int array(size = 9)*/,  /*In*/
                                                int L,  /*In*/
                                                int direction, /*In*/
                                                int mic, /*In*/
                                                int limiting, /*In*/
                                                int channels, /*In*/
                                                int[] ACother /*int array(size = 3 or 7)*/, /*In*/
                                                int noOfAids, /*In*/
                                                bool useLevel, /*In*/
                                                int level); /*In*/
    }
}
