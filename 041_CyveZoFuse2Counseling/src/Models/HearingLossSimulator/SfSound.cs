/*
 * Declares static P/Invoke entry points into the native sfsound.dll, all with the Cdecl calling
 * convention, passing buffer pointers and 16-bit sizes; the class holds no state.
 */
using System;
using System.Runtime.InteropServices;

namespace CyveZo.Fuse2.Counseling.Models.HearingLossSimulator
{
    class SfSound
    {
    #region DLL Import

        /// <summary>
        /// Every import below resolves against this name at first call, so a missing DLL throws
        /// DllNotFoundException only then.
        /// </summary>
        private const string SFsound = "sfsound.dll";
        [DllImport(SFsound, CallingConvention = CallingConvention.Cdecl)]
        public static extern void GetInputBuffer(IntPtr inputBuf);

        [DllImport(SFsound, CallingConvention = CallingConvention.Cdecl)]
        public static extern void GetOutputBuffer(IntPtr outputBuf);

        /// <summary>
        /// numSamples is unsigned 16-bit, so it is limited to 0–65535.
        /// </summary>
        [DllImport(SFsound, CallingConvention = CallingConvention.Cdecl)]
        public static extern void fft_float(UInt16 numSamples, int inverseTransform);

        [DllImport(SFsound, CallingConvention = CallingConvention.Cdecl)]
        public static extern void gen_coeffs(System.Int16 numCoeffs, System.Int16 fs);

        [DllImport(SFsound, CallingConvention = CallingConvention.Cdecl)]
        public static extern void fir(System.Int16 numCoeffs, System.Int16 framelen);

        [DllImport(SFsound, CallingConvention = CallingConvention.Cdecl)]
        public static extern void fir_reset(System.Int16 numCoeffs);
    #endregion

        /// <summary>
        /// The private constructor blocks instantiation, so members are reached only through the
        /// class.
        /// </summary>
        private SfSound()
        {
        }
    }
}
