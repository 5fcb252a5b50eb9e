/*
 * Reads a CLF stream. The stream is decrypted with ClfConverter.Decrypt and parsed as XML. Its
 * Certificate element is loaded into the Certificate property, and the root element goes to the
 * Parse(XElement) overload for the remaining content.
 */
using System.IO;
using System.Xml.Linq;

namespace CyveZo.Ratatosk
{
	internal class ClfParser : StripParser
	{
		public Certificate Certificate { get; private set; }

		/// <summary>
		/// This creates a firmware object from an encrypted CLF stream.
		/// </summary>
		/// <param name="stream">The stream holding the CLF.</param>
		internal ClfParser(Stream stream)
		{
			Extensions = new string[] { ".clf" };
			Parse(stream);
		}

		private void Parse(Stream inputStream)
		{
			using (Stream decryptedStream = ClfConverter.Decrypt(inputStream))
			{
				using (var reader = new StreamReader(decryptedStream))
				{
					var xml = XElement.Parse(reader.ReadToEnd());
					var xmlCert = xml.Element("Certificate");
					Certificate = Certificate.FromXml(xmlCert);
					Parse(xml);
				}
			}
		}

	}
}
