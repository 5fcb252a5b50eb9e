/*
 * Reads one HCI packet per call from a byte source given as a callback, and passes its parts to
 * the matching handler delegate. ReadAndProcessData reads a type byte and stamps the packet with a
 * sequence number and time. It then reads either a four-byte ACL header and its payload, or a
 * two-byte event header and its parameters. Every read goes through ReadFromDevice, so a null
 * result, or a missing callback, quietly ends the current packet.
 */
using System;
using System.Threading;
using NLog;

using CyveZo.Nibelung.Communication.Base.L2CAP;
using CyveZo.Nibelung.Core;
using CyveZo.Nibelung.Core.Domain;
using CyveZo.Nibelung.HCI.Domain;

namespace CyveZo.Nibelung.HCI.Manager.PackageReader
{
    public class BlePackageReader : IBlePackageReader
    {
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Counts the packets read so far; each packet gets the value before the increment, so with
        /// the field's default of 0 the first packet is number 0.
        /// </summary>
        protected long ReceivedPacketSequenceNr;

        public Action BeginNewPackageRead { get; set; }
        public ReadFromDeviceDelegate ReadFromDeviceCallback { get; set; }
        public L2CAPDataReceivedDelegate ProcessL2CapData { get; set; }
        public HCIEventReceivedDelegate ProcessHciEvent { get; set; }
        public HCILeMetaEventReceivedDelegate ProcessHciLeMetaEvent { get; set; }

        public virtual void ReadAndProcessData()
        {
            // Runs once per attempt, before any byte is read, even when the read then yields
            // nothing.
            BeginNewPackageRead?.Invoke();

            var data = ReadFromDevice(1);
            if (data == null)
            {
                return;
            }

            var incomingPacketInfo = new IncomingPacketInfo(ReceivedPacketSequenceNr, DateTime.Now);
            Interlocked.Increment(ref ReceivedPacketSequenceNr);

            // An unknown type byte is only logged and no header is read for it, so the next call
            // treats the following byte as a new type byte.
            var packetType = (HciPacketType)data[0];
            switch (packetType)
            {
                case HciPacketType.AclData:
                    ReadACLData(incomingPacketInfo);
                    return;
                case HciPacketType.Event:
                    ReadEvent(incomingPacketInfo);
                    return;
                default:
                    Logger.Error("Unsupported HCI packet type received: {0} ({1:X})", packetType, (byte)packetType);
                    return;
            }
        }

        private void ReadACLData(IncomingPacketInfo incomingPacketInfo)
        {
            var dataInformation = ReadFromDevice(4);
            if (dataInformation == null)
            {
                return;
            }
            // The little-endian length occupies bytes 2-3 of the header.
            var totalDataLength = BitConverter.ToUInt16(dataInformation, 2);

            // Worked example: header bytes 40 20 1B 00 read here as 0x2040, giving boundary flag
            // (0x2040 >> 12) & 3 = 2, handle 0x2040 & 0xFFF = 0x040, and a payload of 27 bytes
            // read next.
            var connectionHandleAndFlags = BitConverter.ToUInt16(dataInformation, 0);
            var aclBoundaryFlag = (AclPacketBoundaryFlags)(byte)((connectionHandleAndFlags >> 12) & 0x3);
            var connectionHandle = ConnectionHandle.CreateCanBeZero((ushort)(connectionHandleAndFlags & 0xFFF));

            var data = ReadFromDevice(totalDataLength);
            if (data == null)
            {
                return;
            }
            
            // The raw four-byte header goes to the handler alongside the payload, so it can still
            // see the original flag bits.
            ProcessL2CapData?.Invoke(connectionHandle, data, aclBoundaryFlag, dataInformation, incomingPacketInfo);
        }

        private void ReadEvent(IncomingPacketInfo incomingPacketInfo)
        {
            byte[] eventCodeAndLength = ReadFromDevice(2);

            if (eventCodeAndLength == null)
            {
                return;
            }

            var hciEvent = (HciEvent) eventCodeAndLength[0];
            // The length is a single byte, so event parameters are at most 255 bytes long.
            var eventLength = eventCodeAndLength[1]; 
            if (Logger.IsTraceEnabled)
            {
                Logger.Trace("Block on read Event data (event {0}, length: {1}):", hciEvent, eventLength);
            }
            var data = ReadFromDevice(eventLength);

            if (data == null)
            {
                return;
            }

            // For LE meta events the sub-event code is the first parameter byte, and the whole
            // parameter array, including that byte, goes to the LE handler.
            if (hciEvent == HciEvent.LeMetaEvent)
            {
                //let's take the first byte of the data as the HciLeMetaEvent
                if (data.Length == 0)
                {
                    Logger.Error("Received invalid Le Meta Event (0 bytes - no sub event type)");
                    return;
                }
                var subEvent = (HciLeMetaEvent)data[0];
                ProcessHciLeMetaEvent?.Invoke(subEvent, data, eventCodeAndLength, incomingPacketInfo);
                return;
            }
            ProcessHciEvent?.Invoke(hciEvent, data, eventCodeAndLength, incomingPacketInfo);
        }

        /// <summary>
        /// Returns null when no callback is set, which every caller treats as the end of the
        /// packet.
        /// </summary>
        protected virtual byte[] ReadFromDevice(int bytesToRead)
        {
            return ReadFromDeviceCallback?.Invoke(bytesToRead);
        }
    }
}
