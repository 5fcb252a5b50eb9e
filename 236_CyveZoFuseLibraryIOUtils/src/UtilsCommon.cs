/*
 * Provides the primitives the DES and GZip helpers build on: reading a whole file into a byte
 * array, writing a byte array to a file, BinaryFormatter deserialization, and extracting a version
 * string from configuration XML.
 */
using System;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using System.Xml.Linq;

namespace CyveZo.Fuse.Library.IOUtils
{
    /// <summary>
    /// Common  class methods
    /// </summary>
    public static class UtilsCommon
    {
        /// <summary>
        /// These are the element and attribute names GetMarketVersion looks up; XML names are
        /// case-sensitive, so they must match the file exactly.
        /// </summary>
        private const string XML_VERSION_TAG = "Version";
        private const string XML_MAJOR = "Major";
        private const string XML_MINOR = "Minor";
        private const string XML_DATA_VERSION = "DataVersion";

        /// <summary>
        /// Reads Input Filename  to byte array
        /// </summary>
        /// <param name="inputFilename"> </param>
        public static byte[] ReadFileToByteArray(string inputFilename)
        {
            // FileMode.Open throws if the file does not exist.
            using (FileStream fs = new FileStream(inputFilename, FileMode.Open, FileAccess.Read))
            {
                // The buffer is sized once from the current file length, so an empty file returns
                // an empty array rather than null.
                byte[] data = new byte[fs.Length];
                int BytesToRead = (int)fs.Length;
                int ReadLenght = 0;
                // Read may return fewer bytes than requested, so the loop keeps reading at the
                // advancing offset until the buffer is full.
                while (BytesToRead > 0)
                {
                    int result = fs.Read(data, ReadLenght, BytesToRead);
                    // A zero result means end of file. If the file shrank after the buffer was
                    // sized, the loop stops and the unread tail of data stays zero.
                    if (result == 0) break;
                    ReadLenght += result;
                    BytesToRead -= result;
                }
                return data;
            }
        }

        /// <summary>
        /// Writes byte array to File
        /// </summary>
        /// <param name="data">Byte array</param>
        /// <param name="Filename">Output file name</param>
        public static void WriteByteArrayToFile(byte[] data, string Filename)
        {
            // Null or empty data returns before the FileStream is opened, so no file is created
            // and an existing file keeps its content. Otherwise, FileMode.Create creates the file
            // or truncates an existing one.
            if (data == null || data.Length == 0) return;
            using (FileStream fs = new FileStream(Filename, FileMode.Create, FileAccess.Write))
            {
                fs.Write(data, 0, data.Length);
                fs.Flush();
                fs.Close();
            }
        }

        /// <summary>
        /// Returns null for null input; otherwise the bytes must be BinaryFormatter output, such as
        /// the serialized objects the DES and GZip helpers produce.
        /// </summary>
        public static object ByteArrayToObject(byte[] data)
        {
            if (data == null)
                return null;

            BinaryFormatter bf = new BinaryFormatter();
            MemoryStream memStream = new MemoryStream(data);
            object retVal = bf.Deserialize(memStream);
            memStream.Close();
            return retVal;
        }

        /// <summary>
        /// Extracts the Market version from this 'xml format' 
        /// <Configuration>
        /// <Version Major = "1" Minor = "1" DataVersion = "1" />
        /// ..   
        /// </summary>
        /// <param name="marketFile">Market Configuration as XML Element, be aware this will not validate the XML as defined in the 'Market.xsd'</param>
        /// <returns></returns>
        /// <exception cref="ArgumentNullException">marketFile cannot be null</exception>
        public static string GetMarketVersion(this XElement marketFile)
        {
            string versionstring = string.Empty;
            if (marketFile == null) throw new ArgumentNullException(" marketFile cannot be null");
            try
            {
                // Element looks only at direct children of marketFile, so the element passed in
                // must be the Configuration root, not a deeper node.
                XElement versionInfo = marketFile.Element(XML_VERSION_TAG);
                if (versionInfo != null)
                {
                    XAttribute ver_major = versionInfo.Attribute(XML_MAJOR);
                    XAttribute ver_minor = versionInfo.Attribute(XML_MINOR);
                    XAttribute data_ver = versionInfo.Attribute(XML_DATA_VERSION);
                    // All three attributes are required: Major="2" Minor="0" DataVersion="15"
                    // gives "2.0.15", and if any one is missing the result stays an empty string.
                    if (ver_major != null && ver_minor != null && data_ver != null)
                        versionstring = string.Format("{0}.{1}.{2}", ver_major.Value, ver_minor.Value, data_ver.Value);
                }
            }
            catch
            {
                versionstring = string.Empty;
            }
            return versionstring;
        }
    }
}
