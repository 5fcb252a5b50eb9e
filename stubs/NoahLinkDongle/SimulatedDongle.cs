// Stand-in for the NoahLink Wireless USB dongle, which can't be had here: a device the stack
// reads and writes like the real one. Its controller answers every HCI command with a Command
// Complete (success, with the return parameters of the commands the stack asks at start-up),
// answers the dongle's own flash read command and the radio's flash erase, write and read
// vendor HCI commands on a flash image, answers its version queries, and reports the advertising a
// test feeds it as LE Advertising Report events. A connection it makes leads to one peripheral whose
// attribute table (filled by the test) it serves over ATT: discovery, read, write and notification.
// The peripheral pairs as an SMP responder (legacy pairing, Just Works): it answers the pairing
// request, confirm and random, accepts encryption only with the short term key both sides derive,
// then distributes its own long term key, EDIV and Rand.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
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
        private const byte HciAclDataPacket = 0x02;
        private const byte CommandStatusEvent = 0x0F;
        private const ushort LeCreateConnectionCommand = 0x200D;
        private const ushort DisconnectCommand = 0x0406;
        private const ushort ReadRemoteVersionCommand = 0x041D;
        private const ushort ConnectionHandle = 0x0040;
        private static readonly TimeSpan ConnectionEvent = TimeSpan.FromMilliseconds(10);
        private const ushort AttChannel = 0x0004;
        private const ushort SmpChannel = 0x0006;
        private const ushort LeStartEncryptionCommand = 0x2019;
        private const ushort PrimaryServiceType = 0x2800;
        private const ushort CharacteristicType = 0x2803;
        private const ushort CccdType = 0x2902;

        private readonly List<Attribute> _attributes = new List<Attribute>();

        // The pairing exchange as the peripheral sees it, all arrays least significant byte first.
        private byte[] _pairingRequest;
        private byte[] _pairingResponse;
        private byte[] _peerRandom;
        private byte[] _shortTermKey;
        private byte _initiatorAddressType;
        private byte _responderAddressType;
        private byte[] _responderAddress = new byte[6];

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
            else if (data.Length >= 9 && data[0] == HciAclDataPacket)
            {
                // Number Of Completed Packets: the packet went out before the peer answers it
                Send(HciEventPacket, 0x13, new byte[] { 1, (byte)ConnectionHandle, ConnectionHandle >> 8, 1, 0 });
                if (BitConverter.ToUInt16(data, 7) == SmpChannel)
                {
                    AnswerSmpCommand(data.Skip(9).ToArray());
                }
                else
                {
                    AnswerAttRequest(data.Skip(9).ToArray());
                }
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
            if (opcode == LeCreateConnectionCommand || opcode == DisconnectCommand || opcode == ReadRemoteVersionCommand || opcode == LeStartEncryptionCommand)
            {
                Send(HciEventPacket, CommandStatusEvent, new byte[] { 0, 1, (byte)opcode, (byte)(opcode >> 8) });
                AnswerConnectionCommand(opcode, command);
                return;
            }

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

        /// <summary>
        /// Adds a primary service to the peripheral's attribute table; returns its handle.
        /// </summary>
        public ushort AddService(ushort uuid) => AddAttribute(PrimaryServiceType, BitConverter.GetBytes(uuid));

        /// <summary>
        /// Adds a characteristic (declaration, value and, when it can notify, its CCCD) to the
        /// last service; returns the value handle.
        /// </summary>
        public ushort AddCharacteristic(ushort uuid, byte properties, byte[] value)
        {
            var valueHandle = (ushort)(_attributes.Count + 2);
            AddAttribute(CharacteristicType, new[] { properties, (byte)valueHandle, (byte)(valueHandle >> 8), (byte)uuid, (byte)(uuid >> 8) });
            AddAttribute(uuid, value);
            if ((properties & 0x10) != 0) AddAttribute(CccdType, new byte[2]);
            return valueHandle;
        }

        /// <summary>
        /// The current value of an attribute of the peripheral.
        /// </summary>
        public byte[] GetValue(ushort handle) => _attributes[handle - 1].Value;

        /// <summary>
        /// Notifies a new value, as the peripheral does when its CCCD enables notifications.
        /// </summary>
        public bool Notify(ushort valueHandle, byte[] value)
        {
            _attributes[valueHandle - 1].Value = value;
            var cccd = _attributes.ElementAtOrDefault(valueHandle);
            if (cccd == null || cccd.Type != CccdType || (cccd.Value[0] & 1) == 0) return false;

            SendAtt(new byte[] { 0x1B, (byte)valueHandle, (byte)(valueHandle >> 8) }.Concat(value).ToArray());
            return true;
        }

        private ushort AddAttribute(ushort type, byte[] value)
        {
            _attributes.Add(new Attribute { Type = type, Value = value });
            return (ushort)_attributes.Count;
        }

        private void AnswerConnectionCommand(ushort opcode, byte[] command)
        {
            var handle = new[] { (byte)ConnectionHandle, (byte)(ConnectionHandle >> 8) };
            switch (opcode)
            {
                case LeCreateConnectionCommand: // LE Connection Complete: master, the peer asked for, its interval, latency and timeout
                    _responderAddressType = command[5];
                    _responderAddress = command.Skip(6).Take(6).ToArray();
                    _initiatorAddressType = command[12];
                    var complete = new List<byte> { 0x01, 0 };
                    complete.AddRange(handle);
                    complete.Add(0);
                    complete.AddRange(command.Skip(5).Take(7));
                    complete.AddRange(command.Skip(15).Take(2));
                    complete.AddRange(command.Skip(17).Take(4));
                    complete.Add(0);
                    Send(HciEventPacket, LeMetaEvent, complete.ToArray());
                    break;
                case ReadRemoteVersionCommand: // Bluetooth 5.0
                    Send(HciEventPacket, 0x0C, new byte[] { 0, handle[0], handle[1], 0x09, 0xFF, 0xFF, 0, 0 });
                    break;
                case LeStartEncryptionCommand: // handle, Rand, EDIV, LTK: the link encrypts only with the key the peer holds
                    var keyMatches = _shortTermKey != null && command.Skip(12).Take(16).SequenceEqual(_shortTermKey);
                    Send(HciEventPacket, 0x08, new byte[] { keyMatches ? (byte)0 : (byte)0x06, handle[0], handle[1], keyMatches ? (byte)1 : (byte)0 });
                    if (keyMatches)
                    {
                        DistributeKeys();
                    }
                    break;
                case DisconnectCommand:
                    Send(HciEventPacket, 0x05, new byte[] { 0, handle[0], handle[1], 0x16 });
                    break;
            }
        }

        /// <summary>
        /// Answers one ATT request of the host from the attribute table; 0x0A is Attribute Not
        /// Found.
        /// </summary>
        private void AnswerAttRequest(byte[] pdu)
        {
            if (pdu.Length == 0) return;

            var opcode = pdu[0];
            var start = pdu.Length >= 5 ? BitConverter.ToUInt16(pdu, 1) : (ushort)0;
            var end = pdu.Length >= 5 ? Math.Min(BitConverter.ToUInt16(pdu, 3), (ushort)_attributes.Count) : (ushort)0;
            switch (opcode)
            {
                case 0x02: // Exchange MTU
                    SendAtt(new byte[] { 0x03, 23, 0 });
                    return;
                case 0x04: // Find Information: 16-bit uuids
                {
                    var found = Enumerable.Range(start, Math.Max(0, end - start + 1)).ToList();
                    if (found.Count == 0) break;
                    var answer = new List<byte> { 0x05, 0x01 };
                    foreach (var h in found) answer.AddRange(new[] { (byte)h, (byte)(h >> 8), (byte)_attributes[h - 1].Type, (byte)(_attributes[h - 1].Type >> 8) });
                    SendAtt(answer.ToArray());
                    return;
                }
                case 0x08: // Read By Type: the first run of equal-length values
                {
                    var type = BitConverter.ToUInt16(pdu, 5);
                    var found = Enumerable.Range(start, Math.Max(0, end - start + 1)).Where(h => _attributes[h - 1].Type == type).ToList();
                    if (found.Count == 0) break;
                    var length = _attributes[found[0] - 1].Value.Length;
                    var answer = new List<byte> { 0x09, (byte)(length + 2) };
                    foreach (var h in found.TakeWhile(h => _attributes[h - 1].Value.Length == length))
                        answer.AddRange(new[] { (byte)h, (byte)(h >> 8) }.Concat(_attributes[h - 1].Value));
                    SendAtt(answer.ToArray());
                    return;
                }
                case 0x10: // Read By Group Type: primary services with their end handles
                {
                    var found = Enumerable.Range(start, Math.Max(0, end - start + 1)).Where(h => _attributes[h - 1].Type == PrimaryServiceType).ToList();
                    if (found.Count == 0) break;
                    var answer = new List<byte> { 0x11, 6 };
                    foreach (var h in found)
                    {
                        var next = _attributes.FindIndex(h, a => a.Type == PrimaryServiceType);
                        var groupEnd = next < 0 ? _attributes.Count : next;
                        answer.AddRange(new[] { (byte)h, (byte)(h >> 8), (byte)groupEnd, (byte)(groupEnd >> 8) }.Concat(_attributes[h - 1].Value));
                    }
                    SendAtt(answer.ToArray());
                    return;
                }
                case 0x0A: // Read
                {
                    var h = BitConverter.ToUInt16(pdu, 1);
                    if (h < 1 || h > _attributes.Count) break;
                    SendAtt(new byte[] { 0x0B }.Concat(_attributes[h - 1].Value).ToArray());
                    return;
                }
                case 0x12: // Write Request
                case 0x52: // Write Command
                {
                    var h = BitConverter.ToUInt16(pdu, 1);
                    if (h < 1 || h > _attributes.Count) break;
                    _attributes[h - 1].Value = pdu.Skip(3).ToArray();
                    if (opcode == 0x12) SendAtt(new byte[] { 0x13 });
                    return;
                }
                default:
                    return;
            }

            SendAtt(new byte[] { 0x01, opcode, (byte)start, (byte)(start >> 8), 0x0A });
        }

        /// <summary>
        /// The long term key, EDIV and Rand the peripheral distributed after its last pairing.
        /// </summary>
        public byte[] DistributedLtk { get; private set; }

        public ushort DistributedEdiv { get; private set; }

        public byte[] DistributedRand { get; private set; }

        /// <summary>
        /// Answers the host's SMP commands as a responder without input or output (Just Works,
        /// so the temporary key is zero); it distributes its encryption key only.
        /// </summary>
        private void AnswerSmpCommand(byte[] pdu)
        {
            if (pdu.Length == 0) return;

            switch (pdu[0])
            {
                case 0x01: // Pairing Request
                    _pairingRequest = pdu.Take(7).ToArray();
                    _pairingResponse = new byte[] { 0x02, 0x03, 0x00, 0x01, 0x10, 0x00, (byte)(pdu[6] & 0x01) };
                    SendL2Cap(SmpChannel, _pairingResponse);
                    break;
                case 0x03: // Pairing Confirm: answered with the peripheral's own confirm value
                    _peerRandom = RandomNumberGenerator.GetBytes(16);
                    SendL2Cap(SmpChannel, new byte[] { 0x03 }.Concat(ConfirmValue(_peerRandom)).ToArray());
                    break;
                case 0x04: // Pairing Random: the short term key is s1(TK, Srand, Mrand), Mrand in the low half
                    var hostRandom = pdu.Skip(1).Take(16).ToArray();
                    _shortTermKey = Encrypt(new byte[16], hostRandom.Take(8).Concat(_peerRandom.Take(8)).ToArray());
                    SendL2Cap(SmpChannel, new byte[] { 0x04 }.Concat(_peerRandom).ToArray());
                    break;
            }
        }

        /// <summary>
        /// c1(TK, r, preq, pres, iat, ia, rat, ra) of the Bluetooth specification; the initiator is
        /// the dongle at its public address.
        /// </summary>
        private byte[] ConfirmValue(byte[] random)
        {
            var p1 = new[] { _initiatorAddressType, _responderAddressType }.Concat(_pairingRequest).Concat(_pairingResponse).ToArray();
            var p2 = _responderAddress.Concat(Address).Concat(new byte[4]).ToArray();
            var first = Encrypt(new byte[16], random.Select((b, i) => (byte)(b ^ p1[i])).ToArray());
            return Encrypt(new byte[16], first.Select((b, i) => (byte)(b ^ p2[i])).ToArray());
        }

        /// <summary>
        /// The security function e: AES-128 of one block, key and block least significant byte first.
        /// </summary>
        private static byte[] Encrypt(byte[] key, byte[] block)
        {
            using (var aes = Aes.Create())
            {
                aes.Key = key.Reverse().ToArray();
                return aes.EncryptEcb(block.Reverse().ToArray(), PaddingMode.None).Reverse().ToArray();
            }
        }

        private void DistributeKeys()
        {
            if (_pairingResponse == null || (_pairingResponse[6] & 0x01) == 0) return;

            DistributedLtk = RandomNumberGenerator.GetBytes(16);
            DistributedRand = RandomNumberGenerator.GetBytes(8);
            DistributedEdiv = BitConverter.ToUInt16(RandomNumberGenerator.GetBytes(2), 0);
            SendL2Cap(SmpChannel, new byte[] { 0x06 }.Concat(DistributedLtk).ToArray());
            SendL2Cap(SmpChannel, new byte[] { 0x07 }.Concat(BitConverter.GetBytes(DistributedEdiv)).Concat(DistributedRand).ToArray());
        }

        private void SendAtt(byte[] pdu) => SendL2Cap(AttChannel, pdu);

        private void SendL2Cap(ushort channel, byte[] pdu)
        {
            var packet = new List<byte> { HciAclDataPacket, (byte)ConnectionHandle, (byte)(0x20 | (ConnectionHandle >> 8)) };
            packet.AddRange(BitConverter.GetBytes((ushort)(pdu.Length + 4)));
            packet.AddRange(BitConverter.GetBytes((ushort)pdu.Length));
            packet.AddRange(BitConverter.GetBytes(channel));
            packet.AddRange(pdu);
            // The peer's answer comes over the air one connection event later, after the host has
            // seen its request leave.
            Task.Delay(ConnectionEvent).ContinueWith(_ => { lock (_lock) packet.ForEach(_toHost.Enqueue); });
        }

        private sealed class Attribute
        {
            public ushort Type;
            public byte[] Value;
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
