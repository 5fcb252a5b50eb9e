using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Linq;

namespace CyveZo.Ratatosk
{
    /// <summary>
    /// The class to hold the parsed values of a AirLink 1.4 and 2.0 fitting certificate.
    /// </summary>
    [CLSCompliant(false)]
    public class Airlink2FittingCertificate : Certificate
    {
        /// <summary>
        /// Both array widths count toward the 32-byte payload (2+2+2+2+4+4+4+6+6), which is the 16
        /// words declared in the constructor.
        /// </summary>
        private const int BluetoothAddressSize = 6;
        private const int Spare3Width = 6;

        /// <summary>
        /// Fitting Type.  65-3D = AirLink 1.4, 3E-BF = AirLink 2.0  
        /// </summary>
        public UInt16 FittingType { get; private set; }

        /// <summary>
        /// Chip Serial Number/License 
        /// </summary>
        public UInt16 SerialNumber { get; private set; }

        /// <summary>
        /// Fitting Key Index
        /// </summary>
        public UInt16 FittingKeyIndex { get; private set; }
        
        /// <summary>
        /// Spare 1
        /// </summary>
        public UInt16 Spare1 { get; private set; }
        
        /// <summary>
        /// Spare 2
        /// </summary>
        public UInt32 Spare2 { get; private set; }

        /// <summary>
        /// Device ID lower 32 bits [31:0]
        /// </summary>
        public UInt32 DeviceID0 { get; private set; }

        /// <summary>
        /// Device ID higher 32 bits [63:32]
        /// </summary>
        public UInt32 DeviceID1 { get; private set; }

        /// <summary>
        /// Array containing the BT Address
        /// </summary>
        public byte[] BluetoothAddress { get; private set; }

        /// <summary>
        /// Array containing the Spare 3, 48 bits.
        /// </summary>
        public byte[] Spare3 { get; private set; }

        /// <summary>
        /// Constructor, used for creating a blank certificate to be initialized from file.
        /// </summary>
        public Airlink2FittingCertificate()
        {
            // The factory overwrites this type for the AirLink2SFitting variant, because both
            // variants share this class.
            CertificateType = CertificateTypes.AirLink2CFitting;
            // This must stay equal to the byte count of PayloadToBytes divided by two, or
            // ValidatePayloadSize rejects every parsed certificate.
            PayloadSizeIn16BitWords = 16;
            BluetoothAddress = new byte[BluetoothAddressSize];
            Spare3 = new byte[Spare3Width];
        }

        /// <summary>
        /// Parses the payload bytes in the given stream.  Used internally.
        /// </summary>
        protected override void ParsePayload(BinaryReader r)
        {
            // This records the field being read, so a short or failing stream reports which field
            // it stopped at.
            string field = string.Empty;
            try
            {
                // The read order must match the write order in PayloadToBytes exactly.
                field = "FittingType";
                FittingType = r.ReadUInt16();
                field = "SerialNumber";
                SerialNumber = r.ReadUInt16();
                field = "FittingKeyIndex";
                FittingKeyIndex = r.ReadUInt16();
                field = "Spare1";
                Spare1 = r.ReadUInt16();
                field = "Spare2";
                Spare2 = r.ReadUInt32();
                field = "DeviceID0";
                DeviceID0 = r.ReadUInt32();
                field = "DeviceID1";
                DeviceID1 = r.ReadUInt32();
                field = "BluetoothAddress";
                BluetoothAddress = r.ReadIntoArray(typeof(byte), BluetoothAddressSize) as byte[];
                field = "Spare3";
                Spare3 = r.ReadIntoArray(typeof(byte), Spare3Width) as byte[];
            }
            catch (EndOfStreamException e)
            {
                // Stream errors are rethrown as FirmwareException with the original exception kept
                // as the inner exception.
                throw new FirmwareException(EndOfStreamMessage(field), e);
            }
            catch (ObjectDisposedException e)
            {
                throw new FirmwareException(IoProblemMessage(field), e);
            }
            catch (IOException e)
            {
                throw new FirmwareException(IoProblemMessage(field), e);
            }
        }

        /// <summary>
        /// Outputs the payloads data to an xml node for this certificate
        /// </summary>
        /// <remarks>It does not include the "Payload" node in the XML, that is a base class function.</remarks>
        protected override XElement PayloadToXml()
        {

            // ToXml adds only the children of this element, so the "Payload" wrapper never appears
            // in the output.
            return new XElement("Payload",
                new XElement("FittingType", FittingType),
                new XElement("SerialNumber", SerialNumber),
                new XElement("FittingKeyIndex", FittingKeyIndex),
                new XElement("Spare1", Spare1),
                new XElement("Spare2", Spare2),
                new XElement("DeviceID0", DeviceID0),
                new XElement("DeviceID1", DeviceID1),
                new XElement("BluetoothAddress", ArrayStringSerializer.ToString(BluetoothAddress)),
                new XElement("Spare3", ArrayStringSerializer.ToString(Spare3))
                );
        }

        /// <summary>
        /// Sets the payload fields given a payload XML node. 
        /// </summary>
        /// <remarks>It does not include the "Payload" node in the XML, that is a base class function.</remarks>
        protected override void PayloadFromXml(XElement xmlData)
        {
            // These four fields are read through GetXElementValue, so a missing element raises
            // FirmwareException.
            FittingType = UInt16.Parse(GetXElementValue(xmlData, "FittingType"));
            SerialNumber = UInt16.Parse(GetXElementValue(xmlData, "SerialNumber"));
            FittingKeyIndex = UInt16.Parse(GetXElementValue(xmlData, "FittingKeyIndex"));
            Spare1 = UInt16.Parse(GetXElementValue(xmlData, "Spare1"));
            // The explicit XElement to UInt32 cast throws ArgumentNullException, not
            // FirmwareException, when the element is missing.
            Spare2 = (UInt32)xmlData.Element("Spare2");
            DeviceID0 = (UInt32)xmlData.Element("DeviceID0");
            DeviceID1 = (UInt32)xmlData.Element("DeviceID1");
            // The array length is not checked here; the later payload size check catches a wrong
            // length.
            BluetoothAddress = ArrayStringSerializer.FromString(GetXElementValue(xmlData, "BluetoothAddress"), typeof(byte)) as byte[];
            Spare3 = ArrayStringSerializer.FromString(GetXElementValue(xmlData, "Spare3"), typeof(byte)) as byte[];
        }

        /// <summary>
        /// Encodes the payload into a byte array. 
        /// Encoding means that it can be placed into a file on the AirLink 2.0 board.
        /// </summary>
        protected override IEnumerable<byte> PayloadToBytes()
        {
            var payload = new List<byte>();

            // BitConverter writes in the host's byte order, so each field takes 2 or 4 bytes in
            // that order.
            payload.AddRange(BitConverter.GetBytes(FittingType));
            payload.AddRange(BitConverter.GetBytes(SerialNumber));
            payload.AddRange(BitConverter.GetBytes(FittingKeyIndex));
            payload.AddRange(BitConverter.GetBytes(Spare1));
            payload.AddRange(BitConverter.GetBytes(Spare2));
            payload.AddRange(BitConverter.GetBytes(DeviceID0));
            payload.AddRange(BitConverter.GetBytes(DeviceID1));
            payload.AddRange(BluetoothAddress);
            payload.AddRange(Spare3);

            // The result must keep the field order used by ParsePayload, so that writing and
            // reading the bytes gives the same values.
            return payload;
        }
    }
}
