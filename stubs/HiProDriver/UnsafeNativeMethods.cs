// Stand-in for the HiPro programmer's native driver API, which the HiPro service calls through
// UnsafeNativeMethods. No box is behind it: each channel (left, right) holds one I2C instrument
// per slave address that keeps the bytes written to it and gives them back, in order, when read.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;

namespace CyveZo.Ratatosk.Windows
{
    public enum HIPROCHANNEL : byte
    {
        NONE = 0,
        BOTH_LEFT_ONLY = 1,
        BOTH_RIGHT_ONLY = 2
    }

    public enum HIPROANSWER : byte
    {
        COMMAND_OK = 0,
        NO_HEARING_INSTRUMENT = 1,
        INPUT_ERROR = 2,
        OUTPUT_ERROR = 3,
        UNKNOWN_KOMANDO = 255
    }

    public enum HIPROACKNOWLEDGE : byte
    {
        AK1_OUT_AK2_IN = 0
    }

    public static partial class UnsafeNativeMethods
    {
        private static readonly object Sync = new object();
        private static readonly Dictionary<(HIPROCHANNEL, byte), Queue<byte>> Instruments = new Dictionary<(HIPROCHANNEL, byte), Queue<byte>>();
        private static int? _loginHandle;
        private static bool _comPortLocked;
        private static HIPROCHANNEL _selected;
        private static byte _slaveAddress;
        private static byte[] _output = new byte[0];
        private static byte[] _input = new byte[0];

        /// <summary>
        /// A block of unmanaged memory that carries the bytes to and from the box.
        /// </summary>
        public sealed class BITSTREAM : IDisposable
        {
            public BITSTREAM(int count)
            {
                Count = count;
                DataBlock = Marshal.AllocHGlobal(Math.Max(count, 1));
            }

            public int Count { get; }

            public IntPtr DataBlock { get; private set; }

            public void Copy(byte[] array, int arrayOffset, int count, int offset)
            {
                Marshal.Copy(array, arrayOffset, DataBlock + offset, count);
            }

            public void Dispose()
            {
                if (DataBlock != IntPtr.Zero)
                {
                    Marshal.FreeHGlobal(DataBlock);
                    DataBlock = IntPtr.Zero;
                }
            }
        }

        public static bool Login(int handle)
        {
            lock (Sync)
            {
                _loginHandle = handle;
                return true;
            }
        }

        public static bool LoggedIn(int handle)
        {
            lock (Sync)
            {
                return _loginHandle == handle;
            }
        }

        public static bool Logout()
        {
            lock (Sync)
            {
                _loginHandle = null;
                _selected = HIPROCHANNEL.NONE;
                return true;
            }
        }

        public static bool LockComPort()
        {
            lock (Sync)
            {
                _comPortLocked = true;
                return true;
            }
        }

        public static bool UnLockComPort()
        {
            lock (Sync)
            {
                _comPortLocked = false;
                return true;
            }
        }

        public static bool SetComSettings(string settings, bool save) => IsLoggedIn();

        public static bool SetHIInterfaceToDefault() => IsLoggedIn();

        public static bool SetEnable50mAbat(bool enable) => IsLoggedIn();

        public static bool SetEnableIO(bool enable) => IsLoggedIn();

        public static bool SetInitialTimeout(ushort timeoutInMs) => IsLoggedIn();

        public static bool SetOutputVoltage(byte voltage) => IsLoggedIn();

        public static bool SetInputThresholdVoltage(byte offset) => IsLoggedIn();

        public static bool SetOutput3Specification(byte pin, byte spec, byte level) => IsLoggedIn();

        public static bool SetOutput4Specification(byte pin, byte spec, byte level) => IsLoggedIn();

        public static bool SetOutputDataLines(byte lines) => IsLoggedIn();

        public static bool SetHighSpeedTimingSpec(ushort setting, bool useDefault) => IsLoggedIn();

        /// <summary>
        /// The box is a HiPro 2, which takes the high speed settings.
        /// </summary>
        public static bool GetDeviceType(ref bool isHiPro2)
        {
            isHiPro2 = true;
            return IsLoggedIn();
        }

        public static bool SetSelectedHI(HIPROCHANNEL channel)
        {
            lock (Sync)
            {
                if (_loginHandle == null)
                {
                    return false;
                }
                _selected = channel;
                return true;
            }
        }

        /// <summary>
        /// The acknowledge byte is the slave address shifted left by one.
        /// </summary>
        public static bool SetIICComSpec(byte writeBitLimit, byte readBitLimit, HIPROACKNOWLEDGE acknowledge, byte writeToAcknowledge)
        {
            lock (Sync)
            {
                _slaveAddress = (byte)(writeToAcknowledge >> 1);
                return _loginHandle != null;
            }
        }

        public static bool SetPin4DataOutputBitStreamDiv1(BITSTREAM bitstream)
        {
            lock (Sync)
            {
                _output = new byte[bitstream.Count];
                Marshal.Copy(bitstream.DataBlock, _output, 0, bitstream.Count);
                return _loginHandle != null;
            }
        }

        /// <summary>
        /// Writes count bytes of the output bit stream, from the given bit, to the selected
        /// instrument.
        /// </summary>
        public static bool StartIICWrite(ushort offsetInBits, ushort count, ref HIPROANSWER answer)
        {
            lock (Sync)
            {
                if (_loginHandle == null || _selected == HIPROCHANNEL.NONE)
                {
                    answer = HIPROANSWER.NO_HEARING_INSTRUMENT;
                    return false;
                }
                var instrument = GetInstrument();
                foreach (var b in _output.Skip(offsetInBits / 8).Take(count))
                {
                    instrument.Enqueue(b);
                }
                answer = HIPROANSWER.COMMAND_OK;
                return true;
            }
        }

        /// <summary>
        /// Reads count bytes from the selected instrument; an instrument with nothing left to give
        /// answers zeros.
        /// </summary>
        public static bool StartIICRead(ushort count, ref HIPROANSWER answer)
        {
            lock (Sync)
            {
                if (_loginHandle == null || _selected == HIPROCHANNEL.NONE)
                {
                    answer = HIPROANSWER.NO_HEARING_INSTRUMENT;
                    return false;
                }
                var instrument = GetInstrument();
                _input = new byte[count];
                for (var i = 0; i < count && instrument.Count > 0; i++)
                {
                    _input[i] = instrument.Dequeue();
                }
                answer = HIPROANSWER.COMMAND_OK;
                return true;
            }
        }

        public static bool GetInputData(BITSTREAM bitstream)
        {
            lock (Sync)
            {
                Marshal.Copy(_input, 0, bitstream.DataBlock, Math.Min(_input.Length, bitstream.Count));
                return _loginHandle != null;
            }
        }

        private static bool IsLoggedIn()
        {
            lock (Sync)
            {
                return _loginHandle != null;
            }
        }

        private static Queue<byte> GetInstrument()
        {
            if (!Instruments.TryGetValue((_selected, _slaveAddress), out var instrument))
            {
                instrument = new Queue<byte>();
                Instruments.Add((_selected, _slaveAddress), instrument);
            }
            return instrument;
        }
    }

    /// <summary>
    /// Stand-in for kernel32's INI reading: reads "key=value" from a [section] of the file.
    /// </summary>
    public static class SafeNativeMethods
    {
        public static uint GetPrivateProfileString(string section, string key, string defaultValue, StringBuilder returnedString, uint size, string fileName)
        {
            var value = defaultValue ?? string.Empty;
            if (File.Exists(fileName))
            {
                var inSection = false;
                foreach (var line in File.ReadAllLines(fileName).Select(l => l.Trim()))
                {
                    if (line.StartsWith("[", StringComparison.Ordinal))
                    {
                        inSection = string.Equals(line.Trim('[', ']'), section, StringComparison.OrdinalIgnoreCase);
                    }
                    else if (inSection && line.Split('=')[0].Trim().Equals(key, StringComparison.OrdinalIgnoreCase))
                    {
                        value = line.Substring(line.IndexOf('=') + 1).Trim();
                        break;
                    }
                }
            }
            if (value.Length >= size)
            {
                value = value.Substring(0, (int)size - 1);
            }
            returnedString.Clear().Append(value);
            return (uint)value.Length;
        }
    }
}
