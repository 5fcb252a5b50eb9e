/*
 * Declares P/Invoke bindings to the Windows multimedia library for two jobs: reading and writing
 * RIFF/WAVE files through the mmio functions, and playing PCM audio through the waveOut functions.
 * The structs mirror the native layouts these calls take by reference, and the constants supply
 * their flag, message and time-format values. Playback follows a fixed order: open a device with a
 * format and callback, then prepare, write and, once the driver marks it done, unprepare each
 * header; reset returns queued buffers before close.
 */
using System;
using System.Runtime.InteropServices;

namespace CyveZo.Fuse2.Counseling.Models.HearingLossSimulator
{
    /// <summary>
    /// wrapper class for winmm.dll
    /// </summary>
    internal class WinMM
    {
        /// <summary>
        /// Private, so no code outside the class can create an instance; everything else here is
        /// static or a nested type.
        /// </summary>
        private WinMM()
        {
        }

        /// <summary>
        /// Holds a single uint, 4 bytes, so as MMTIME's midi member it fits the union at offset 4.
        /// </summary>
        public struct MIDI
        {
            uint songptrpos;
        }

        /// <summary>
        /// Chunk descriptor shared by mmioDescend, mmioAscend and mmioCreateChunk: ckid and fccType
        /// hold FOURCC codes, ckSize counts data bytes without the 8-byte chunk header, and
        /// dwDataOffset receives the file position of the chunk's data.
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
        /// The four adwInfo fields take the place of the native four-element array, keeping the
        /// struct blittable; its IntPtr fields make its size differ between 32- and 64-bit
        /// processes.
        /// </summary>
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
        /// Pack = 2 matches the native 18-byte layout (2+2+4+4+2+2+2); default packing would pad to
        /// 20. For PCM, nBlockAlign = nChannels * wBitsPerSample / 8 and nAvgBytesPerSec =
        /// nSamplesPerSec * nBlockAlign, so 16-bit stereo at 44100 Hz gives 4 and 176400.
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
            public short cbSize;
        }

        /// <summary>
        /// One playback buffer: lpData points at unmanaged sample memory of dwBufferLength bytes
        /// that must stay valid from waveOutPrepareHeader until the driver sets WHDR_DONE in
        /// dwFlags; dwUser carries caller data back with the header.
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
        /// The caller sets wType to a TIME_ value before waveOutGetPosition; only the member
        /// matching the wType that comes back is meaningful, as the driver may switch to a format
        /// it supports.
        /// </summary>
        [StructLayout(LayoutKind.Explicit)]
        public struct MMTIME
        {
            [FieldOffset(0)]
            public UInt32 wType;
            /// <summary>
            /// Every value member starts at offset 4, so writing one overwrites the others; the
            /// 8-byte SMPTE member makes the struct 12 bytes.
            /// </summary>
            [FieldOffset(4)]
            public UInt32 ms;
            [FieldOffset(4)]
            public UInt32 sample;
            [FieldOffset(4)]
            public UInt32 cb;
            [FieldOffset(4)]
            public UInt32 ticks;
            [FieldOffset(4)]
            public SMPTE smpte;
            [FieldOffset(4)]
            public MIDI midi;
        }

        /// <summary>
        /// Callback for waveOutOpen: uMsg is WOM_OPEN, WOM_DONE or WOM_CLOSE, and for WOM_DONE
        /// dwParam1 points at the finished WAVEHDR. The delegate passed in must stay referenced
        /// while the device is open, or the garbage collector can reclaim it while the driver still
        /// calls it.
        /// </summary>
        public delegate void WaveDelegate(IntPtr hwo, uint uMsg, IntPtr dwUser, IntPtr dwParam1, IntPtr dwParam2);

        /// <summary>
        /// Eight one-byte fields in sequence form the 8-byte SMPTE time that MMTIME overlays.
        /// </summary>
        public struct SMPTE
        {
            byte hour;
            byte min;
            byte sec;
            byte frame;
            byte fps;
            byte dummy;
            byte pad;
            byte pad2;
        }

        const string Winmm = "winmm.dll";
        public const int MMIO_READ = 0x0; // open for reading	
        public const int MMIO_WRITE = 0x1; // open for writing	
        public const int MMIO_READWRITE = 0x2; //open for reading and writing 	
        /// <summary>
        /// MMIO_FINDCHUNK makes mmioDescend match ckid and MMIO_FINDRIFF match a RIFF chunk by
        /// fccType; MMIO_CREATERIFF shares 32 because mmioCreateChunk reads it, not mmioDescend.
        /// </summary>
        public const int MMIO_FINDCHUNK = 16; // find a chunk in a RIFF file	
        public const int MMIO_FINDRIFF = 32; // find a RIFF chunk	
        public const int MMIO_CREATERIFF = 32; // create a RIFF chunk	
        public const int MMIO_ALLOCBUF = 65536; // mmioOpen() should allocate a buffer	
        /// <summary>
        /// Open flags combine by OR: MMIO_CREATE | MMIO_WRITE = 4097 creates or truncates a file
        /// for writing.
        /// </summary>
        public const int MMIO_CREATE = 4096; // create new file (or truncate an existing file)	
        public const int MMSYSERR_NOERROR = 0;

        [DllImport("winmm", EntryPoint = "mmioClose")]
        public static extern int mmioClose(IntPtr hmmio, int uFlags);

        [DllImport("winmm.dll", EntryPoint = "mmioDescend")]
        public static extern int mmioDescend(
            IntPtr hmmio,
        ref WinMM.MMCKINFO lpck,
         ref WinMM.MMCKINFO lpckParent,
         int uFlags
        );

        /// <summary>
        /// Same native mmioDescend, with the parent typed as int so 0 can be passed when there is
        /// no parent chunk, as when finding the RIFF chunk itself.
        /// </summary>
        [DllImport("winmm.dll", EntryPoint = "mmioDescend")]
        public static extern int mmioDescendParent(
            IntPtr hmmio,
            ref WinMM.MMCKINFO lpck,
             int x,
             int uFlags
            );

        /// <summary>
        /// Returns IntPtr.Zero on failure; IntPtr.Zero for lpMmioInfo opens with no extra info
        /// block.
        /// </summary>
        [DllImport("winmm.dll", EntryPoint = "mmioOpen", CharSet = CharSet.Auto)]
        public static extern IntPtr mmioOpen(
           String szFileName,
         IntPtr lpMmioInfo,
        int dwOpenFlags
         );

        [DllImport("winmm.dll", EntryPoint = "mmioRead")]
        public static extern int mmioRead(
            IntPtr hmmio,
            IntPtr pch,
            int cch
        );

        public const int SEEK_CUR = 1;
        public const int SEEK_END = 2;
        public const int SEEK_SET = 0;

        [DllImport("winmm.dll", EntryPoint = "mmioWrite")]
        public static extern int mmioWrite(
            IntPtr hmmio,
            IntPtr pch,
            int cch
        );

        /// <summary>
        /// Writes cch bytes straight into the struct, so cch must not exceed its 18 bytes; a
        /// 16-byte PCM fmt chunk leaves cbSize unchanged.
        /// </summary>
        [DllImport("winmm.dll", EntryPoint = "mmioRead")]
        public static extern int mmioReadWaveFormat(
            IntPtr hmmio,
            ref WinMM.WAVEFORMATEX format,
            int cch
        );



        [DllImport("winmm.dll", EntryPoint = "mmioWrite")]
        public static extern int mmioWriteWaveFormat(
            IntPtr hmmio,
            ref WinMM.WAVEFORMATEX format,
            int cch
        );

        /// <summary>
        /// Returns the new position, or -1 on error; iOrigin is one of the SEEK_ constants below.
        /// </summary>
        [DllImport("winmm.dll", EntryPoint = "mmioSeek")]
        public static extern int mmioSeek(
            IntPtr hmmio,
            int lOffset,
            int iOrigin
        );


        [DllImport("winmm.dll", EntryPoint = "mmioStringToFOURCC", CharSet = CharSet.Auto)]
        public static extern int mmioStringToFOURCC(
            [MarshalAs(UnmanagedType.LPTStr)] string sz,
            int uFlags
        );





        /// <summary>
        /// After writing a chunk from mmioCreateChunk, ascending writes its final size into the
        /// chunk header and pads an odd length to even.
        /// </summary>
        [DllImport("winmm.dll", EntryPoint = "mmioAscend")]
        public static extern int mmioAscend(
            IntPtr hmmio,
        ref WinMM.MMCKINFO lpck,
        int uFlags
        );

        [DllImport("winmm.dll", EntryPoint = "mmioCreateChunk")]
        public static extern int mmioCreateChunk(
                    IntPtr hmmio,
            ref WinMM.MMCKINFO pmmcki,
            int fuCreate
            );


        [DllImport("winmm.dll", EntryPoint = "waveOutGetNumDevs")]
        public static extern int waveOutGetNumDevs();

        /// <param name="hWaveOut"> audio device handle</param>
        /// <param name="lpWaveOutHdr">pointer to wave header structure</param>
        /// <param name="uSize"> size of header datastructure</param>
        /// <returns> return value</returns>
        [DllImport("winmm.dll", EntryPoint = "waveOutPrepareHeader")]
        public static extern int waveOutPrepareHeader(
            IntPtr hWaveOut,
            ref WinMM.WAVEHDR lpWaveOutHdr,
            int uSize
            );

        [DllImport("winmm.dll", EntryPoint = "waveOutUnprepareHeader")]
        public static extern int waveOutUnprepareHeader(
            IntPtr hWaveOut,
            ref WinMM.WAVEHDR lpWaveOutHdr,
            int uSize
            );


        [DllImport("winmm.dll", EntryPoint = "waveOutWrite")]
        public static extern int waveOutWrite(
                 IntPtr hWaveOut,
                 ref WinMM.WAVEHDR lpWaveOutHdr,
                 int uSize
                 );

        /// <summary>
        /// On success hWaveOut holds the handle every later waveOut call needs; with dwFlags
        /// CALLBACK_FUNCTION, dwCallback gets the WOM messages and dwInstance comes back as dwUser.
        /// Returns MMSYSERR_NOERROR on success.
        /// </summary>
        [DllImport("winmm.dll", EntryPoint = "waveOutOpen")]
        public static extern int waveOutOpen(
                  out IntPtr hWaveOut,
                 int uDeviceID,
                  ref WinMM.WAVEFORMATEX lpFormat,
                 WaveDelegate dwCallback,
                  IntPtr dwInstance,
                  UInt32 dwFlags

                     );

        /// <summary>
        /// Stops playback and marks every queued buffer done, so headers can be unprepared before
        /// waveOutClose, which fails while buffers remain queued.
        /// </summary>
        [DllImport("winmm.dll", EntryPoint = "waveOutReset")]
        public static extern int waveOutReset(IntPtr hWaveOut);

        [DllImport("winmm.dll", EntryPoint = "waveOutClose")]
        public static extern int waveOutClose(IntPtr hWaveOut);

        [DllImport("winmm.dll", EntryPoint = "waveOutPause")]
        public static extern int waveOutPause(IntPtr hWaveOut);

        [DllImport("winmm.dll", EntryPoint = "waveOutRestart")]
        public static extern int waveOutRestart(IntPtr hWaveOut);

        [DllImport("winmm.dll", EntryPoint = "waveOutGetPosition")]
        public static extern int waveOutGetPosition(
            IntPtr hWaveOut,
                 ref WinMM.MMTIME lpMMTime,
                 int uSize
                 );

        /// <summary>
        /// Low word sets the left channel, high word the right, each 0 to 0xFFFF; full volume on
        /// both is 0xFFFFFFFF, which as an int is -1.
        /// </summary>
        [DllImport("winmm.dll", EntryPoint = "waveOutSetVolume")]
        public static extern int waveOutSetVolume(
                  IntPtr hWaveOut,
                 int dwVolume
                     );

        [DllImport("winmm.dll", EntryPoint = "waveOutGetVolume")]
        public static extern int waveOutGetVolume(
                  IntPtr hWaveOut,
                 out int dwVolume
                     );

        public const int WAVE_FORMAT_PCM = 1;
        /// <summary>
        /// Lets the system choose a device that supports the requested format.
        /// </summary>
        public const int WAVE_MAPPER = -1;

        /// <summary>
        /// Bits the driver sets in WAVEHDR.dwFlags; wait for WHDR_DONE or WOM_DONE before reusing a
        /// buffer.
        /// </summary>
        public const int WHDR_DONE = 1;
        public const int WHDR_PREPARED = 2;
        public const int WHDR_BEGINLOOP = 4;
        public const int WHDR_ENDLOOP = 8;
        public const int WHDR_INQUEUE = 16;

        public const int MM_WOM_OPEN = 955;
        public const int MM_WOM_CLOSE = 956;
        public const int MM_WOM_DONE = 957;
        public const int WOM_OPEN = 955;
        public const int WOM_CLOSE = 956;
        public const int WOM_DONE = 957;

        public const int CALLBACK_NULL = 0;
        /// <summary>
        /// Equals 0x30000, the waveOutOpen flag saying dwCallback is a function.
        /// </summary>
        public const int CALLBACK_FUNCTION = 196608;

        /// <summary>
        /// Values for MMTIME.wType, choosing which union member waveOutGetPosition fills.
        /// </summary>
        public const int TIME_MS = 1;
        public const int TIME_SAMPLES = 2;
        public const int TIME_BYTES = 4;
        public const int TIME_SMPTE = 8;
        public const int TIME_MIDI = 16;
        public const int TIME_TICKS = 32;

        public const int SND_ASYNC = 0x1;
        public const int SND_LOOP = 0x8;

        public const int SND_FILENAME = 0x20000;

    }
}
