/*
 * Turns raw packet buffers into short readable names for logging. There are two families: legacy
 * packets, whose first byte is a command opcode, and HCI packets, whose first byte is the packet
 * type. The four public entry points choose a parser by that first byte, and HCI events are then
 * dispatched on their event code. Command packets and events that wrap a legacy opcode hand off to
 * MapLegacyCommandName. All lookups use static tables built once at type initialisation, and every
 * index read is guarded, so short buffers give null, "<empty>" or an "Invalid" or "Malformed" text
 * rather than throwing.
 */
using System.Collections.Generic;
using NLog;
using CyveZo.Nibelung.Communication.Base.HCI;
namespace CyveZo.Nibelung.Communication.Base
{
    /// <summary>
    /// This class is used to enable deep logging into Nibelung commands.
    /// It contains mapper functions that help decipher HCI commands and packets.
    /// </summary>
    static class DataLogMapper
    {
        /// <summary>
        /// Names for legacy opcodes, looked up by the first byte of a legacy packet or by the inner
        /// opcode that a wrapper HCI command or event carries. MapLegacyCommandName checks opcodes
        /// 0x14 and 0xED for a sub-opcode before using this table, and an opcode missing here maps
        /// to null.
        /// </summary>
        private static readonly IReadOnlyDictionary<byte, string> LegacyCommands = new Dictionary<byte, string>()
        {
            { 0x70, "SoftReset"},
            { 0x90, "CommandConfigurationGetInfo" },
            { 0xA0, "CommandFlashRead" },
            { 0xA1, "CommandFlashWrite" },
            { 0xA3, "CommandFlashErase" },
            { 0xC3, "NrfGetVersion" },
            { 0xF3, "GetRssiInformation" },
            { 0xF5, "NrfReboot" },
            { 0xF2, "CommandPicBootloader" },
            { 0xFE, "GetHardwareVersion" },
            { 0xFF, "GetFirmwareVersion" },
            { 0xF6, "CommandNrfBootloader" },
            { 0x14, "CommandAirLink2Specials" },
            { 0x03, "CommandGeneralTest" },
            { 0x02, "QueryDevice" },
            { 0x04, "EraseDevice" },
            { 0x05, "WriteProgramData" },
            { 0x07, "ReadProgramData" },
            { 0x08, "ResetBootloader" },
        };

        /// <summary>
        /// Readable names for one-byte HCI status codes, used for both the status byte and the
        /// disconnection reason byte; MapHciStatusCode shows a code missing here as "Unknown".
        /// </summary>
        private static readonly Dictionary<byte, string> HciStatusCodeMap = new Dictionary<byte, string>()
        {
            { 0x00, "Success" },
            { 0x01, "Unknown HCI command" },
            { 0x02, "Unknown Connection Identifier" },
            { 0x03, "Hardware Failure" },
            { 0x04, "Page Timeout" },
            { 0x05, "Authentication Failure" },
            { 0x06, "PIN or Key Missing" },
            { 0x07, "Memory Capacity Exceeded" },
            { 0x08, "Connection Timeout" },
            { 0x09, "Connection Limit Exceeded" },
            { 0x0A, "Synchronous Connection Limit to Device Exceeded" },
            { 0x0B, "ACL Connection Already Exists" },
            { 0x0C, "HCI Command Disallowed" },
            { 0x0D, "Connection Rejected Due to Limited Resources" },
            { 0x0E, "Connection Rejected Due to Security Reasons" },
            { 0x0F, "Connection Rejected Due to Unacceptable BD_ADDR" },
            { 0x10, "Connection Accept Timeout Exceeded" },
            { 0x11, "Unsupported Feature or Parameter Value" },
            { 0x12, "Invalid HCI Command Parameters" },
            { 0x13, "Remote User Terminated Connection" },
            { 0x14, "Remote Device Terminated Connection due to Low Resources" },
            { 0x15, "Remote Device Terminated Connection due to Power Off" },
            { 0x16, "Connection Terminated By Local Host" },
            { 0x17, "Repeated Attempts" },
            { 0x18, "Pairing Not Allowed" },
            { 0x19, "Unknown LMP PDU" },
            { 0x1A, "Unsupported Remote Feature / Unsupported LMP Feature" },
            { 0x1B, "SCO Offset Rejected" },
            { 0x1C, "SCO Interval Rejected" },
            { 0x1D, "SCO Air Mode Rejected" },
            { 0x1E, "Invalid LMP Parameters / Invalid LL Parameters" },
            { 0x1F, "Unspecified Error" },
            { 0x20, "Unsupported LMP Parameter Value / Unsupported LL Parameter Value" },
            { 0x21, "Role Change Not Allowed" },
            { 0x22, "LMP Response Timeout / LL Response Timeout" },
            { 0x23, "LMP Error Transaction Collision" },
            { 0x24, "LMP PDU Not Allowed" },
            { 0x25, "Encryption Mode Not Acceptable" },
            { 0x26, "Link Key cannot be Changed" },
            { 0x27, "Requested QoS Not Supported" },
            { 0x28, "Instant Passed" },
            { 0x29, "Pairing With Unit Key Not Supported" },
            { 0x2A, "Different Transaction Collision" },
            { 0x2B, "Reserved" },
            { 0x2C, "QoS Unacceptable Parameter" },
            { 0x2D, "QoS Rejected" },
            { 0x2E, "Channel Classification Not Supported" },
            { 0x2F, "Insufficient Security" },
            { 0x30, "Parameter Out Of Mandatory Range" },
            { 0x31, "Reserved" },
            { 0x32, "Role Switch Pending" },
            { 0x33, "Reserved" },
            { 0x34, "Reserved Slot Violation" },
            { 0x35, "Role Switch Failed" },
            { 0x36, "Extended Inquiry Response Too Large" },
            { 0x37, "Secure Simple Pairing Not Supported By Host" },
            { 0x38, "Host Busy - Pairing" },
            { 0x39, "Connection Rejected due to No Suitable Channel Found" },
            { 0x3A, "Controller Busy" },
            { 0x3B, "Unacceptable Connection Parameters" },
            { 0x3C, "Directed Advertising Timeout" },
            { 0x3D, "Connection Terminated due to MIC Failure" },
            { 0x3E, "Connection Failed to be Established" },
            { 0x3F, "MAC Connection Failed" },
            { 0x40, "Coarse Clock Adjustment Rejected but Will Try to Adjust Using Clock Dragging" },
            { 0xFF, "Custom General Failure" },
        };

        /// <summary>
        /// Registered HCI command names keyed by the 16-bit opcode, filled once from CommandOpcode
        /// when the class is initialised. ParseHciCommand rejects any opcode missing here before it
        /// checks for a legacy wrapper, so on transmit the three wrapper opcodes below get their
        /// inner name only if they are registered.
        /// </summary>
        private static readonly IDictionary<ushort, string> HciOpcodeMap = global::CyveZo.Nibelung.Communication.Base.HCI.CommandOpcode.GetRegisteredOpcodeValues();

        /// <summary>
        /// Opcodes of HCI commands that carry a legacy opcode in their payload; transmit commands,
        /// Command Status events and Command Complete events using any of them are named after that
        /// inner opcode instead.
        /// </summary>
        const ushort LegacyCommand = 0xFC00;
        const ushort LegacyPicCommand = 0xFD00;
        const ushort LegacyJalvivikCommand = 0xFE00;

        /// <summary>
        /// Value of the first byte of every HCI buffer, which selects how the rest of the buffer is
        /// parsed.
        /// </summary>
        private enum HciPacketType
        {
            Command = 0x01,
            ACLData = 0x02,
            SynchronousData = 0x03,
            Event = 0x04
        }

        /// <summary>
        /// Event codes read from index 1 of an HCI event buffer. Codes with a parser get more
        /// detail; any other code is printed through ToString, which gives the member name here or,
        /// for an unlisted code, its decimal number.
        /// </summary>
        private enum HciEvent
        {
            DisconnectionComplete = 0x05,
            EncryptionChange = 0x08,
            ReadRemoteVersionInfoComplete = 0x0C,
            CommandComplete = 0x0E,
            CommandStatus = 0x0F,
            HardwareError = 0x10,
            NumberOfCompletedPackets = 0x13,
            DataBufferOverflow = 0x1A,
            EncryptionKeyRefreshComplete = 0x30,
            LeMetaEvent = 0x3E,
            VendorEvent = 0xFF,
        };

        /// <summary>
        /// Sub-event code read from index 3 of an LE Meta event; only its name or number is logged.
        /// </summary>
        private enum HciLeMetaEvent
        {
            LeMetaConnectionComplete = 0x01,
            LeMetaAdvertisingReport = 0x02,
            LeMetaConnectionUpdateComplete = 0x03,
            LeMetaReadRemoteUsedFeaturesComplete = 0x04,
            LeMetaDataLengthChange = 0x07,
            LeMetaDirectAdvertisingReport = 0x0B
        };

        /// <summary>
        /// Vendor event type read from index 3; only AfhDataEvent reads a further sub-type.
        /// </summary>
        private enum KnownVendorEvent
        {
            ProximityBeaconEvent = 0xFC,
            AfhDataEvent = 0xFE
        }

        /// <summary>
        /// AFH sub-type read from index 4 of an AfhDataEvent; an unlisted value prints as its
        /// number.
        /// </summary>
        private enum AfhEventType
        {
            NumberOfLostPackages = 0x01,
            NumberOfConnections = 0x02,
            NumberOfHighNoiseSamples = 0x03,
        }

        /// <summary>
        /// Maps a command to a human readable string.
        /// If the supplied packet has no command, or the command cannot be mapped, null is returned.
        /// </summary>
        public static string SendLegacy (byte[] buffer)
        {
            // An empty or one-byte buffer gives null. Index 1 is never read here, and data starts
            // at index 2: {0x14, 0x00, 0x03, 0x00} gives "SetLedPattern", while {0x14, 0x00, 0x03}
            // is too short for a sub-opcode and gives "CommandAirLink2Specials".
            if (buffer.Length > 1)
            {
                return MapLegacyCommandName (buffer [0], buffer, 2);
            }
            return null;
        }

        /// <summary>
        /// Maps a receive packet to a human readable string
        /// </summary>
        public static string ReceiveLegacy (byte[] buffer)
        {
            // Unlike SendLegacy, a buffer of one byte or fewer gives "<empty>" rather than null.
            if (buffer.Length > 1)
            {
                string map = MapLegacyCommandName (buffer [0], buffer, 2);
                // The acknowledgement byte at index 1 is reported only when at least three bytes
                // arrived; 1 is ACK and any other value is NACK. If the opcode has no name, map is
                // null and the text starts with " - ".
                if (buffer.Length > 2)
                {
                    byte ack = buffer [1];
                    return map + " - " + (ack == 1 ? "ACK" : "NACK");
                }
                return map;
            }
            return "<empty>";
        }

        /// <summary>
        /// Maps an HCI transmit packet to a human readable string
        /// </summary>
        public static string SendHci (byte[] buffer)
        {
            if (buffer.Length > 1)
            {
                // Only Command packets are parsed further. Synchronous Data and Event types
                // reaching this path fall to default and are reported as unknown with their hex
                // type, e.g. "Unknown HCI packet type 0x4".
                switch ((HciPacketType)buffer[0])
                {
                    case HciPacketType.Command:
                        return ParseHciCommand(buffer);
                    case HciPacketType.ACLData:
                        return "HCI Data";
                    default:
                        return $"Unknown HCI packet type 0x{buffer[0]:X}";
                }
            }
            return null;
        }

        /// <summary>
        /// Maps an HCI receive packet to a human readable string
        /// </summary>
        public static string ReceiveHci (byte[] buffer)
        {
            if (buffer.Length > 1)
            {
                // All four packet types are accepted, but only events are decoded. A type byte
                // outside the enum leaves the switch and returns null, the same as a buffer of one
                // byte or fewer.
                switch ((HciPacketType)buffer[0])
                {
                    case HciPacketType.ACLData:
                        return "Data ...";
                    case HciPacketType.SynchronousData:
                        return "Synchronous Data ...";
                    case HciPacketType.Command:
                        return "Command ...";
                    case HciPacketType.Event:
                        return ReceiveHciEvent(buffer);
                }
            }
            return null;
        }


        /// <summary>
        /// Resolves a legacy opcode, first letting opcodes 0x14 and 0xED choose a name by the byte
        /// at startOfDataIndex. That byte counts as present only when at least two bytes remain
        /// from it: with startOfDataIndex 2, a four-byte buffer yields a sub-opcode but a
        /// three-byte buffer does not. When no sub-opcode case matches, the name comes from
        /// LegacyCommands, so 0xED, which is not in that table, then yields null.
        /// </summary>
        private static string MapLegacyCommandName (byte legacyOpcode, byte[] buffer, int startOfDataIndex)
        {
            byte? subOpcode = buffer.Length - startOfDataIndex > 1 ? buffer[startOfDataIndex] : (byte?)null;
            switch (legacyOpcode)
            {
                case 0x14:
                    // A null sub-opcode compares unequal in these tests, so the code falls through
                    // to the table lookup.
                    if ((int?)subOpcode == 1)
                    {
                        return "SetLedPattern(test)";
                    }
                    if ((int?)subOpcode == 3)
                    {
                        return "SetLedPattern";
                    }
                    break;
                case 0xED:
                    if ((int?)subOpcode == 3)
                    {
                        return "SetLed(test)";
                    }
                    break;
            }

            string commandByOpcodeStr;
            return LegacyCommands.TryGetValue(legacyOpcode, out commandByOpcodeStr) == true ? commandByOpcodeStr : null;
        }

        /// <summary>
        /// Never returns null; unmapped codes give "Unknown".
        /// </summary>
        private static string MapHciStatusCode (byte statusCode)
        {
            string statusCodeStr;
            return HciStatusCodeMap.TryGetValue(statusCode, out statusCodeStr) == true ? statusCodeStr : "Unknown";
        }

        private static string ParseHciCommand (byte[] buffer)
        {
            if (buffer.Length < 3)
            {
                return "Invalid HCI Command buffer";
            }

            // BitConverter reads bytes 1 and 2 in host byte order. On a little-endian host, {0x01,
            // 0x00, 0xFC} gives 0xFC00, which is the LegacyCommand wrapper.
            ushort commandCode = System.BitConverter.ToUInt16 (buffer, 1);

            string opcodeStr = MapHciOpcode (commandCode);
            // Unregistered opcodes stop here, before the legacy wrapper check below.
            if (opcodeStr == null)
            {
                return $"Unknown HCI command: 0x{commandCode:X4}";
            }
            switch (commandCode)
            {
                case LegacyCommand:
                case LegacyPicCommand:
                case LegacyJalvivikCommand:
                    // For a wrapper, the inner legacy opcode is at index 4 (index 3 is skipped)
                    // and its data starts at index 6. For example, {0x01, 0x00, 0xFC, 0x04, 0x14,
                    // 0x00, 0x03, 0x00} gives "SetLedPattern". A null result from
                    // MapLegacyCommandName is returned as it is, not replaced by the wrapper's
                    // name.
                    if (buffer.Length > 4)
                    {
                        return MapLegacyCommandName (buffer [4], buffer, 6);
                    }
                    break;
            }
            return opcodeStr;
        }

        private static string MapHciOpcode (ushort opcode)
        {
            string opcodeStr;
            return HciOpcodeMap.TryGetValue(opcode, out opcodeStr) == true ? opcodeStr : null;
        }

        private static string ReceiveHciEvent (byte[] buffer)
        {
            // An event needs the type byte, the event code at index 1 and the byte at index 2
            // before any parser runs; each parser below reads its first field from index 3.
            if (buffer.Length < 3)
            {
                return "Invalid HCI Event buffer";
            }

            var hciEvent = (HciEvent)buffer[1];
            switch (hciEvent)
            {
                case HciEvent.CommandComplete:
                    return ParseCommandCompleteEvent(buffer);
                case HciEvent.CommandStatus:
                    return ParseCommandStatusEvent(buffer);
                case HciEvent.NumberOfCompletedPackets:
                    return ParseNumberOfCompletedPackets(buffer);
                case HciEvent.LeMetaEvent:
                    return ParseLeMetaEvent(buffer);
                case HciEvent.DisconnectionComplete:
                    return ParseDisconnectionCompleteEvent(buffer);
                case HciEvent.EncryptionChange:
                    return ParseEncryptionChangeEvent(buffer);
                case HciEvent.VendorEvent:
                    return ParseVendorEvent(buffer);
            }
            return $"HCI Event: {hciEvent}";
        }

        private static string ParseVendorEvent(byte[] buffer)
        {
            // Five bytes are required because the AFH branch reads index 4. A shorter buffer, or a
            // type other than the two known ones, gives the bare "Vendor Event".
            if (buffer.Length > 4)
            {
                var eventType = (KnownVendorEvent)buffer[3];
                switch (eventType)
                {
                    case KnownVendorEvent.ProximityBeaconEvent:
                        return "Vendor Event - Proximity Beacon";
                    case KnownVendorEvent.AfhDataEvent:
                        var subEventType = (AfhEventType)buffer[4];
                        return $"Vendor Event - AFH Data: {subEventType}";
                }
            }

            return "Vendor Event";
        }

        private static string ParseEncryptionChangeEvent(byte[] buffer)
        {
            if (buffer.Length < 7)
            {
                return "Malformed Encryption Change Event";
            }

            // Parameters are the status at index 3, the handle at indices 4 and 5, and the enable
            // flag at index 6.
            ushort connectionHandle = System.BitConverter.ToUInt16(buffer, 4);
            string enabled = MapEncryptionEnable(buffer[6]);
            return $"Encryption Change Event. Handle: {connectionHandle}, Enabled: {enabled}";
        }

        /// <summary>
        /// Values 1 and 3 both give "ON BR/EDR", and any value above 3 gives "Unknown".
        /// </summary>
        private static string MapEncryptionEnable(byte enabled)
        {
            switch (enabled)
            {
                case 0:
                    return "OFF";
                case 1:
                case 3:
                    return "ON BR/EDR";
                case 2:
                    return "ON LE";
                default:
                    return "Unknown";
            }
        }

        private static string ParseNumberOfCompletedPackets(byte[] buffer)
        {
            // Entries are read from index 4 as four-byte pairs: a 16-bit handle, then a 16-bit
            // count, each in host byte order. For {0x04, 0x13, 0x05, 0x01, 0x40, 0x00, 0x02,
            // 0x00}, one entry is read, giving "Handle: 64, Free: 2". A count of zero gives the
            // heading with nothing after it.
            if (buffer.Length > 3)
            {
                var numberOfHandles = buffer[3];
                var thisIndex = 4;
                List<string> handles = new List<string>();
                for (int i = 0; i < numberOfHandles; i++)
                {
                    // If the buffer ends before the declared number of entries, the whole event is
                    // reported as malformed and entries already read are dropped.
                    if ((buffer.Length - thisIndex) < 4)
                    {
                        return "Malformed Number Of Completed Packets Event";
                    }

                    ushort connectionHandle = System.BitConverter.ToUInt16(buffer, thisIndex);
                    ushort numberOfFreePackets = System.BitConverter.ToUInt16(buffer, thisIndex + 2);
                    thisIndex += 4;

                    handles.Add($"Handle: {connectionHandle}, Free: {numberOfFreePackets}");
                }
                var totalHandles = string.Join(", ", handles);
                return "Number Of Completed Packets Event: " + totalHandles;
            }

            return "Malformed Number Of Completed Packets Event";
        }

        private static string ParseLeMetaEvent(byte[] buffer)
        {
            if (buffer.Length < 4)
            {
                return "Malformed LE Meta Event";
            }

            // An unlisted sub-event code prints as its decimal number.
            var leMetaEvent = (HciLeMetaEvent)buffer[3];
            return "LE Meta Event. SubEventCode: " + leMetaEvent.ToString();
        }

        private static string ParseDisconnectionCompleteEvent(byte[] buffer)
        {
            if ((buffer.Length < 7))
            {
                return "Malformed Disconnection Complete Event";
            }

            // The status at index 3 and the reason at index 6 both go through the same status
            // table, so an unmapped value in either shows as "Unknown".
            byte statusCode = buffer[3];
            ushort connectionHandle = System.BitConverter.ToUInt16(buffer, 4);
            byte reason = buffer[6];

            string status = MapHciStatusCode(statusCode);
            string reasonStr = MapHciStatusCode(reason);
            return $"Disconnection Complete Event. Handle: {connectionHandle}, Status: {status}, Reason: {reasonStr}";
        }

        private static string ParseCommandStatusEvent (byte[] buffer)
        {
            if (buffer.Length < 7)
            {
                return "Malformed Command Status Event";
            }

            byte statusCode = buffer [3];
            byte numberOfFreeCmdBuffers = buffer [4];
            ushort commandCode = System.BitConverter.ToUInt16 (buffer, 5);
            // Unlike ParseHciCommand, the wrapper check runs before the registration lookup. A
            // wrapper carrying an inner opcode is therefore named even if the wrapper itself is
            // unregistered, and that result then carries no status or buffer count.
            switch (commandCode)
            {
                case LegacyCommand:
                case LegacyPicCommand:
                case LegacyJalvivikCommand:
                    // Only a payload longer than the seven header bytes carries an inner legacy
                    // opcode, at index 7. Without one, the wrapper's own registered name and the
                    // status are logged.
                    if (buffer.Length > 7)
                    {
                        return MapLegacyCommandName (buffer [7], buffer, 8);
                    }
                    break;
            }

            string opcode = MapHciOpcode (commandCode);
            if (opcode == null)
            {
                return $"Command Status Event - Unknown command : 0x{commandCode:X4}";
            }
            string status = MapHciStatusCode (statusCode);
            return $"Command Status Event - {opcode}, Status: {status}, Free Command buffers: {numberOfFreeCmdBuffers}";
        }

        private static string ParseCommandCompleteEvent(byte[] buffer)
        {
            // No status is read for Command Complete. Free command buffers are at index 3 and the
            // opcode at indices 4 and 5; for a wrapper, the inner legacy opcode is at index 6 with
            // its data from index 7.
            if (buffer.Length < 6)
            {
                return "Malformed Command Complete Event";
            }

            byte numberOfFreeCmdBuffers = buffer[3];
            ushort commandCode = System.BitConverter.ToUInt16(buffer, 4);
            switch (commandCode)
            {
                case LegacyCommand:
                case LegacyPicCommand:
                case LegacyJalvivikCommand:
                    // A six-byte wrapper event has no inner opcode, so it falls through to its
                    // registered name, or to the unknown-command text if the wrapper is not
                    // registered.
                    if (buffer.Length > 6)
                    {
                        return MapLegacyCommandName(buffer[6], buffer, 7);
                    }
                    break;
            }

            string opcode = MapHciOpcode(commandCode);
            if (opcode == null)
            {
                return $"Command Complete Event - Unknown command : 0x{commandCode:X4}";
            }

            return "Command Complete Event - " + opcode + ", Free Command buffers: " + numberOfFreeCmdBuffers;
        }
    }
}
