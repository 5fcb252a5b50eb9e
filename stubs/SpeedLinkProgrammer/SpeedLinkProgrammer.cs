// Stand-in for the SpeedLink programmer: its USB firmware and Windows driver, which the SpeedLink
// device class reaches through kernel32 DeviceIoControl (vendor requests, bulk pipes), and the
// instruments on its left and right I2C buses. No programmer is attached here: the one simulated is
// described by the settings file that SPEEDLINK_PROGRAMMER names (lines "key=value"):
//   DevicePath  the device path it answers to (the path SETUPAPI_DEVICE_INTERFACES lists for it)
//   Left, Right the memory image of the instrument on that bus (a file, relative to the settings
//               file); a bus without one has no instrument and acknowledges nothing
//   Traffic     a file each I2C transfer is appended to, one line each
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;

namespace CyveZo.Ratatosk.Windows
{
    /// <summary>
    /// A SpeedLink programmer with its firmware running: it answers the driver's control codes and
    /// the firmware's vendor requests, and carries I2C transfers to the instruments on its buses.
    /// </summary>
    public sealed class SpeedLinkProgrammer
    {
        private const uint FileDeviceUnknown = 0x22;
        private const uint Fx2IoctlIndex = 0x800;
        private const byte Acknowledge = 0x01;
        private const byte NotAcknowledge = 0x00;
        private const string FirmwareInfo = "minicom 1.5";
        private const int NumberOfPipes = 4;

        private const byte CmdGetFirmwareInfo = 0xB0;
        private const byte CmdSend3Bytes = 0xB1;
        private const byte CmdReadNBytes = 0xB3;
        private const byte CmdI2CSpeed = 0xB5;
        private const byte CmdWriteNBytes = 0xB7;
        private const byte CmdSetPins = 0xB9;
        private const byte CmdForceSuspend = 0xBB;
        private const byte CmdSynchronize = 0xC0;

        private static readonly Dictionary<IntPtr, SpeedLinkProgrammer> OpenHandles = new Dictionary<IntPtr, SpeedLinkProgrammer>();

        private readonly SimulatedInstrument[] instruments;
        private readonly string trafficFile;
        private readonly Queue<byte>[] pipes = Enumerable.Range(0, NumberOfPipes).Select(i => new Queue<byte>()).ToArray();
        private bool powered;

        private SpeedLinkProgrammer(IReadOnlyDictionary<string, string> settings, string folder)
        {
            SimulatedInstrument Instrument(string side) =>
                settings.TryGetValue(side, out var image) && image.Length > 0 ? new SimulatedInstrument(Path.Combine(folder, image)) : null;

            instruments = new[] { Instrument("Left"), Instrument("Right") };
            trafficFile = settings.TryGetValue("Traffic", out var traffic) && traffic.Length > 0 ? Path.Combine(folder, traffic) : null;
        }

        /// <summary>
        /// The programmer at the device path, if the settings file describes one there.
        /// </summary>
        public static SpeedLinkProgrammer Find(string devicePath)
        {
            var settingsFile = Environment.GetEnvironmentVariable("SPEEDLINK_PROGRAMMER");
            if (string.IsNullOrEmpty(settingsFile) || !File.Exists(settingsFile))
            {
                return null;
            }

            var settings = File.ReadAllLines(settingsFile)
                .Select(line => line.Split(new[] { '=' }, 2))
                .Where(pair => pair.Length == 2 && !pair[0].TrimStart().StartsWith("#", StringComparison.Ordinal))
                .ToDictionary(pair => pair[0].Trim(), pair => pair[1].Trim(), StringComparer.OrdinalIgnoreCase);

            return settings.TryGetValue("DevicePath", out var path) && string.Equals(path, devicePath, StringComparison.OrdinalIgnoreCase)
                ? new SpeedLinkProgrammer(settings, Path.GetDirectoryName(Path.GetFullPath(settingsFile)))
                : null;
        }

        /// <summary>
        /// Binds the programmer to an open handle, as the driver does on CreateFile.
        /// </summary>
        public void Attach(IntPtr handle)
        {
            lock (OpenHandles)
            {
                OpenHandles[handle] = this;
            }
        }

        /// <summary>
        /// The driver's DeviceIoControl for a handle of a programmer; false for any other handle.
        /// </summary>
        public static bool TryDeviceIoControl(IntPtr handle, uint ioControlCode, IntPtr inBuffer, uint inBufferSize, IntPtr outBuffer, uint outBufferSize, out uint bytesReturned, out bool result)
        {
            SpeedLinkProgrammer programmer;
            lock (OpenHandles)
            {
                OpenHandles.TryGetValue(handle, out programmer);
            }

            bytesReturned = 0;
            result = false;
            if (programmer == null)
            {
                return false;
            }

            lock (programmer)
            {
                var input = new byte[inBufferSize];
                if (inBufferSize > 0)
                {
                    Marshal.Copy(inBuffer, input, 0, input.Length);
                }

                var output = programmer.Control(ioControlCode, input, outBuffer, outBufferSize);
                if (output == null)
                {
                    return true;
                }

                bytesReturned = (uint)Math.Min(output.Length, outBufferSize);
                if (bytesReturned > 0)
                {
                    Marshal.Copy(output, 0, outBuffer, (int)bytesReturned);
                }

                result = true;
                return true;
            }
        }

        private static uint ControlCode(uint function, uint method) => (FileDeviceUnknown << 16) | ((Fx2IoctlIndex + function) << 2) | method;

        /// <summary>
        /// The reply to one control code, or null when the driver refuses it.
        /// </summary>
        private byte[] Control(uint code, byte[] input, IntPtr outBuffer, uint outBufferSize)
        {
            if (code == ControlCode(9, 0))
            {
                // Pipe information: the interface information with its number of pipes at offset 16.
                var information = new byte[28];
                BitConverter.GetBytes((ushort)information.Length).CopyTo(information, 0);
                BitConverter.GetBytes((uint)NumberOfPipes).CopyTo(information, 16);
                return information;
            }

            if (code == ControlCode(20, 0) || code == ControlCode(22, 0) || code == ControlCode(2, 0) || code == ControlCode(18, 1))
            {
                // Multiple open, timeout, CPU control and RAM download need no reply.
                return new byte[0];
            }

            if (code == ControlCode(10, 0))
            {
                pipes[BitConverter.ToUInt32(input, 0) % NumberOfPipes].Clear();
                return new byte[0];
            }

            if (code == ControlCode(15, 1))
            {
                // Bulk write: the data travels in the output buffer.
                var data = new byte[outBufferSize];
                Marshal.Copy(outBuffer, data, 0, data.Length);
                foreach (var b in data)
                {
                    pipes[BitConverter.ToUInt32(input, 0) % NumberOfPipes].Enqueue(b);
                }

                return data;
            }

            if (code == ControlCode(14, 2))
            {
                var pipe = pipes[BitConverter.ToUInt32(input, 0) % NumberOfPipes];
                var data = new List<byte>();
                while (data.Count < outBufferSize && pipe.Count > 0)
                {
                    data.Add(pipe.Dequeue());
                }

                return data.ToArray();
            }

            if (code == ControlCode(19, 0))
            {
                return VendorRequest(input[0], BitConverter.ToUInt16(input, 2), BitConverter.ToUInt16(input, 4));
            }

            return null;
        }

        private byte[] VendorRequest(byte request, ushort value, ushort index)
        {
            switch (request)
            {
                case CmdGetFirmwareInfo:
                    return new[] { Acknowledge }.Concat(System.Text.Encoding.ASCII.GetBytes(FirmwareInfo)).Concat(new byte[] { 0 }).ToArray();
                case CmdSynchronize:
                    return new[] { (byte)value, (byte)(value >> 8) };
                case CmdForceSuspend:
                    powered = value != 0;
                    foreach (var instrument in instruments.Where(i => i != null))
                    {
                        instrument.SetPower(powered);
                    }

                    return new[] { Acknowledge };
            }

            if (request < CmdSend3Bytes || request > CmdSetPins + 1)
            {
                return null;
            }

            var side = (request - CmdSend3Bytes) % 2;
            var instrumentOnBus = powered ? instruments[side] : null;
            var address = (byte)value;
            switch (request - side)
            {
                case CmdSend3Bytes:
                    return new[] { Transfer(side, address, new[] { (byte)(value >> 8), (byte)index, (byte)(index >> 8) }) };
                case CmdWriteNBytes:
                {
                    var onFirstPipe = index & 0xFF;
                    var data = Take(pipes[0], Math.Min(onFirstPipe, 64)).Concat(Take(pipes[1], index >> 8)).ToList();
                    if (onFirstPipe > 64)
                    {
                        data.Add((byte)(value >> 8));
                    }

                    return new[] { Transfer(side, address, data.ToArray()) };
                }
                case CmdReadNBytes:
                {
                    var onControl = value >> 8;
                    var onSecondPipe = index & 0xFF;
                    var onThirdPipe = index >> 8;
                    var data = instrumentOnBus?.Read(address, onControl + onSecondPipe + onThirdPipe);
                    Log(side, address, "R", data);
                    if (data == null)
                    {
                        return new[] { NotAcknowledge };
                    }

                    foreach (var b in data.Skip(onControl).Take(onSecondPipe))
                    {
                        pipes[2].Enqueue(b);
                    }

                    foreach (var b in data.Skip(onControl + onSecondPipe))
                    {
                        pipes[3].Enqueue(b);
                    }

                    return new[] { Acknowledge }.Concat(data.Take(onControl)).ToArray();
                }
                default:
                    // Bus speed and pins.
                    return new[] { Acknowledge };
            }
        }

        private byte Transfer(int side, byte address, byte[] data)
        {
            var instrument = powered ? instruments[side] : null;
            Log(side, address, "W", instrument == null ? null : data);
            if (instrument == null)
            {
                return NotAcknowledge;
            }

            instrument.Write(address, data);
            return Acknowledge;
        }

        private static IEnumerable<byte> Take(Queue<byte> pipe, int count)
        {
            for (var i = 0; i < count && pipe.Count > 0; i++)
            {
                yield return pipe.Dequeue();
            }
        }

        private void Log(int side, byte address, string direction, byte[] data)
        {
            if (trafficFile != null)
            {
                var bytes = data == null ? "no acknowledge" : string.Join(" ", data.Select(b => b.ToString("X2")));
                File.AppendAllText(trafficFile, $"{(side == 0 ? "Left" : "Right")} {address:X2} {direction} {bytes}{Environment.NewLine}");
            }
        }
    }
}
