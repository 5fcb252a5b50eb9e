/*
 * Builds diagnostic text for HCI traffic without keeping any state. One helper rebuilds a raw
 * packet as a type byte, then the header, then the payload, for logging. The other names an event,
 * asking the event manager to describe the opcode of command events and naming two vendor event
 * kinds.
 */
namespace CyveZo.Nibelung.HCI.Manager
{
    using System;
    using global::Nibelung.Domain;
    using CyveZo.Nibelung.Communication.Base;
    using CyveZo.Nibelung.Core.Domain;
    using CyveZo.Nibelung.HCI.Manager.Event;

    internal static class CommunicationPackagingHelpers
    {
        public static byte[] ReconstructPacketForLogging(HciPacketType packetType, byte[] headerData, byte[] data)
        {
            int headerLength = headerData.Length;
            // The packet-type byte comes first, then the header, then the payload; for example, a
            // 2-byte header and a 3-byte payload give a 6-byte array with the header at 1–2 and
            // the payload at 3–5.
            var reconstructedPacket = new byte[1 + headerLength + data.Length];

            reconstructedPacket[0] = (byte)packetType;
            Buffer.BlockCopy(headerData, 0, reconstructedPacket, 1, headerLength);
            Buffer.BlockCopy(data, 0, reconstructedPacket, 1 + headerLength, data.Length);

            return reconstructedPacket;
        }

        public static string GetEventCodeString(IEventManager eventManager, HciEvent eventCode, byte[] data)
        {
            switch (eventCode)
            {
                // Command Complete
                case HciEvent.CommandComplete:
                    if (data.Length > 5)
                    {
                        // The opcode is little-endian: data[4]=0x03 and data[5]=0x0C give 0x0C03.
                        // The length check above keeps index 5 in range.
                        ushort opCode = (ushort)((data[5] << 8) | data[4]);

                        string opCodeString = eventManager.GetRegisteredOpcodeText_Received(opCode, data, 6);

                        return $"{eventCode} ({opCodeString})";
                    }
                    break;

                // Command Status
                case HciEvent.CommandStatus:
                    if (data.Length > 6)
                    {
                        // Same decoding one byte later, so the guard needs at least 7 bytes and
                        // the description starts at offset 7.
                        ushort opCode = (ushort)((data[6] << 8) | data[5]);

                        string opCodeString = eventManager.GetRegisteredOpcodeText_Received(opCode, data, 7);

                        return $"{eventCode} ({opCodeString})";
                    }
                    break;

                // Vendor Event
                case HciEvent.VendorEvent:
                    if (data.Length > 3)
                    {
                        var manufacturerEventType = (ManufacturerEventType)data[3];

                        switch (manufacturerEventType)
                        {
                            case ManufacturerEventType.ProximityBeacon:
                                return "VendorEvent (Proximity Beacon)";

                            case ManufacturerEventType.AdaptiveHopping:
                                // Without a fifth byte there is no AFH event type to name.
                                string eventTypeString = data.Length > 4 ? ((AfhEventType)data[4]).ToString() : "Unknown";
                                return $"VendorEvent (AFH Data : {eventTypeString})";
                        }
                    }
                    break;
            }

            // Also reached when a payload is too short or the vendor event type is neither of the
            // two above.
            return eventCode.ToString();
        }
    }
}
