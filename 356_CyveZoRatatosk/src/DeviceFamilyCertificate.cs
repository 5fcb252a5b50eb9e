/*
 * Models a device-family certificate payload: platform identifiers, a manufacture time, an
 * identifier block, per-channel groups of an AES base key version, a key index and a 4×32-byte key
 * array, then device and DSP identifiers. The same fields can be read from a binary stream
 * (ParsePayload), written back to bytes (PayloadToBytes), or moved to and from an XML "Payload"
 * element. All four paths use one fixed field order. An extra Airlink3 key group is included only
 * when CertificateVersion is greater than 2, so each path depends on CertificateVersion already
 * being set to the right value when it runs.
 */
namespace CyveZo.Ratatosk
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Xml.Linq;
    using NLog;

    [CLSCompliant(false)]
    public class DeviceFamilyCertificate : Certificate
    {
        /// <summary>
        /// Every key array is KeySetCount rows of KeySetSize bytes, so 4 × 32 = 128 bytes. The
        /// constructor, ReadKeys and the byte layout in PayloadToBytes all assume this shape.
        /// </summary>
        private const int KeySetCount = 4;
        private const int KeySetSize = 32;
        /// <summary>
        /// Widths are element counts, not byte counts. Spare1 is 2 uints (8 bytes), while Spare2 is
        /// 2 single bytes.
        /// </summary>
        private const int Spare1Width = 2;
        private const int Spare2Width = 2;
        private const int HiIdSize = 20;
        private const int Spare3Width = 2;
        private const int DspSerialSize = 10;
        public ushort HWPlatform { get; private set; }
        public ushort SWPlatform { get; private set; }
        public uint[] Spare1 { get; private set; }

        /// <summary>
        /// In binary form this value is kept only down to the minute. Seconds and smaller parts are
        /// not written by PayloadToBytes.
        /// </summary>
        public DateTime TimeOfManufacture { get; private set; }

        public byte[] Spare2 { get; private set; }
        public byte[] HiId { get; private set; }
        public ushort Airlink2CAesBaseKeyVersion { get; private set; }
        public ushort Airlink2CFittingKeyIndex { get; private set; }
        /// <summary>
        /// Each fitting key array is a byte[KeySetCount, KeySetSize]. It is read row by row and
        /// written back in that same row-major order.
        /// </summary>
        public byte[,] Airlink2CFittingKeyArray { get; private set; }
        public ushort Airlink2SAesBaseKeyVersion { get; private set; }
        public ushort Airlink2SFittingKeyIndex { get; private set; }
        public byte[,] Airlink2SFittingKeyArray { get; private set; }
        public ushort TabletAesBaseKeyVersion { get; private set; }
        public ushort TabletFittingKeyIndex { get; private set; }
        public byte[,] TabletFittingKeyArray { get; private set; }
        public ushort AppAesBaseKeyVersion { get; private set; }
        public ushort AppFittingeyIndex { get; private set; }
        public byte[,] AppFittingKeyArray { get; private set; }
        public ushort CloudAesBaseKeyVersion { get; private set; }
        public ushort CloudKeyIndex { get; private set; }
        public byte[,] CloudKeyArray { get; private set; }
        public ushort Airlink3AesBaseKeyVersion { get; private set; }
        public ushort Airlink3FittingKeyIndex { get; private set; }
        public byte[,] Airlink3FittingKeyArray { get; private set; }
        /// <summary>
        /// Spare3 is sized by the literal 2, not by a named constant, in the constructor,
        /// ParsePayload and PayloadToBytes alike.
        /// </summary>
        public UInt32[] Spare3 { get; private set; }
        public UInt32 DeviceID0 { get; private set; }
        public UInt32 DeviceID1 { get; private set; }
        public ushort DspChipID { get; private set; }
        public byte[] DspSerialNumber { get; private set; }

        public DeviceFamilyCertificate()
        {
            // Gives a new certificate zero-filled buffers of the exact lengths the binary layout
            // expects, so PayloadToBytes can produce a full-length payload before anything has
            // been parsed.
            this.CertificateType = CertificateTypes.DeviceFamily;
            this.Spare1 = new uint[Spare1Width];

            // Defaults to the local current time. Because only year through minute are serialised,
            // a binary round trip drops the seconds.
            this.TimeOfManufacture = DateTime.Now;

            this.Spare2 = new byte[Spare2Width];
            this.HiId = new byte[HiIdSize];
            this.Airlink2CFittingKeyArray = InitialiseMultidimensionalArray(KeySetCount, KeySetSize, 0);
            this.Airlink2SFittingKeyArray = InitialiseMultidimensionalArray(KeySetCount, KeySetSize, 0);
            this.TabletFittingKeyArray = InitialiseMultidimensionalArray(KeySetCount, KeySetSize, 0);
            this.AppFittingKeyArray = InitialiseMultidimensionalArray(KeySetCount, KeySetSize, 0);
            this.CloudKeyArray = InitialiseMultidimensionalArray(KeySetCount, KeySetSize, 0);

            // The version is checked once, at construction time. If CertificateVersion is changed
            // later, this class does not reallocate the Airlink3 array or recompute
            // PayloadSizeIn16BitWords. Below version 3, Airlink3FittingKeyArray stays null.
            if (this.CertificateVersion > 2)
            {
                this.Airlink3FittingKeyArray = InitialiseMultidimensionalArray(KeySetCount, KeySetSize, 0);
                this.PayloadSizeIn16BitWords = 460;
            }
            else
            {
                // 364 words is 728 bytes, which matches the layout PayloadToBytes writes without
                // the Airlink3 group. That layout is 40 bytes of header fields, plus 5 key groups
                // × (2 + 2 + 128) = 660 bytes, plus 28 bytes of trailing identifiers.
                this.PayloadSizeIn16BitWords = 364;
            }

            this.Spare3 = new UInt32[2];
            this.DspSerialNumber = new byte[DspSerialSize];
        }

        /// <summary>
        /// Builds an xSize × ySize byte array and sets every cell to defaultValue. For example, (4,
        /// 32, 0) gives a 128-byte all-zero key table.
        /// </summary>
        private static byte[,] InitialiseMultidimensionalArray(int xSize, int ySize, byte defaultValue)
        {
            byte[,] result = new byte[xSize, ySize];

            for (int x = 0; x < xSize; x++)
            {
                for (int y = 0; y < ySize; y++)
                {
                    result[x, y] = defaultValue;
                }
            }

            return result;
        }

        protected override void ParsePayload(BinaryReader r)
        {
            // Holds the name of the field currently being read. If the stream fails partway
            // through, the error message can then name the field where reading stopped.
            string field = string.Empty;
            try
            {
                // Reads must happen in exactly this order, because the stream has no tags. Each
                // field is taken from whatever bytes follow the previous one, so reordering or
                // skipping a line shifts every later field.
                field = nameof(this.HWPlatform); this.HWPlatform = r.ReadUInt16();
                field = nameof(this.SWPlatform); this.SWPlatform = r.ReadUInt16();
                field = nameof(this.Spare1); this.Spare1 = r.ReadIntoArray(typeof(uint), Spare1Width) as uint[];
                field = nameof(this.TimeOfManufacture); this.TimeOfManufacture = r.ReadCertificateDateTime();
                field = nameof(this.Spare2); this.Spare2 = r.ReadIntoArray(typeof(byte), Spare2Width) as byte[];
                field = nameof(this.HiId); this.HiId = r.ReadIntoArray(typeof(byte), HiIdSize) as byte[];
                field = nameof(this.Airlink2CAesBaseKeyVersion); this.Airlink2CAesBaseKeyVersion = r.ReadUInt16();
                field = nameof(this.Airlink2CFittingKeyIndex); this.Airlink2CFittingKeyIndex = r.ReadUInt16();
                field = nameof(this.Airlink2CFittingKeyArray); this.Airlink2CFittingKeyArray = ReadKeys(r);
                field = nameof(this.Airlink2SAesBaseKeyVersion); this.Airlink2SAesBaseKeyVersion = r.ReadUInt16();
                field = nameof(this.Airlink2SFittingKeyIndex); this.Airlink2SFittingKeyIndex = r.ReadUInt16();
                field = nameof(this.Airlink2SFittingKeyArray); this.Airlink2SFittingKeyArray = ReadKeys(r);
                field = nameof(this.TabletAesBaseKeyVersion); this.TabletAesBaseKeyVersion = r.ReadUInt16();
                field = nameof(this.TabletFittingKeyIndex); this.TabletFittingKeyIndex = r.ReadUInt16();
                field = nameof(this.TabletFittingKeyArray); this.TabletFittingKeyArray = ReadKeys(r);
                field = nameof(this.AppAesBaseKeyVersion); this.AppAesBaseKeyVersion = r.ReadUInt16();
                field = nameof(this.AppFittingeyIndex); this.AppFittingeyIndex = r.ReadUInt16();
                field = nameof(this.AppFittingKeyArray); this.AppFittingKeyArray = ReadKeys(r);
                field = nameof(this.CloudAesBaseKeyVersion); this.CloudAesBaseKeyVersion = r.ReadUInt16();
                field = nameof(this.CloudKeyIndex); this.CloudKeyIndex = r.ReadUInt16();
                field = nameof(this.CloudKeyArray); this.CloudKeyArray = ReadKeys(r);

                // The Airlink3 group sits between the Cloud keys and Spare3 only for versions
                // above 2. For older versions the stream goes straight on to Spare3.
                if (this.CertificateVersion > 2)
                {
                    field = nameof(this.Airlink3AesBaseKeyVersion); this.Airlink3AesBaseKeyVersion = r.ReadUInt16();
                    field = nameof(this.Airlink3FittingKeyIndex); this.Airlink3FittingKeyIndex = r.ReadUInt16();
                    field = nameof(this.Airlink3FittingKeyArray); this.Airlink3FittingKeyArray = ReadKeys(r);
                }

                field = nameof(this.Spare3); this.Spare3 = r.ReadIntoArray(typeof(UInt32), 2) as UInt32[];
                field = nameof(this.DeviceID0); this.DeviceID0 = r.ReadUInt32();
                field = nameof(this.DeviceID1); this.DeviceID1 = r.ReadUInt32();
                field = nameof(this.DspChipID); this.DspChipID = r.ReadUInt16();
                field = nameof(this.DspSerialNumber); this.DspSerialNumber = r.ReadIntoArray(typeof(byte), DspSerialSize) as byte[];
             }
             catch (EndOfStreamException e)
             {
                // A payload shorter than the layout ends up here. The message is built with the
                // name of the field whose read ran out of data.
                throw new FirmwareException(EndOfStreamMessage(field), e);
             }
             catch (ObjectDisposedException e)
             {
                 // A reader or stream that was already disposed is reported the same way as any
                 // other I/O failure, together with the field name.
                 throw new FirmwareException(IoProblemMessage(field), e);
             }
             catch (IOException e)
             {
                throw new FirmwareException(IoProblemMessage(field), e);
            }
        }

        /// <summary>
        /// Reads 128 bytes in row-major order: all 32 bytes of row 0, then row 1, and so on. This
        /// matches how foreach walks a byte[,] in PayloadToBytes, so bytes round-trip unchanged.
        /// </summary>
        private static byte[,] ReadKeys(BinaryReader r)
        {
            byte[,] result = new byte[KeySetCount, KeySetSize];
            for (int i = 0; i < KeySetCount; i++)
            {
                for (int j = 0; j < KeySetSize; j++)
                {
                    result[i, j] = r.ReadByte();
                }
            }

            return result;
        }

        /// <summary>
        /// Emits one child element per field, in binary order, with arrays turned into strings by
        /// ArrayStringSerializer. For versions of 2 or below the Airlink3 entries become null, and
        /// LINQ to XML skips null content, so those elements are simply absent.
        /// </summary>
        protected override XElement PayloadToXml()
        {
            return
                new XElement("Payload",
                    new XElement(nameof(this.HWPlatform), this.HWPlatform),
                    new XElement(nameof(this.SWPlatform), this.SWPlatform),
                    new XElement(nameof(this.Spare1), ArrayStringSerializer.ToString(this.Spare1)),
                    new XElement(nameof(this.TimeOfManufacture), this.TimeOfManufacture),
                    new XElement(nameof(this.Spare2), ArrayStringSerializer.ToString(this.Spare2)),
                    new XElement(nameof(this.HiId), ArrayStringSerializer.ToString(this.HiId)),
                    new XElement(nameof(this.Airlink2CAesBaseKeyVersion), this.Airlink2CAesBaseKeyVersion),
                    new XElement(nameof(this.Airlink2CFittingKeyIndex), this.Airlink2CFittingKeyIndex),
                    new XElement(nameof(this.Airlink2CFittingKeyArray), ArrayStringSerializer.ToString(this.Airlink2CFittingKeyArray)),
                    new XElement(nameof(this.Airlink2SAesBaseKeyVersion), this.Airlink2SAesBaseKeyVersion),
                    new XElement(nameof(this.Airlink2SFittingKeyIndex), this.Airlink2SFittingKeyIndex),
                    new XElement(nameof(this.Airlink2SFittingKeyArray), ArrayStringSerializer.ToString(this.Airlink2SFittingKeyArray)),
                    new XElement(nameof(this.TabletAesBaseKeyVersion), this.TabletAesBaseKeyVersion),
                    new XElement(nameof(this.TabletFittingKeyIndex), this.TabletFittingKeyIndex),
                    new XElement(nameof(this.TabletFittingKeyArray), ArrayStringSerializer.ToString(this.TabletFittingKeyArray)),
                    new XElement(nameof(this.AppAesBaseKeyVersion), this.AppAesBaseKeyVersion),
                    new XElement(nameof(this.AppFittingeyIndex), this.AppFittingeyIndex),
                    new XElement(nameof(this.AppFittingKeyArray), ArrayStringSerializer.ToString(this.AppFittingKeyArray)),
                    new XElement(nameof(this.CloudAesBaseKeyVersion), this.CloudAesBaseKeyVersion),
                    new XElement(nameof(this.CloudKeyIndex), this.CloudKeyIndex),
                    new XElement(nameof(this.CloudKeyArray), ArrayStringSerializer.ToString(this.CloudKeyArray)),
                    this.CertificateVersion > 2 ? new XElement(nameof(this.Airlink3AesBaseKeyVersion), this.Airlink3AesBaseKeyVersion) : null,
                    this.CertificateVersion > 2 ? new XElement(nameof(this.Airlink3FittingKeyIndex), this.Airlink3FittingKeyIndex) : null,
                    this.CertificateVersion > 2 ? new XElement(nameof(this.Airlink3FittingKeyArray), ArrayStringSerializer.ToString(this.Airlink3FittingKeyArray)) : null,
                    new XElement(nameof(this.Spare3), ArrayStringSerializer.ToString(this.Spare3)),
                    new XElement(nameof(this.DeviceID0), this.DeviceID0),
                    new XElement(nameof(this.DeviceID1), this.DeviceID1),
                    new XElement(nameof(this.DspChipID), this.DspChipID),
                    new XElement(nameof(this.DspSerialNumber), ArrayStringSerializer.ToString(this.DspSerialNumber))
                );
        }

        /// <summary>
        /// Reverses PayloadToXml. Scalars are parsed from element text and arrays are rebuilt with
        /// ArrayStringSerializer. The Airlink3 elements are required only when CertificateVersion
        /// is above 2, so the version must already be set before this runs.
        /// </summary>
        protected override void PayloadFromXml(XElement xmlData)
        {
            this.HWPlatform = ushort.Parse(GetXElementValue(xmlData, nameof(this.HWPlatform)));
            this.SWPlatform = ushort.Parse(GetXElementValue(xmlData, nameof(this.SWPlatform)));
            this.Spare1 = ArrayStringSerializer.FromString(GetXElementValue(xmlData, nameof(this.Spare1)), typeof(uint)) as uint[];
            // The explicit XElement-to-DateTime conversion reads the XML date-time text that
            // PayloadToXml wrote. If the element is missing, the conversion throws instead of
            // returning a default.
            this.TimeOfManufacture = (DateTime)xmlData.Element(nameof(this.TimeOfManufacture));
            this.Spare2 = ArrayStringSerializer.FromString(GetXElementValue(xmlData, nameof(this.Spare2)), typeof(byte)) as byte[];
            this.HiId = ArrayStringSerializer.FromString(GetXElementValue(xmlData, nameof(this.HiId)), typeof(byte)) as byte[];
            this.Airlink2CAesBaseKeyVersion = ushort.Parse(GetXElementValue(xmlData, nameof(this.Airlink2CAesBaseKeyVersion)));
            this.Airlink2CFittingKeyIndex = ushort.Parse(GetXElementValue(xmlData, nameof(this.Airlink2CFittingKeyIndex)));
            // The "as byte[,]" cast yields null if the deserializer returns some other array
            // shape. The property would then hold null instead of throwing here.
            this.Airlink2CFittingKeyArray = ArrayStringSerializer.FromString(GetXElementValue(xmlData, nameof(this.Airlink2CFittingKeyArray)), typeof(byte)) as byte[,];
            this.Airlink2SAesBaseKeyVersion = ushort.Parse(GetXElementValue(xmlData, nameof(this.Airlink2SAesBaseKeyVersion)));
            this.Airlink2SFittingKeyIndex = ushort.Parse(GetXElementValue(xmlData, nameof(this.Airlink2SFittingKeyIndex)));
            this.Airlink2SFittingKeyArray = ArrayStringSerializer.FromString(GetXElementValue(xmlData, nameof(this.Airlink2SFittingKeyArray)), typeof(byte)) as byte[,];
            this.TabletAesBaseKeyVersion = ushort.Parse(GetXElementValue(xmlData, nameof(this.TabletAesBaseKeyVersion)));
            this.TabletFittingKeyIndex = ushort.Parse(GetXElementValue(xmlData, nameof(this.TabletFittingKeyIndex)));
            this.TabletFittingKeyArray = ArrayStringSerializer.FromString(GetXElementValue(xmlData, nameof(this.TabletFittingKeyArray)), typeof(byte)) as byte[,];
            this.AppAesBaseKeyVersion = ushort.Parse(GetXElementValue(xmlData, nameof(this.AppAesBaseKeyVersion)));
            this.AppFittingeyIndex = ushort.Parse(GetXElementValue(xmlData, nameof(this.AppFittingeyIndex)));
            this.AppFittingKeyArray = ArrayStringSerializer.FromString(GetXElementValue(xmlData, nameof(this.AppFittingKeyArray)), typeof(byte)) as byte[,];
            this.CloudAesBaseKeyVersion = ushort.Parse(GetXElementValue(xmlData, nameof(this.CloudAesBaseKeyVersion)));
            this.CloudKeyIndex = ushort.Parse(GetXElementValue(xmlData, nameof(this.CloudKeyIndex)));
            this.CloudKeyArray = ArrayStringSerializer.FromString(GetXElementValue(xmlData, nameof(this.CloudKeyArray)), typeof(byte)) as byte[,];

            if (this.CertificateVersion > 2)
            {
                this.Airlink3AesBaseKeyVersion = ushort.Parse(GetXElementValue(xmlData, nameof(this.Airlink3AesBaseKeyVersion)));
                this.Airlink3FittingKeyIndex = ushort.Parse(GetXElementValue(xmlData, nameof(this.Airlink3FittingKeyIndex)));
                this.Airlink3FittingKeyArray = ArrayStringSerializer.FromString(GetXElementValue(xmlData, nameof(this.Airlink3FittingKeyArray)), typeof(byte)) as byte[,];
            }

            this.Spare3 = ArrayStringSerializer.FromString(GetXElementValue(xmlData, nameof(this.Spare3)), typeof(uint)) as uint[];
            // The DeviceID values use the XElement explicit uint conversion rather than
            // ushort.Parse on GetXElementValue. A missing element therefore throws from the
            // conversion itself.
            this.DeviceID0 = (uint)xmlData.Element(nameof(this.DeviceID0));
            this.DeviceID1 = (uint)xmlData.Element(nameof(this.DeviceID1));
            this.DspChipID = ushort.Parse(GetXElementValue(xmlData, nameof(this.DspChipID)));
            this.DspSerialNumber = ArrayStringSerializer.FromString(GetXElementValue(xmlData, nameof(this.DspSerialNumber)), typeof(byte)) as byte[];
        }

        /// <summary>
        /// Serialises fields in the same order ParsePayload reads them. BitConverter emits host
        /// byte order, while BinaryReader always reads little-endian, so the two sides agree on
        /// little-endian hosts.
        /// </summary>
        protected override IEnumerable<byte> PayloadToBytes()
        {
            List<byte> result = new List<byte>();
            result.AddRange(BitConverter.GetBytes(this.HWPlatform));
            result.AddRange(BitConverter.GetBytes(this.SWPlatform));
            foreach (uint item in this.Spare1)
            {
                result.AddRange(BitConverter.GetBytes(item));
            }

            // The manufacture time takes 6 bytes: a 2-byte year, then month, day, hour and minute
            // as one byte each. For example, 2020-03-05 14:07 becomes year 2020, then the bytes 3,
            // 5, 14 and 7.
            result.AddRange(BitConverter.GetBytes((ushort)this.TimeOfManufacture.Year));
            result.Add((byte)this.TimeOfManufacture.Month);
            result.Add((byte)this.TimeOfManufacture.Day);
            result.Add((byte)this.TimeOfManufacture.Hour);
            result.Add((byte)this.TimeOfManufacture.Minute);

            // Spare2, HiId and DspSerialNumber are copied raw with no length check. Their lengths
            // must already match the layout, or every later offset shifts.
            result.AddRange(this.Spare2);
            result.AddRange(this.HiId);
            result.AddRange(BitConverter.GetBytes(this.Airlink2CAesBaseKeyVersion));
            result.AddRange(BitConverter.GetBytes(this.Airlink2CFittingKeyIndex));
            // foreach over a byte[,] visits elements in row-major order, giving the same 128-byte
            // sequence that ReadKeys consumes.
            foreach (byte item in this.Airlink2CFittingKeyArray)
            {
                result.Add(item);
            }

            result.AddRange(BitConverter.GetBytes(this.Airlink2SAesBaseKeyVersion));
            result.AddRange(BitConverter.GetBytes(this.Airlink2SFittingKeyIndex));
            foreach (byte item in this.Airlink2SFittingKeyArray)
            {
                result.Add(item);
            }

            result.AddRange(BitConverter.GetBytes(this.TabletAesBaseKeyVersion));
            result.AddRange(BitConverter.GetBytes(this.TabletFittingKeyIndex));
            foreach (byte item in this.TabletFittingKeyArray)
            {
                result.Add(item);
            }

            result.AddRange(BitConverter.GetBytes(this.AppAesBaseKeyVersion));
            result.AddRange(BitConverter.GetBytes(this.AppFittingeyIndex));
            foreach (byte item in this.AppFittingKeyArray)
            {
                result.Add(item);
            }

            result.AddRange(BitConverter.GetBytes(this.CloudAesBaseKeyVersion));
            result.AddRange(BitConverter.GetBytes(this.CloudKeyIndex));
            foreach (byte item in this.CloudKeyArray)
            {
                result.Add(item);
            }

            // This version check must match the one in ParsePayload. Otherwise the bytes written
            // here would be read back with a shifted layout.
            if (this.CertificateVersion > 2)
            {
                result.AddRange(BitConverter.GetBytes(this.Airlink3AesBaseKeyVersion));
                result.AddRange(BitConverter.GetBytes(this.Airlink3FittingKeyIndex));
                foreach (byte item in this.Airlink3FittingKeyArray)
                {
                    result.Add(item);
                }
            }

            foreach (uint item in this.Spare3)
            {
                result.AddRange(BitConverter.GetBytes(item));
            }

            result.AddRange(BitConverter.GetBytes(this.DeviceID0));
            result.AddRange(BitConverter.GetBytes(this.DeviceID1));
            result.AddRange(BitConverter.GetBytes(this.DspChipID));
            result.AddRange(this.DspSerialNumber);

            // The result is the complete payload as a List<byte>. Its length varies with
            // CertificateVersion and with the lengths of the raw byte arrays.
            return result;
        }
    }
}
