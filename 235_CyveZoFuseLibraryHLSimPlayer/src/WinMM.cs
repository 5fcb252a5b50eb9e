/*
 * Binds the Windows multimedia API for the player: constants, marshaled structures and P/Invoke
 * declarations for mmio RIFF file access and waveOut playback. Structures go by ref so native code
 * reads or fills them in place. Some native functions are declared twice under different managed
 * names through EntryPoint, so one call can take a typed struct and another a raw value. The class
 * keeps no state, and its private constructor leaves it static-only.
 */
using System;
using System.Runtime.InteropServices;

namespace CyveZo.Fuse.Library.HLSimPlayer
{
    class WinMM
    {
        private const string winmm = "winmm.dll";
        private WinMM() { }

        public const int MMIO_READ = 0x00000000;  /* open file for reading only */
        public const int MMIO_WRITE = 0x00000001;  /* open file for writing only */
        public const int MMIO_READWRITE = 0x00000002;  /* open file for reading and writing */
        public const int MMIO_FINDCHUNK = 0x00000010;  /* chunk exists flag */
        public const int MMIO_FINDRIFF = 0x00000020;  /* RIFF exists flag */
        /// <summary>
        /// Shares 0x20 with MMIO_FINDRIFF; which meaning applies depends on whether the flag goes
        /// to mmioDescend or mmioCreateChunk.
        /// </summary>
        public const int MMIO_CREATERIFF = 0x00000020;  /* RIFF create flag */
        public const int MMIO_ALLOCBUF = 0x00010000;  /* allocate buffer */
        public const int MMIO_CREATE = 0x00001000;  /* create flag */
        public const int MMSYSERR_NOERROR = 0; /* no error */
        public const int SEEK_CUR = 1;
        public const int SEEK_END = 2;
        public const int SEEK_SET = 0;
        public const int WAVE_FORMAT_PCM = 1;
        /// <summary>
        /// Used as a device ID, this lets the system choose any device that can play the requested
        /// format.
        /// </summary>
        public const int WAVE_MAPPER = -1;
        public const int WHDR_DONE = 1;              /* done bit */
        public const int WHDR_PREPARED = 2;              /* set if this header has been prepared */
        public const int WHDR_BEGINLOOP = 4;             /* loop start block */
        public const int WHDR_ENDLOOP = 8;             /* loop end block */
        public const int WHDR_INQUEUE = 16;            /* reserved for driver */


        /// <summary>
        /// The MM_WOM_* and WOM_* pairs carry identical values; either form can be compared against
        /// uMsg in the callback.
        /// </summary>
        public const int MM_WOM_OPEN = 955;
        public const int MM_WOM_CLOSE = 956;
        public const int MM_WOM_DONE = 957;
        public const int WOM_OPEN = 955;
        public const int WOM_CLOSE = 956;
        public const int WOM_DONE = 957;
        public const int CALLBACK_NULL = 0x00000000;    /* no callback */
        /// <summary>
        /// Tells waveOutOpen that dwCallback is a function, which here is a WaveDelegate.
        /// </summary>
        public const int CALLBACK_FUNCTION = 0x00030000;    /* dwCallback is a FARPROC */
        public const int TIME_MS = 0x0001;  /* time in milliseconds */
        public const int TIME_SAMPLES = 0x0002;  /* number of wave samples */
        public const int TIME_BYTES = 0x0004;  /* current byte offset */
        public const int TIME_SMPTE = 0x0008;  /* SMPTE time */
        public const int TIME_MIDI = 0x0010;  /* MIDI time */
        public const int TIME_TICKS = 0x0020;   /* Ticks within MIDI stream */
        public const int SND_ASYNC = 0x0001;  /* play asynchronously */
        public const int SND_LOOP = 0x0008;  /* loop the sound until next sndPlaySound */
        public const int SND_FILENAME = 0x00020000;  /* name is file name */


        /// <summary>
        /// The delegate handed to waveOutOpen must stay referenced from managed code while the
        /// device is open, or the garbage collector can free it before native code calls it.
        /// </summary>
        public delegate void WaveDelegate(IntPtr hwo, uint uMsg, IntPtr dwUser, IntPtr dwParam1, IntPtr dwParam2);

        /// <summary>
        /// Emulates a C union: wType selects which member at offset 4 is valid, for example
        /// TIME_SAMPLES means read sample; the 8-byte SMPTE makes the struct 12 bytes.
        /// </summary>
        [StructLayout(LayoutKind.Explicit)]
        public struct MMTIME
        {
            [FieldOffset(0)] public UInt32 wType; // indicates the contents of the union
            [FieldOffset(4)] public UInt32 ms; // milliseconds
            [FieldOffset(4)] public UInt32 sample; // samples
            [FieldOffset(4)] public UInt32 cb; // byte count
            [FieldOffset(4)] public UInt32 ticks; // ticks in MIDI stream
            [FieldOffset(4)] public SMPTE smpte; // SMPTE
            [FieldOffset(4)] public MIDI midi; // MIDI
        }

        /// <summary>
        /// Pack = 2 keeps the native 18-byte layout. For PCM, nBlockAlign = nChannels *
        /// wBitsPerSample / 8 and nAvgBytesPerSec = nSamplesPerSec * nBlockAlign; 16-bit stereo at
        /// 44100 gives 4 and 176400.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 2)]
        public struct WAVEFORMATEX
        {
            public short wFormatTag;
            public short nChannels;
            public int nSamplesPerSec;
            public int nAvgBytesPerSec;
            public short nBlockAlign;
            public short wBitsPerSample;
            /// <summary>
            /// Count of extra format bytes after this struct; zero for PCM.
            /// </summary>
            public short cbSize;
        }

        /// <summary>
        /// ckid and fccType hold FOURCC codes, such as those from mmioStringToFOURCC; mmioDescend
        /// fills ckSize and dwDataOffset.
        /// </summary>
        public struct MMCKINFO
        {
            public int ckid;
            public int ckSize;
            public int fccType;
            public int dwDataOffset;
            public int dwFlags;

        }

        /// <summary>
        /// The buffer at lpData must stay in place until the driver sets WHDR_DONE; a header is
        /// prepared before waveOutWrite and unprepared once done.
        /// </summary>
        public struct WAVEHDR 
        {
           public IntPtr lpData;
           public int dwBufferLength;
           public int dwBytesRecorded;
           public IntPtr dwUser;
           public int dwFlags;
           public int dwLoops;
           public IntPtr lpNext;
           public int reserved;
        }

        /// <summary>
        /// The fields are private, and the padding brings the size to 8 bytes inside the MMTIME
        /// union.
        /// </summary>
        public struct SMPTE
        {
            byte hour; // hours
            byte min; // minutes
            byte sec; // seconds
            byte frame; // frames 
            byte fps; // frames per second
            byte dummy; // pad
            byte pad;
            byte pad2;
        }

        public struct MIDI
        {
            UInt32 songptrpos; // song pointer position
        }


        public struct MMIOINFO
        {
            public int dwFlags;
            public int fccIOProc;
            public IntPtr pIOProc;
            public int wErrorRet;
            public IntPtr hTask;
            public int cchBuffer;
            public IntPtr pchBuffer;
            public IntPtr pchNext;
            public IntPtr pchEndRead;
            public IntPtr pchEndWrite;
            public int lBufOffset;
            public int lDiskOffset;
            public int adwInfo0;
            public int adwInfo1;
            public int adwInfo2;
            public int adwInfo3;
            public int dwReserved1;
            public int dwReserved2;
            public IntPtr hMMIO;
        }

        /// <summary>
        /// Returns zero on success.
        /// </summary>
        [DllImport(winmm, EntryPoint = "mmioClose")]
        public static extern int mmioClose(IntPtr hmmio, int uFlags);
        [DllImport(winmm)]
        public static extern int mmioDescend(IntPtr hmmio, ref MMCKINFO lpck, ref MMCKINFO lpckParent, int uFlags);
        /// <summary>
        /// Same native function as mmioDescend, but the parent is an int so that 0 passes a null
        /// parent and the search runs from the current position.
        /// </summary>
        [DllImport(winmm, EntryPoint = "mmioDescend")]
        public static extern int mmioDescendParent(IntPtr hmmio, ref MMCKINFO lpck, int x, int uFlags);
        /// <summary>
        /// Returns a zero handle when the file cannot be opened.
        /// </summary>
        [DllImport(winmm, CharSet = CharSet.Auto)]
        public static extern IntPtr mmioOpen(String szFileName, IntPtr lpMmioInfo, int dwOpenFlags);
        /// <summary>
        /// Returns the number of bytes read, 0 at end of file, or -1 on error.
        /// </summary>
        [DllImport(winmm)]
        public static extern int mmioRead(IntPtr hmmio, IntPtr pch, int cch);
        [DllImport(winmm)]
        public static extern int mmioWrite(IntPtr hmmio, IntPtr pch, int cch);
        /// <summary>
        /// Reads cch bytes straight into the format struct, so cch bounds how much of the struct is
        /// overwritten.
        /// </summary>
        [DllImport(winmm, EntryPoint = "mmioRead")]
        public static extern int mmioReadWaveFormat(IntPtr hmmio, ref WAVEFORMATEX format, int cch);
        [DllImport(winmm, EntryPoint = "mmioWrite")]
        public static extern int mmioWriteWaveFormat(IntPtr hmmio, ref WAVEFORMATEX format, int cch);
        /// <summary>
        /// iOrigin takes SEEK_SET, SEEK_CUR or SEEK_END; the return is the new offset or -1.
        /// </summary>
        [DllImport(winmm)]
        public static extern int mmioSeek(IntPtr hmmio, int lOffset, int iOrigin);
        [DllImport(winmm, CharSet = CharSet.Auto)]
        public static extern int mmioStringToFOURCC([MarshalAs(UnmanagedType.LPTStr)] string sz, int uFlags);
        /// <summary>
        /// Moves out of a chunk entered by mmioDescend or created by mmioCreateChunk.
        /// </summary>
        [DllImport(winmm)]
        public static extern int mmioAscend(IntPtr hmmio, ref MMCKINFO lpck, int uFlags);
        [DllImport(winmm)]
        public static extern int mmioCreateChunk(IntPtr hmmio, ref MMCKINFO pmmcki, int fuCreate);

        [System.Runtime.InteropServices.DllImport(winmm)]
        public static extern int waveOutGetNumDevs();

        /// <summary>
        /// uSize is the marshaled size of WAVEHDR.
        /// </summary>
        [System.Runtime.InteropServices.DllImport(winmm)]
        public static extern Int32 waveOutPrepareHeader(IntPtr hWaveOut, ref WAVEHDR lpWaveOutHdr, Int32 uSize);

        [System.Runtime.InteropServices.DllImport(winmm)]
        public static extern Int32 waveOutUnprepareHeader(IntPtr hWaveOut, ref WAVEHDR lpWaveOutHdr, Int32 uSize);

        [System.Runtime.InteropServices.DllImport(winmm)]
        public static extern Int32 waveOutWrite(IntPtr hWaveOut, ref WAVEHDR lpWaveOutHdr, Int32 uSize);

        /// <summary>
        /// Pair CALLBACK_FUNCTION with a delegate in dwCallback, or CALLBACK_NULL with null.
        /// </summary>
        [DllImport(winmm)]
        public static extern int waveOutOpen(out IntPtr hWaveOut, int uDeviceID, ref WAVEFORMATEX lpFormat, WaveDelegate dwCallback, IntPtr dwInstance, uint dwFlags);

        /// <summary>
        /// Stops playback and marks all pending buffers done, so they can be unprepared before
        /// waveOutClose.
        /// </summary>
        [DllImport(winmm)]
        public static extern int waveOutReset(IntPtr hWaveOut);

        [DllImport(winmm)]
        public static extern int waveOutClose(IntPtr hWaveOut);

        [DllImport(winmm)]
        public static extern int waveOutPause(IntPtr hWaveOut);

        [DllImport(winmm)]
        public static extern int waveOutRestart(IntPtr hWaveOut);

        [DllImport(winmm)]
        public static extern int waveOutGetPosition(IntPtr hWaveOut, ref MMTIME lpMMTime, int uSize);

        /// <summary>
        /// The low word sets left volume and the high word right, each 0 to 0xFFFF; both at full
        /// gives 0xFFFFFFFF, which is -1 as an int.
        /// </summary>
        [DllImport(winmm)]
        public static extern int waveOutSetVolume(IntPtr hWaveOut, int dwVolume);

        [DllImport(winmm)]
        public static extern int waveOutGetVolume(IntPtr hWaveOut, out int dwVolume);

    } // WinMM

}
