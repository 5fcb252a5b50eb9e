// Stand-in for the NoahLink Wireless USB dongle, which can't be had here: a device the stack
// reads and writes like the real one. Its controller answers every HCI command with a Command
// Complete (success, with the return parameters of the commands the stack asks at start-up),
// answers the dongle's own flash read command and the radio's flash erase, write and read
// vendor HCI commands on a flash image, answers its version queries, and reports the advertising a
// test feeds it as LE Advertising Report events.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using CyveZo.Nibelung.Core;
using CyveZo.Nibelung.Core.Device;

namespace NoahLinkDongle
{
    public class SimulatedDongle : IDevice
    {
        private const byte HciCommandPacket = 0x01;
        private const byte HciEventPacket = 0x04;
        private const byte CommandCompleteEvent = 0x0E;
        private const byte LeMetaEvent = 0x3E;
        private const byte LeAdvertisingReportSubEvent = 0x02;
        private const byte FlashReadCommand = 0xA0;
        private const byte SoftResetCommand = 0x70;
        private const byte RebootCommand = 0xF5;
        private const byte NrfVersionCommand = 0xC3;
        private const byte HardwareVersionCommand = 0xFE;
        private const byte FirmwareVersionCommand = 0xFF;
        private const byte Ack = 0x01;

        // The dongle's vendor HCI commands for its radio's flash (opcode group 0xFE).
        private const ushort NrfWriteCommand = 0xFE05;
        private const ushort NrfReadCommand = 0xFE07;
        private const ushort NrfErasePagesCommand = 0xFE09;

        // Firmware 2.20 of a BLE dongle, named as the stack expects ("AirLink2", zero-terminated in 10 bytes).
        private static readonly byte[] FirmwareVersion = { 2, 20 };
        private const string FirmwareName = "AirLink2";

        private readonly object _lock = new object();
        private readonly Queue<byte> _toHost = new Queue<byte>();
        private readonly List<byte[]> _written = new List<byte[]>();

        public SimulatedDongle(byte[] address, byte[] flash)
        {
            Address = address ?? throw new ArgumentNullException(nameof(address));
            Flash = flash ?? throw new ArgumentNullException(nameof(flash));
        }

        /// <summary>
        /// The controller's public address, least significant byte first.
        /// </summary>
        public byte[] Address { get; }

        public byte[] Flash { get; }

        /// <summary>
        /// Every packet the host wrote, in order.
        /// </summary>
        public IReadOnlyList<byte[]> Written
        {
            get { lock (_lock) return _written.ToArray(); }
        }

        public string DevicePath => @"\\?\usb#vid_16f0&pid_simulated";

        public bool IsInitialized { get; private set; }

        public bool WasRebooted { get; set; }

        public bool IsAttached { get; private set; }

        /// <summary>
        /// Reports an advertising device: event type, address type, address (least significant
        /// byte first), its advertising data and RSSI.
        /// </summary>
        public void ReportAdvertising(byte eventType, byte addressType, byte[] address, byte[] data, sbyte rssi)
        {
            var report = new List<byte> { LeAdvertisingReportSubEvent, 1, eventType, addressType };
            report.AddRange(address);
            report.Add((byte)data.Length);
            report.AddRange(data);
            report.Add((byte)rssi);
            Send(HciEventPacket, LeMetaEvent, report.ToArray());
        }

        public IDevice Initialize()
        {
            IsInitialized = true;
            return this;
        }

        public void Close()
        {
            IsInitialized = false;
        }

        public void FlushIncoming()
        {
            lock (_lock) _toHost.Clear();
        }

        /// <summary>
        /// The next bytes for the host, at most bytesToRead; empty when there are none.
        /// </summary>
        public byte[] Read(int bytesToRead)
        {
            lock (_lock)
            {
                var count = Math.Min(bytesToRead, _toHost.Count);
                return Enumerable.Range(0, count).Select(_ => _toHost.Dequeue()).ToArray();
            }
        }

        public Task<AsyncReadResult> ReadAsync(int bytesToRead) => Task.FromResult(new AsyncReadResult(Read(bytesToRead)));

        public void ResetReadBuffer()
        {
        }

        public void Write(params byte[] data)
        {
            if (data == null) throw new ArgumentNullException(nameof(data));

            lock (_lock) _written.Add(data.ToArray());

            if (data.Length >= 4 && data[0] == HciCommandPacket)
            {
                AnswerHciCommand((ushort)(data[1] | (data[2] << 8)), data.Skip(4).ToArray());
            }
            else if (data.Length >= 5 && data[0] == FlashReadCommand)
            {
                var address = (data[2] << 8) | data[3];
                var length = data[4];
                var answer = new List<byte> { FlashReadCommand, Ack, length };
                answer.AddRange(Flash.Skip(address).Take(length));
                lock (_lock) answer.ForEach(_toHost.Enqueue);
            }
            else if (data.Length >= 1)
            {
                AnswerDongleCommand(data[0]);
            }
        }

        /// <summary>
        /// The dongle's own commands: reboots are acknowledged; the version queries answer
        /// opcode, ACK, length and the values.
        /// </summary>
        private void AnswerDongleCommand(byte opcode)
        {
            var answer = new List<byte> { opcode, Ack };
            switch (opcode)
            {
                case SoftResetCommand:
                case RebootCommand:
                    break;
                case FirmwareVersionCommand:
                    answer.Add(0x0A);
                    answer.AddRange(FirmwareVersion);
                    answer.AddRange(System.Text.Encoding.ASCII.GetBytes(FirmwareName.PadRight(10, '\0')));
                    break;
                case NrfVersionCommand:
                    answer.Add(2);
                    answer.AddRange(FirmwareVersion);
                    break;
                case HardwareVersionCommand:
                    answer.AddRange(new byte[] { 1, 2 });
                    break;
                default:
                    return;
            }

            lock (_lock) answer.ForEach(_toHost.Enqueue);
        }

        public Task WriteAsync(params byte[] data)
        {
            Write(data);
            return Task.CompletedTask;
        }

        public TimeSpan SetReadTimeout(TimeSpan timeout) => timeout;

        public TimeSpan SetWriteTimeout(TimeSpan timeout) => timeout;

        public void Attach(string owner) => IsAttached = true;

        public void Detach(string owner) => IsAttached = false;

        public void Dispose() => Close();

        private void AnswerHciCommand(ushort opcode, byte[] command)
        {
            var parameters = new List<byte> { 1, (byte)opcode, (byte)(opcode >> 8), 0 };
            switch (opcode)
            {
                case NrfErasePagesCommand: // address, length: the bytes become 0xFF
                {
                    var address = BitConverter.ToInt32(command, 0);
                    var length = BitConverter.ToInt32(command, 4);
                    for (var i = address; i < address + length && i < Flash.Length; i++) Flash[i] = 0xFF;
                    break;
                }
                case NrfWriteCommand: // address, then the bytes
                {
                    var address = BitConverter.ToInt32(command, 0);
                    Array.Copy(command, 4, Flash, address, Math.Min(command.Length - 4, Flash.Length - address));
                    break;
                }
                case NrfReadCommand: // address, length: the length, then the bytes
                {
                    var address = BitConverter.ToInt32(command, 0);
                    var length = command[4];
                    parameters.Add(length);
                    parameters.AddRange(Flash.Skip(address).Take(length));
                    break;
                }
                case 0x1001: // Read Local Version Information: HCI 5.0, LMP 5.0
                    parameters.AddRange(new byte[] { 0x09, 0x00, 0x00, 0x09, 0xFF, 0xFF, 0x00, 0x00 });
                    break;
                case 0x1002: // Read Local Supported Commands: every command
                    parameters.AddRange(Enumerable.Repeat((byte)0xFF, 64));
                    break;
                case 0x1009: // Read BD_ADDR
                    parameters.AddRange(Address);
                    break;
                case 0x2002: // LE Read Buffer Size: 251 bytes, 8 packets
                    parameters.AddRange(new byte[] { 0xFB, 0x00, 0x08 });
                    break;
                case 0x200F: // LE Read White List Size
                    parameters.Add(8);
                    break;
            }

            Send(HciEventPacket, CommandCompleteEvent, parameters.ToArray());
        }

        private void Send(byte packetType, byte eventCode, byte[] parameters)
        {
            lock (_lock)
            {
                _toHost.Enqueue(packetType);
                _toHost.Enqueue(eventCode);
                _toHost.Enqueue((byte)parameters.Length);
                foreach (var b in parameters) _toHost.Enqueue(b);
            }
        }
    }
}
