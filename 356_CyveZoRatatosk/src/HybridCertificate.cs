/*
 * Holds the payload of a hybrid certificate (two device IDs, feature bits, chip and platform
 * values, a DSP serial number, an issue time and two issuer texts) and converts it between a
 * binary stream, XML and bytes. Every property has a private setter, so values come only from the
 * constructor defaults, ParsePayload or PayloadFromXml. ParsePayload and PayloadToBytes walk the
 * same 80-byte layout in the same order. The two text properties limit their UTF-8 size to
 * TextWidth bytes.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Xml.Linq;
using CyveZo.XPlatform.Helpers;

namespace CyveZo.Ratatosk
{
    [CLSCompliant(false)]
    public class HybridCertificate : Certificate
    {
        /// <summary>
        /// These widths are fixed byte counts in the binary payload, and ParsePayload reads exactly
        /// this many bytes for each array.
        /// </summary>
        private const int DspSerialWidth = 10;
        private const int Spare2Width = 2;
        private const int Spare3Width = 2;
        private const int TextWidth = 20;

        private string issuedTo;
        private string issuedBy;

        public uint DeviceID0 { get; private set; }
        
        public uint DeviceID1 { get; private set; }
        
        public uint RndFeatures { get; private set; }

        public ushort DspChipID { get; private set; }
        
        public ushort IntendedHWPlatform { get; private set; }

        public ushort IntendedSWPlatform { get; private set; }
        
        public ushort Spare1 { get; private set; }

        public byte[] DspSerialNumber { get; private set; }
        
        public byte[] Spare2 { get; private set; }
        
        public DateTime TimeOfIssue { get; private set; }

        public byte[] Spare3 { get; private set; }

        /// <summary>
        /// The limit is checked on the UTF-8 byte count, not on characters. For example, 10
        /// characters of two bytes each are accepted (20 bytes), while 11 of them (22 bytes) throw.
        /// </summary>
        public string IssuedTo
        {
            get => issuedTo;
            private set
            {
                int count = Encoding.UTF8.GetByteCount(value);
                if (count > TextWidth)
                {
                    throw new System.ArgumentException(
                        $"Attempted to set {count} bytes. Limit is {TextWidth} bytes", nameof(value));
                }
                issuedTo = value;
            }
        }

        public string IssuedBy
        {
            get => issuedBy;
            private set
            {
                int count = Encoding.UTF8.GetByteCount(value);
                if (count > TextWidth)
                {
                    throw new System.ArgumentException(
                        $"Attempted to set {count} bytes. Limit is {TextWidth} bytes", nameof(value));
                }
                issuedBy = value;
            }
        }

        public HybridCertificate()
        {
            CertificateType = CertificateTypes.Hybrid;
            // 40 words = 80 bytes: 3 × 4 for the uint fields, 4 × 2 for the ushort fields, 10 for
            // the serial, 2 + 2 for the spares, 6 for the time (2 for the year, then 1 each for
            // month, day, hour and minute) and 2 × 20 for the texts.
            PayloadSizeIn16BitWords = 40;

            // The arrays start zero-filled at their wire widths, so PayloadToBytes produces a
            // full-length payload even before any parse.
            DspSerialNumber = new byte[DspSerialWidth];
            Spare2 = new byte[Spare2Width];
            Spare3 = new byte[Spare3Width];
        }

        /// <summary>
        /// The read order must match PayloadToBytes. errorField names the field being read, so
        /// EndOfStream, disposed-stream and I/O failures surface as a FirmwareException that says
        /// which field failed.
        /// </summary>
        protected override void ParsePayload(BinaryReader r)
        {
            string errorField = string.Empty;
            try
            {
                errorField = nameof(DeviceID0);
                DeviceID0 = r.ReadUInt32();

                errorField = nameof(DeviceID1);
                DeviceID1 = r.ReadUInt32();

                errorField = nameof(RndFeatures);
                RndFeatures = r.ReadUInt32();

                errorField = nameof(DspChipID);
                DspChipID = r.ReadUInt16();

                errorField = nameof(IntendedHWPlatform);
                IntendedHWPlatform = r.ReadUInt16();

                errorField = nameof(IntendedSWPlatform);
                IntendedSWPlatform = r.ReadUInt16();

                errorField = nameof(Spare1);
                Spare1 = r.ReadUInt16();

                errorField = nameof(DspSerialNumber);
                DspSerialNumber = r.ReadIntoArray(typeof(byte), DspSerialWidth) as byte[];

                errorField = nameof(Spare2);
                Spare2 = r.ReadIntoArray(typeof(byte), Spare2Width) as byte[];

                errorField = nameof(TimeOfIssue);
                // The issue time is read by a helper; PayloadToBytes writes it as a 2-byte year
                // followed by month, day, hour and minute bytes.
                TimeOfIssue = r.ReadCertificateDateTime();

                errorField = nameof(Spare3);
                Spare3 = r.ReadIntoArray(typeof(byte), Spare3Width) as byte[];

                errorField = nameof(IssuedTo);
                // The text is read as 20 raw bytes and decoded as UTF-8. NUL characters are
                // trimmed from both ends, so padding such as "Lab\0\0…" becomes "Lab". The
                // setter's 20-byte limit cannot be exceeded, because the decoded text came from 20
                // bytes.
                byte[] issuedToRaw = r.ReadIntoArray(typeof(byte), TextWidth) as byte[];
                if (issuedToRaw != null)
                {
                    IssuedTo = Encoding.UTF8.GetString(issuedToRaw).Trim(new char[] { '\0' });
                }

                errorField = nameof(IssuedBy);
                // The same local variable is reused for the IssuedBy bytes.
                issuedToRaw = r.ReadIntoArray(typeof(byte), TextWidth) as byte[];
                if (issuedToRaw != null)
                {
                    IssuedBy = Encoding.UTF8.GetString(issuedToRaw).Trim(new char[] { '\0' });
                }
            }
            catch (EndOfStreamException exception)
            {
                throw new FirmwareException(EndOfStreamMessage(errorField), exception);
            }
            catch (ObjectDisposedException exception)
            {
                throw new FirmwareException(IoProblemMessage(errorField), exception);
            }
            catch (IOException exception)
            {
                throw new FirmwareException(IoProblemMessage(errorField), exception);
            }
        }

        protected override XElement PayloadToXml()
        {
            return new XElement(
                "Payload",
                new XElement(nameof(DeviceID0), DeviceID0),
                new XElement(nameof(DeviceID1), DeviceID1),
                new XElement(nameof(RndFeatures), RndFeatures),
                new XElement(nameof(DspChipID), DspChipID),
                new XElement(nameof(IntendedHWPlatform), IntendedHWPlatform),
                new XElement(nameof(IntendedSWPlatform), IntendedSWPlatform),
                new XElement(nameof(Spare1), Spare1),
                new XElement(nameof(DspSerialNumber), ArrayStringSerializer.ToString(DspSerialNumber)),
                new XElement(nameof(Spare2), ArrayStringSerializer.ToString(Spare2)),
                new XElement(nameof(TimeOfIssue), TimeOfIssue),
                new XElement(nameof(Spare3), ArrayStringSerializer.ToString(Spare3)),
                new XElement(nameof(IssuedTo), IssuedTo),
                new XElement(nameof(IssuedBy), IssuedBy));
        }

        /// <summary>
        /// Values bypass the binary widths here: the array lengths come from whatever
        /// ArrayStringSerializer parses. The text setters still enforce the 20-byte UTF-8 limit.
        /// </summary>
        protected override void PayloadFromXml(XElement xmlData)
        {
            DeviceID0 = (uint)xmlData.Element(nameof(DeviceID0));
            DeviceID1 = (uint)xmlData.Element(nameof(DeviceID1));
            RndFeatures = (uint)xmlData.Element(nameof(RndFeatures));
            DspChipID = ushort.Parse(GetXElementValue(xmlData, nameof(DspChipID)));
            IntendedHWPlatform = ushort.Parse(GetXElementValue(xmlData, nameof(IntendedHWPlatform)));
            IntendedSWPlatform = ushort.Parse(GetXElementValue(xmlData, nameof(IntendedSWPlatform)));
            Spare1 = ushort.Parse(GetXElementValue(xmlData, nameof(Spare1)));
            DspSerialNumber = 
                ArrayStringSerializer.FromString(GetXElementValue(xmlData, nameof(DspSerialNumber)), typeof(byte)) 
                as byte[];
            Spare2 = 
                ArrayStringSerializer.FromString(GetXElementValue(xmlData, nameof(Spare2)), typeof(byte)) 
                as byte[];
            // The explicit XElement-to-DateTime conversion reads back the value PayloadToXml
            // wrote, seconds included, although the binary form keeps only whole minutes.
            TimeOfIssue = (DateTime)xmlData.Element(nameof(TimeOfIssue));
            Spare3 = 
                ArrayStringSerializer.FromString(GetXElementValue(xmlData, nameof(Spare3)), typeof(byte)) 
                as byte[];
            IssuedTo = GetXElementValue(xmlData, nameof(IssuedTo));
            IssuedBy = GetXElementValue(xmlData, nameof(IssuedBy));
        }

        protected override IEnumerable<byte> PayloadToBytes()
        {
            var payload = new List<byte>();

            payload.AddRange(BitConverter.GetBytes(DeviceID0));
            payload.AddRange(BitConverter.GetBytes(DeviceID1));
            payload.AddRange(BitConverter.GetBytes(RndFeatures));
            payload.AddRange(BitConverter.GetBytes(DspChipID));
            payload.AddRange(BitConverter.GetBytes(IntendedHWPlatform));
            payload.AddRange(BitConverter.GetBytes(IntendedSWPlatform));
            payload.AddRange(BitConverter.GetBytes(Spare1));
            payload.AddRange(DspSerialNumber);
            payload.AddRange(Spare2);
            // Seconds and smaller units are dropped. For example, 14:05:37 is written as hour 14
            // and minute 5.
            payload.AddRange(BitConverter.GetBytes((ushort)TimeOfIssue.Year));
            payload.Add((byte)TimeOfIssue.Month);
            payload.Add((byte)TimeOfIssue.Day);
            payload.Add((byte)TimeOfIssue.Hour);
            payload.Add((byte)TimeOfIssue.Minute);
            payload.AddRange(Spare3);
            // A null text is written as an empty string. TextWidth is passed as the width of the
            // 20-byte text fields that ParsePayload reads back.
            payload.AddRange(Encoding.UTF8.GetBytes(IssuedTo ?? string.Empty, TextWidth));
            payload.AddRange(Encoding.UTF8.GetBytes(IssuedBy ?? string.Empty, TextWidth));

            return payload;
        }
    }
}
