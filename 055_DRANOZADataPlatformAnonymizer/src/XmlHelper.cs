/*
 * Deserializes an XML string into an object of type T using XmlSerializer, so T needs a public
 * parameterless constructor.
 */
using System.IO;
using System.Xml;
using System.Xml.Serialization;

namespace DRANOZA.DataPlatform.Anonymizer
{
    public class XmlHelper
    {
        public T DeserializeToObject<T>( string activeProductsXmlAsString ) where T : class
        {
            XmlSerializer xmlSerializer = new XmlSerializer( typeof( T ) );
            // DTDs are prohibited and no resolver is set, so a document with a DOCTYPE throws and
            // no external resource is loaded.
            XmlReaderSettings readerSettings = new XmlReaderSettings { DtdProcessing = DtdProcessing.Prohibit, XmlResolver = null };

            using ( TextReader reader = new StringReader( activeProductsXmlAsString ) )
            using ( XmlReader xmlReader = XmlReader.Create( reader, readerSettings ) ) {
                return (T)xmlSerializer.Deserialize( xmlReader );
            }
        }

    }
}
