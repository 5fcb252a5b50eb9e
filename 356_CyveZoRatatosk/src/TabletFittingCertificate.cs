/*
 * Certificate type for tablet fittings. Its payload is five numeric fields followed by a UTF-8
 * user name padded to 20 bytes. The base Certificate drives the conversions: ParsePayload reads
 * the binary form, PayloadToBytes writes it, and PayloadToXml and PayloadFromXml map the same
 * fields to and from XML.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Xml.Linq;

namespace CyveZo.Ratatosk
{
	[CLSCompliant(false)]
	public class TabletFittingCertificate : Certificate
	{

		// members
		private string userName;
		private const int UserNameSize = 20;

		public ushort FittingType { get; private set; }

		public ushort SerialNumber { get; private set; }

		public ushort FittingKeyIndex { get; private set; }

		public ushort Spare1 { get; private set; }

		public uint Spare2 { get; private set; }

		public TabletFittingCertificate()
		{
			CertificateType = CertificateTypes.Tablet1Fitting;
			// 16 words make 32 bytes: four ushorts (8 bytes), one uint (4 bytes) and the 20-byte
			// name.
			PayloadSizeIn16BitWords = 16;
		}

		// properties
		public string UserName
		{
			get { return userName; }
			private set
			{
				// The limit counts UTF-8 bytes, not characters. A name of ten two-byte characters
				// is therefore already at the limit.
				int size = UTF8Encoding.UTF8.GetByteCount(value);
				if (size > UserNameSize)
					throw new ArgumentException(string.Format("Attempted to set {0} bytes. Limit is {1} bytes", size, UserNameSize), "value");
				userName = value;
			}
		}

		protected override void ParsePayload(BinaryReader r)
		{
			// Records which field is being read, so a truncated or failed stream reports the field
			// where reading broke.
			string field = string.Empty;
			try
			{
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
				field = "UserName";
				byte[] bytes = r.ReadIntoArray(typeof(byte), UserNameSize) as byte[];
				if (bytes != null)
				{
					// Trims off the zero padding after the name.
					UserName = Encoding.UTF8.GetString(bytes).Trim('\0');
				}
			}
			catch (EndOfStreamException ex)
			{
				throw new FirmwareException(EndOfStreamMessage(field), ex);
			}
			catch (ObjectDisposedException ex)
			{
				throw new FirmwareException(IoProblemMessage(field), ex);
			}
			catch (IOException ex)
			{
				throw new FirmwareException(IoProblemMessage(field), ex);
			}
		}

		protected override XElement PayloadToXml()
		{
			return new XElement("Payload",
					new XElement("FittingType", FittingType),
					new XElement("SerialNumber", SerialNumber),
					new XElement("FittingKeyIndex", FittingKeyIndex),
					new XElement("Spare1", Spare1),
					new XElement("Spare2", Spare2),
					new XElement("UserName", UserName)
					);
		}

		protected override void PayloadFromXml(XElement xmlData)
		{
			FittingType = ushort.Parse(GetXElementValue(xmlData, "FittingType"));
			SerialNumber = ushort.Parse(GetXElementValue(xmlData, "SerialNumber"));
			FittingKeyIndex = ushort.Parse(GetXElementValue(xmlData, "FittingKeyIndex"));
			Spare1 = ushort.Parse(GetXElementValue(xmlData, "Spare1"));
			Spare2 = (uint)xmlData.Element("Spare2");
			UserName = GetXElementValue(xmlData, "UserName");
		}

		protected override IEnumerable<byte> PayloadToBytes()
		{
			List<byte> bytes = new List<byte>();
			// Appends fields in the same order ParsePayload reads them. BitConverter writes in the
			// machine's byte order.
			bytes.AddRange(BitConverter.GetBytes(FittingType));
			bytes.AddRange(BitConverter.GetBytes(SerialNumber));
			bytes.AddRange(BitConverter.GetBytes(FittingKeyIndex));
			bytes.AddRange(BitConverter.GetBytes(Spare1));
			bytes.AddRange(BitConverter.GetBytes(Spare2));
			bytes.AddRange(Encoding.UTF8.GetBytes(UserName ?? string.Empty, UserNameSize));
			return bytes;
		}
	}
}
