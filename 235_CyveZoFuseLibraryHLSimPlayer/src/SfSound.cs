/*
 * Declares static P/Invoke entry points into the native sfsound library. Data moves through native
 * buffer pointers handed to GetInputBuffer and GetOutputBuffer, and sizes are 16-bit. The private
 * constructor keeps the class static-only.
 */
using System;
using System.Runtime.InteropServices;

namespace CyveZo.Fuse.Library.HLSimPlayer
{
    class SfSound
    {
        const string sfsound = "sfsound.dll";

        private SfSound() { }

        [DllImport(sfsound)]
        public static extern void GetInputBuffer(IntPtr InputBuf);

        [DllImport(sfsound)]
        public static extern void GetOutputBuffer(IntPtr OutputBuf);

        /// <summary>
        /// NumSamples is unsigned 16-bit, so it spans 0 to 65535; the other functions take signed
        /// short counts up to 32767.
        /// </summary>
        [DllImport(sfsound)]
        public static extern void fft_float(ushort NumSamples, Int32 InverseTransform);

        [DllImport(sfsound)]
        public static extern void gen_coeffs(short NumCoeffs, short Fs);

        [DllImport(sfsound)]
        public static extern void fir(short NumCoeffs, short Framelen);

        [DllImport(sfsound)]
        public static extern void fir_reset(short NumCoeffs);

    }
}
