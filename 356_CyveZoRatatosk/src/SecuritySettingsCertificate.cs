using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;

// ReSharper disable CheckNamespace
namespace CyveZo.Ratatosk
// ReSharper restore CheckNamespace
{
    /// <summary>
    /// Security settings certificate class.
    /// </summary>
    [CLSCompliant(false)]
    public class SecuritySettingsCertificate : Certificate
    {
        /// <summary>
        /// Gets payload.
        /// </summary>
        public ushort[] Payload { get; private set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="SecuritySettingsCertificate"/> class.
        /// </summary>
        public SecuritySettingsCertificate()
        {
            CertificateType = CertificateTypes.SecuritySettings;
            // An empty payload lets a new instance serialise without null checks.
            Payload = new ushort[0];
        }

        /// <summary>
        /// Parse certificate payload.
        /// </summary>
        /// <param name="r">Binary reader.</param>
        protected override void ParsePayload(BinaryReader r)
        {
            var workItem = string.Empty;
            try
            {
                workItem = "Payload";
                // The word count comes from the certificate header, so the payload length varies;
                // with a count of zero the array is empty.
                Payload = r.ReadIntoArray(typeof(ushort), (int)PayloadSizeIn16BitWords) as ushort[];
            }
            catch (EndOfStreamException ex)
            {
                throw new FirmwareException(EndOfStreamMessage(workItem), ex);
            }
            catch (ObjectDisposedException ex)
            {
                throw new FirmwareException(IoProblemMessage(workItem), ex);
            }
            catch (IOException ex)
            {
                throw new FirmwareException(IoProblemMessage(workItem), ex);
            }
        }

        /// <summary>
        /// Payload to XML element.
        /// </summary>
        /// <returns>XML element of payload.</returns>
        protected override XElement PayloadToXml()
        {
            // The outer element wraps an inner one of the same name, which PayloadFromXml reads
            // back by name.
            return new XElement("Payload", new XElement("Payload", ArrayStringSerializer.ToString(Payload)));
        }

        /// <summary>
        /// Payload from XML.
        /// </summary>
        /// <param name="xmlData">XML data.</param>
        protected override void PayloadFromXml(XElement xmlData)
        {
            Payload = ArrayStringSerializer.FromString(GetXElementValue(xmlData, "Payload"), typeof(ushort)) as ushort[];
        }
        
        /// <summary>
        /// Convert payload to bytes.
        /// </summary>
        /// <returns>Payload as bytes.</returns>
        protected override IEnumerable<byte> PayloadToBytes()
        {
            // Each word becomes two bytes in host byte order, so the byte length is twice the
            // array length.
            return Payload.SelectMany(p => BitConverter.GetBytes(p));
        }
    }
}
