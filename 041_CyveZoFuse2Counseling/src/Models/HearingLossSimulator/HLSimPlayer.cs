/*
 * Plays a PCM wave file through the WinMM waveOut device and can pass it through a native FIR
 * filter designed from one ear's threshold and LDL audiogram curves. It also reports a short-time
 * spectrum of what is playing. Setting Filename opens the reader and the device; Play then pins
 * one buffer the size of the whole file, queues it, and fills it in 128-sample blocks, copied as
 * is in Normal mode or filtered otherwise. Device callbacks update State on the single shared
 * instance and release the buffer pin when playback finishes. GenCoeff, DoFIR and GetSpectrum all
 * use _InBuffer and _OutBuffer as the native library's input and output.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Runtime.InteropServices;
using CyveZo.Fuse.Library.HLSimPlayer;

namespace CyveZo.Fuse2.Counseling.Models.HearingLossSimulator;

/// <summary>
/// Only one instance exists, reached through Instance, because the static WaveOutProc must find the
/// player whose State it updates.
/// </summary>
public class HLSimPlayer : INotifyPropertyChanged, IDisposable
{

    // Singleton instance
    private static readonly HLSimPlayer _Instance = new HLSimPlayer();

    // Handle to wave header structure
    private static GCHandle _HHeaderData;

    /// <summary>
    /// Holding the callback delegate in an instance field keeps it reachable while the singleton
    /// lives, so the device can keep calling it after waveOutOpen.
    /// </summary>
    private WinMM.WaveDelegate _WaveOutProc = WaveOutProc;

    // Audiogram frequencies used for hearing loss simulation filter design
    internal static readonly double[] AudiogramFrequencies = new double[] { 125, 250, 500, 750, 1000, 1500, 2000, 3000, 4000, 6000, 8000 };

    // Device error message
    private const string DEVICEERROR_STRINGID = "2921";

    // Private constructor
    private HLSimPlayer()
    {
        // No reader exists until Filename is set; Open replaces the format defaults below with the
        // file's own values.
        _Mode = Modes.Normal;
        _Reader = null;

        _HWaveOut = IntPtr.Zero;

        // set wave format to 44100 Hz, 16 bit (bits per sample), and 2 (stereo) channels
        _Format.cbSize = 0;
        _Format.nChannels = 2;
        _Format.nSamplesPerSec = 44100;
        _Format.wBitsPerSample = 16;
        // 16 bits × 2 channels / 8 = 4 bytes per frame; nAvgBytesPerSec is not set here and is
        // computed in Open.
        _Format.nBlockAlign = 4;
        _Format.wFormatTag = WinMM.WAVE_FORMAT_PCM;

        // allocate loading buffers
        _InBuffer = new float[NUMSAMPLE];
        // Each work buffer holds NUMSAMPLE (128) floats; _InBuffer also carries the 19 filter
        // design values GenCoeff writes.
        _OutBuffer = new float[NUMSAMPLE];
        _MagSum = new float[NUMSAMPLE];

        // initialize audiogram curves
        RightTHR = new CyveZo.XPlatform.Curves.AudiogramCurve();
        // Curves start empty; GenCoeff looks up a point in each curve at each of the first nine
        // audiogram frequencies.
        RightLDL = new CyveZo.XPlatform.Curves.AudiogramCurve();
        LeftTHR = new CyveZo.XPlatform.Curves.AudiogramCurve();
        LeftLDL = new CyveZo.XPlatform.Curves.AudiogramCurve();

    }

    ~HLSimPlayer()
    {
        Dispose(false);
    }

    public void Dispose()
    {
        Dispose(true);
        GC.SuppressFinalize(this);
    }
    protected virtual void Dispose(bool disposing)
    {
        // The flag makes repeated Dispose calls close the device and reader only once.
        if (!_Disposed)
        {
            Close();
            _Disposed = true;
        }
    }

    // Holds HL right ear audiogram TH curve
    public CyveZo.XPlatform.Curves.AudiogramCurve RightTHR { get; set; }
    // Holds HL right ear audiogram LDL curve
    public CyveZo.XPlatform.Curves.AudiogramCurve RightLDL { get; set; }
    // Holds HL left ear audiogram TH curve
    public CyveZo.XPlatform.Curves.AudiogramCurve LeftTHR { get; set; }
    // Holds HL left ear audiogram LDL curve
    public CyveZo.XPlatform.Curves.AudiogramCurve LeftLDL { get; set; }

    public string Filename
    {
        // A new name closes any open device first, then Open reads the file's format and opens a
        // device for it; playback still needs Play.
        set { if (_HWaveOut != IntPtr.Zero) Close(); _WaveFile = value; Open(); }
        get { return _WaveFile; }
    }

    public Modes Mode
    {
        get { return _Mode; }
        set
        {
            // Stored first so GenCoeff, called from FillWaveBuffer, designs the filter for the new
            // mode.
            _Mode = value;
            if (State == States.Playing)
            {
                // Position is read while paused so it stays steady; the buffer is then rewritten
                // from that byte onward, so only audio not yet played is reprocessed in the new
                // mode.
                Pause();
                int position = Position;
                ReStart();
                FillWaveBuffer(position);
            }
            else if (State == States.Paused)
            {
                // While paused the remaining audio is reprocessed now; in other states only the
                // stored mode changes and the next Play uses it.
                FillWaveBuffer(Position);
            }
        }
    }

    public int Length
    { get { if (_Reader != null) return (int)_Reader.Length; else return 0; } }

    /// <summary>
    /// Every change raises PropertyChanged("State"), including changes from WaveOutProc, on
    /// whatever thread delivers the callback.
    /// </summary>
    public States State { get { return _State; } private set { _State = value; OnPropertyChanged("State"); } }

    /// <summary>
    /// Byte count from waveOutGetPosition with TIME_BYTES, or 0 with no device; the Mode setter
    /// passes it to FillWaveBuffer as a byte offset.
    /// </summary>
    public int Position { get { if (_HWaveOut == IntPtr.Zero) return 0; WinMM.MMTIME mmtime = new WinMM.MMTIME(); mmtime.wType = WinMM.TIME_BYTES; WinMM.waveOutGetPosition(_HWaveOut, ref mmtime, Marshal.SizeOf(mmtime)); return (int)mmtime.cb; } }

    private void Open()
    {
        try
        {
            // Stop acts only if a device is still open; after Close from the Filename setter it
            // does nothing.
            Stop();
            int errorCode = 0;
            _Reader = new WaveStreamReader(_WaveFile);

            if (_Reader != null)
            {
                // Example: a 16-bit stereo file at 44100 Hz gives nBlockAlign 16 × 2 / 8 = 4 and
                // nAvgBytesPerSec 44100 × 4 = 176400.
                _Format.wBitsPerSample = _Reader.BitsPerSample;
                _Format.nChannels = _Reader.Channels;
                _Format.nSamplesPerSec = _Reader.SamplingFrequency;
                _Format.nBlockAlign = (short)((_Format.wBitsPerSample * _Format.nChannels) / 8);
                _Format.nAvgBytesPerSec = _Format.nSamplesPerSec * _Format.nBlockAlign;

                // WAVE_MAPPER lets the system choose the output device; CALLBACK_FUNCTION routes
                // device messages to _WaveOutProc.
                errorCode = WinMM.waveOutOpen(out _HWaveOut, WinMM.WAVE_MAPPER, ref _Format, _WaveOutProc, IntPtr.Zero, WinMM.CALLBACK_FUNCTION);

                if (errorCode != 0)
                    throw new Exception(string.Format("Error open output device - Error Code = {0}", errorCode));
            }
        }
        catch (Exception e)
        {
            // Failures from the reader or a non-zero waveOutOpen code are rethrown with this
            // prefix and only the inner message; the inner exception is not attached.
            throw new Exception("HLSim Device Open Error: " + e.Message);
        }
    }

    public void Play()
    {

        if (_Reader != null && _HWaveOut != IntPtr.Zero)
        {

            int errorCode = 0;
            int fileLen = (int)_Reader.Length;

            // The whole file goes into one buffer: Length bytes become Length / 2 samples, e.g.
            // 10000 bytes → 5000 shorts. The pin keeps its address fixed for the device until
            // WaveOutProc frees it on WOM_DONE.
            _WaveBuffer = new short[fileLen / 2];
            _HHeaderData = GCHandle.Alloc(_WaveBuffer, GCHandleType.Pinned);

            _WaveHeader.lpData = _HHeaderData.AddrOfPinnedObject();
            _WaveHeader.dwBufferLength = fileLen;
            _WaveHeader.dwFlags = 0;

            // The header must be prepared before waveOutWrite hands the pinned buffer to the
            // device.
            errorCode = WinMM.waveOutPrepareHeader(_HWaveOut, ref _WaveHeader, Marshal.SizeOf(_WaveHeader));

            if (errorCode != 0)
                throw new Exception(string.Format("Failed to prepare header - Error Code = {0}", errorCode));

            errorCode = WinMM.waveOutWrite(_HWaveOut, ref _WaveHeader, Marshal.SizeOf(_WaveHeader));

            if (errorCode != 0)
                throw new Exception(string.Format("Failed to write to output device - Error Code = {0}", errorCode));

            State = States.Playing;

            // Samples are written into the same pinned array the device was given, starting at
            // byte 0.
            FillWaveBuffer(0);

            // Resets the spectrum average so GetSpectrum averages only over this playback.
            InitFFT();

        }
    }

    /// <summary>
    /// Rewrites _WaveBuffer from a byte offset to the end of the file in NUMSAMPLE-sample blocks;
    /// used by Play and the Mode setter.
    /// </summary>
    private void FillWaveBuffer(int offsetInBytes)
    {
        // Coefficients are regenerated from the selected ear's curves before any block is
        // filtered.
        if (_Mode != Modes.Normal)
            GenCoeff();

        int remainder;
        int len = NUMSAMPLE;
        short[] tempBuffer = new short[len];

        // An odd byte offset is rounded up to a sample boundary: 1001 → 1002, giving sample index
        // 501.
        Math.DivRem(offsetInBytes, 2, out remainder);
        if (remainder != 0) offsetInBytes += 1;
        int offset = offsetInBytes / 2;

        _Reader.Seek(offsetInBytes, SeekOrigin.Begin);
        // The loop runs only while a full 128-sample block is read; a shorter final read ends it
        // and those samples are not written.
        while ((len == _Reader.Read(tempBuffer, len)))
        {
            if (_Mode == Modes.Normal)
            {
                tempBuffer.CopyTo(_WaveBuffer, offset);
            }
            else
            {
                DoFIR(tempBuffer, _WaveBuffer, offset);
            }
            offset += len;
        }

    }

    /// <summary>
    /// Only a Playing device is paused, and ReStart resumes only a Paused one.
    /// </summary>
    public void Pause()
    {
        if (_HWaveOut != IntPtr.Zero && _State == States.Playing)
        {
            WinMM.waveOutPause(_HWaveOut);
            State = States.Paused;
        }
    }

    public void ReStart()
    {
        if (_HWaveOut != IntPtr.Zero && _State == States.Paused)
        {
            WinMM.waveOutRestart(_HWaveOut);
            State = States.Playing;
        }
    }

    /// <summary>
    /// Resets the device and rewinds the reader; Stop itself does not set State.
    /// </summary>
    public void Stop()
    {
        if (_HWaveOut != IntPtr.Zero)
        {
            WinMM.waveOutReset(_HWaveOut);
            _Reader.Seek(0, SeekOrigin.Begin);
        }
    }

    private void Close()
    {
        if (_HWaveOut != IntPtr.Zero)
        {
            // Reset the wave out device
            if (_State == States.Playing || _State == States.Paused)
                WinMM.waveOutReset(_HWaveOut);

            // Close the opened wave out device
            WinMM.waveOutClose(_HWaveOut);
            // A zero handle is what the other methods check to mean no device is open.
            _HWaveOut = nint.Zero;
        }

        if (_Reader != null)
        {
            _Reader.Close();
        }
    }

    /// <summary>
    /// Static because it is the device callback, so it reaches the player through _Instance.
    /// </summary>
    internal static void WaveOutProc(nint hwo, uint uMsg, nint dwUser, nint dwParam1, nint dwParam2)
    {
        switch (uMsg)
        {
            case WinMM.WOM_OPEN:
                _Instance.State = States.Opened;
                break;

            case WinMM.WOM_CLOSE:
                _Instance.State = States.Closed;
                break;

            // WOM_DONE means the device has finished with the queued buffer, so the pin is
            // released; IsAllocated guards against a second Free.
            case WinMM.WOM_DONE:
                _Instance.State = States.Done;

                if (_HHeaderData.IsAllocated)
                    _HHeaderData.Free();

                break;

            default:
                break;
        }
    }

    /// <summary>
    /// Fills _InBuffer with one ear's design values and has the native library generate
    /// coefficients, then resets its FIR state.
    /// </summary>
    private void GenCoeff()
    {
        CyveZo.XPlatform.Curves.AudiogramCurve thrCurve= RightTHR;
        CyveZo.XPlatform.Curves.AudiogramCurve ldlCurve = RightLDL;
        // SimulatedLeft uses left-ear curves; every other mode, including Callano, uses the
        // right-ear curves.
        if (_Mode == Modes.SimulatedLeft)
        {
            thrCurve = LeftTHR;
            ldlCurve = LeftLDL;
        }
        
        // read filter design requirements
        for (int i = 0; i < 9; i++)
        {
            // Only the first nine frequencies, 125 to 4000 Hz, are used: thresholds go to [0..8],
            // LDL values to [9..17], and 85 to [18].
            double v = AudiogramFrequencies[i];
            _InBuffer[i] = (float)thrCurve.CurvePoints[FindCurvePoint(thrCurve, v)].Intensity;
            // Negative thresholds are clamped, e.g. -10 becomes 0; LDL values are stored
            // unclamped.
            if (_InBuffer[i] < 0) _InBuffer[i] = 0;
            _InBuffer[9 + i] = (float)ldlCurve.CurvePoints[FindCurvePoint(ldlCurve, v)].Intensity;
        }

        _InBuffer[9 + 9] = 85;

        // call DLL to design (generate) FIR filter coefficients

        GCHandle pinnedInBuffer = GCHandle.Alloc(this._InBuffer, GCHandleType.Pinned);
        // Arrays are pinned only while the native calls run, so their addresses are handed to the
        // library again in every method that calls it.
        IntPtr pInBuffer = pinnedInBuffer.AddrOfPinnedObject();
        GCHandle pinnedOutBuffer = GCHandle.Alloc(_OutBuffer, GCHandleType.Pinned);
        IntPtr pOutBuffer = pinnedOutBuffer.AddrOfPinnedObject();


        SfSound.GetInputBuffer(pInBuffer);
        SfSound.GetOutputBuffer(pOutBuffer);

        // The rate passed is per channel: 44100 / 2 = 22050 for a stereo file.
        SfSound.gen_coeffs((short)NUMSAMPLE, (short)(this._Format.nSamplesPerSec / this._Format.nChannels));
        SfSound.fir_reset((short)NUMSAMPLE);

        if (pinnedInBuffer.IsAllocated)
            pinnedInBuffer.Free();
        if (pinnedOutBuffer.IsAllocated)
            pinnedOutBuffer.Free();

    }

    /// <summary>
    /// Returns the index of the first point whose Frequency equals the frequency cast to short,
    /// e.g. 1500.0 → 1500; -1 for a null or empty curve or no match.
    /// </summary>
    private int FindCurvePoint(CyveZo.XPlatform.Curves.AudiogramCurve curve, double frequency)
    {
        if (curve == null || curve.CurvePoints == null || curve.CurvePoints.Count < 1)
        {
            return -1;
        }
        int i = -1;
        foreach (CyveZo.XPlatform.Curves.IPoint point in curve.CurvePoints)
        {
            i++;
            if (point.Frequency == (short)frequency)
            {
                return i;
            }
        }
        return -1;
    }


    /// <summary>
    /// Filters one 128-sample block with coefficients from the GenCoeff call at the start of the
    /// same FillWaveBuffer run, writing rounded results into outData at offset.
    /// </summary>
    private void DoFIR(short[] inData, short[] outData, int offset)
    {

        GCHandle pinnedInBuffer = GCHandle.Alloc(_InBuffer, GCHandleType.Pinned);
        IntPtr pInBuffer = pinnedInBuffer.AddrOfPinnedObject();
        GCHandle pinnedOutBuffer = GCHandle.Alloc(_OutBuffer, GCHandleType.Pinned);
        IntPtr pOutBuffer = pinnedOutBuffer.AddrOfPinnedObject();

        SfSound.GetInputBuffer(pInBuffer);
        SfSound.GetOutputBuffer(pOutBuffer);

        // This overwrites the design values GenCoeff left in _InBuffer.
        for (int i = 0; i < NUMSAMPLE; i++)
            _InBuffer[i] = inData[i];

        SfSound.fir((short)NUMSAMPLE, (short)NUMSAMPLE);

        for (int j = 0; j < NUMSAMPLE; j++)
            outData[offset + j] = (short)Math.Round(_OutBuffer[j]);

        if (pinnedInBuffer.IsAllocated)
            pinnedInBuffer.Free();
        if (pinnedOutBuffer.IsAllocated)
            pinnedOutBuffer.Free();
    }

    /// <summary>
    /// Clears the running magnitude sums and the count GetSpectrum divides by.
    /// </summary>
    private void InitFFT()
    {
        _AveCounter = 0;
        for (int i = 0; i < NUMSAMPLE; i++)
        {
            _MagSum[i] = (float)0;
        }
    }

    /// <summary>
    /// Runs the native FFT on the 128 samples at the play position and adds a dB point per bin 1 to
    /// 63 to magCurve (this block) and aveCurve (mean since Play). Returns NUMSAMPLE &gt;&gt; 1 =
    /// 64 after a block is analysed, otherwise 0, e.g. with no device or fewer than 128 samples
    /// left.
    /// </summary>
    public int GetSpectrum(CyveZo.XPlatform.Curves.AudiogramCurve magCurve, CyveZo.XPlatform.Curves.AudiogramCurve aveCurve)
    {
        int numPoints = 0;
        if (_HWaveOut != IntPtr.Zero)
        {


            GCHandle pinnedInBuffer = GCHandle.Alloc(_InBuffer, GCHandleType.Pinned);
            IntPtr pInBuffer = pinnedInBuffer.AddrOfPinnedObject();
            GCHandle pinnedOutBuffer = GCHandle.Alloc(_OutBuffer, GCHandleType.Pinned);
            IntPtr pOutBuffer = pinnedOutBuffer.AddrOfPinnedObject();

            SfSound.GetInputBuffer(pInBuffer);
            SfSound.GetOutputBuffer(pOutBuffer);

            // get the current offset
            WinMM.MMTIME mmtime = new WinMM.MMTIME();
            mmtime.wType = WinMM.TIME_BYTES;
            WinMM.waveOutGetPosition(_HWaveOut, ref mmtime, Marshal.SizeOf(mmtime));

            // Byte position / 2 gives the sample index into _WaveBuffer.
            int offset = (int)mmtime.cb / 2;

            // make sure end point is in within the buffer
            if (_WaveBuffer != null && (offset + NUMSAMPLE) <= _WaveBuffer.Length)
            {

                _AveCounter += 1;

                // get input data
                for (int i = 0; i < NUMSAMPLE; i++)
                    _InBuffer[i] = _WaveBuffer[i + offset];

                // do the FFT
                SfSound.fft_float((ushort)NUMSAMPLE, 0);

                // fill the graph (only the first 64 of the 128 points are real)

                for (int i = 1; i < NUMSAMPLE >> 1; i++)
                {

                    // Magnitudes convert as 20 × log10, e.g. 1000 → 60 dB; values between 0 and 1
                    // give negative dB, clamped to 0, and values ≤ 0 stay unconverted.
                    float sum = _OutBuffer[i];
                    _MagSum[i] += sum;
                    float ave = _MagSum[i] / _AveCounter;
                    if (sum > 0)
                    {
                        sum = (float)(20 * Math.Log10(sum));
                        if (sum < 0)
                            sum = 0;
                    }
                    if (ave > 0)
                    {
                        ave = (float)(20 * Math.Log10(ave));
                        if (ave < 0)
                            ave = 0;
                    }
                    // Bin frequency is i / 128 × sample rate, e.g. bin 1 at 44100 Hz → 344.5 Hz,
                    // stored as 344 after the short cast.
                    float hert = (float)i / NUMSAMPLE * _Format.nSamplesPerSec;

                    magCurve.AddPoint(new CyveZo.XPlatform.Curves.AudiogramPoint((short)hert, sum));
                    aveCurve.AddPoint(new CyveZo.XPlatform.Curves.AudiogramPoint((short)hert, ave));

                }
                numPoints = NUMSAMPLE >> 1;
            }

            if (pinnedInBuffer.IsAllocated)
                pinnedInBuffer.Free();
            if (pinnedOutBuffer.IsAllocated)
                pinnedOutBuffer.Free();
        }
        return numPoints;
    }


    /// <summary>
    /// Normal plays samples unfiltered; any other value makes FillWaveBuffer filter them.
    /// </summary>
    public enum Modes 
    {
        Normal,
        SimulatedRight,
        SimulatedLeft,
        Callano
    };

    /// <summary>
    /// Opened, Closed and Done come from device callbacks; Play, Pause and ReStart set Playing and
    /// Paused.
    /// </summary>
    public enum States : int
    {
        Opened = 0,
        Playing = 1,
        Paused = 2,
        Done = 3,
        Closed = 4
    };

    /// <summary>
    /// Block size for reading, filtering and the FFT, and the length of the three float work
    /// buffers.
    /// </summary>
    public const int NUMSAMPLE = 128;
    private Modes _Mode;
    private States _State;
    private string _WaveFile;
    private WaveStreamReader _Reader;
    private WinMM.WAVEFORMATEX _Format;
    private IntPtr _HWaveOut;
    private WinMM.WAVEHDR _WaveHeader;
    private short[] _WaveBuffer;
    private float[] _InBuffer;
    private float[] _OutBuffer;
    private float[] _MagSum;
    private short _AveCounter;
    private bool _Disposed;

    public event PropertyChangedEventHandler PropertyChanged;
    public void OnPropertyChanged(string propertyName)
    {
        if (PropertyChanged != null)
        {
            PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }
    }

    public static HLSimPlayer Instance { get { return _Instance; } }
}
