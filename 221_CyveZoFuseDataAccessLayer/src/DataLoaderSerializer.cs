/*
 * Saves objects to XML files and reads them back with XmlSerializer, with helpers that build the
 * namespace set used when writing. SaveFile without a namespace argument passes a set holding only
 * an empty prefix mapped to an empty namespace. That keeps XmlSerializer from adding its usual xsi
 * and xsd declarations to the root element. SaveFile lets write failures propagate, whereas
 * LoadFile turns a missing file or any read or parse failure into default(T) and a false success
 * flag. XmlNameSpace is the plain prefix and namespace pair that the list overload of
 * CreateNameSpace consumes.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;

namespace CyveZo.Fuse.DataAccessLayer
{
    /// <summary>
    ///  This class contains methods to serialize / deserialize any object as an XML
    /// </summary>
    public class DataLoaderSerializer
    {
        /// <summary>
        /// Creates a name space used for serializing and deserializing xml
        /// </summary>
        /// <param name="prefix">The prefix to be used for the name space</param>
        /// <param name="nameSpace">The namespace to be used.</param>
        /// <returns>
        /// The XmlSerializer Namespace object
        /// </returns>
        public static XmlSerializerNamespaces CreateNameSpace(string prefix, string nameSpace)
        {
            return CreateNameSpace(new List<XmlNameSpace> { new XmlNameSpace(prefix, nameSpace) });
        }

        /// <summary>
        /// Creates a name space used for serializing and deserializing xml
        /// </summary>
        /// <param name="xmlNameSpaces">The list of XmlNameSpace objects used to build the namespace</param>
        /// <returns>
        /// The XmlSerializer Namespace object
        /// </returns>
        public static XmlSerializerNamespaces CreateNameSpace(List<XmlNameSpace> xmlNameSpaces)
        {
            XmlSerializerNamespaces _nameSpace = new XmlSerializerNamespaces();

            // A null list yields an empty namespace set rather than an exception. A null item
            // inside the list, however, throws NullReferenceException when its Prefix is read.
            if (xmlNameSpaces != null)
            {
                xmlNameSpaces.ForEach(a =>
                {
                    // Null, empty or whitespace-only prefixes and namespaces are each replaced by
                    // an empty string, e.g. (null, "  ") is added as ("", ""), the same pair that
                    // SaveFile(file, fileName) uses.
                    _nameSpace.Add((a.Prefix != null && !String.IsNullOrWhiteSpace(a.Prefix)) ? a.Prefix : String.Empty,
                                    (a.NameSpace != null && !String.IsNullOrWhiteSpace(a.NameSpace)) ? a.NameSpace : String.Empty);
                });
            }

            return _nameSpace;
        }

        /// <summary>
        /// Serializes the object to an XML and saves it as a file
        /// </summary>
        /// <typeparam name="T">Generic Type that specifies the object type specific to this method</typeparam>
        /// <param name="file">The object of referece that needs to be serialized beeing an instance of Type of the generic type provided</param>
        /// <param name="fileName">The file to be serialized as Xml consists of the fully qualified path and extension too</param>
        /// <returns>
        /// Indicates if the serialization was successful of not
        /// </returns>
        public static bool SaveFile<T>(T file, string fileName)
        {
            XmlSerializerNamespaces _nameSpace = CreateNameSpace(string.Empty, string.Empty);
            return SaveFile(file, fileName, _nameSpace);
        }

        /// <summary>
        /// Serializes the object to Xml and saves it as a file
        /// </summary>
        /// <typeparam name="T">Generic Type that specifies the object type specific to this method</typeparam>
        /// <param name="file">The object of referece that needs to be serialized beeing an instance of Type of the generic type provided</param>
        /// <param name="fileName">The file to be serialized as Xml consists of the fully qualified path and extension too</param>
        /// <param name="nameSpace">The XmlSerializerNamespaces used to create the XML file.</param>
        /// <returns>
        /// Indicates if the serialization was successful of not
        /// </returns>
        public static bool SaveFile<T>(T file, string fileName, XmlSerializerNamespaces nameSpace)
        {
            StreamWriter _writer = null;
            bool _success = false;

            try
            {
                // StreamWriter creates the file or overwrites an existing one. Only its underlying
                // stream is written to, so the serializer writes the XML in its own default
                // encoding and the writer adds nothing.
                _writer = new StreamWriter(fileName);
                new XmlSerializer(typeof(T)).Serialize(_writer.BaseStream, file, nameSpace);
                _success = true;
            }
            finally
            {
                // There is no catch, so a failure to open or serialize leaves the exception to the
                // caller after the writer is closed; the method therefore returns true whenever it
                // returns at all.
                if (_writer != null)
                {
                    _writer.Close();
                }
            }

            return _success;
        }

        /// <summary>
        /// Deserializes the XML file to the object and returns the populated object. 
        /// The method checks if the file exists and returns the defauls instance if
        /// the file is missing, or the deserialization throws an exception.
        /// </summary>
        /// <typeparam name="T">Generic Type that specifies the object type specific to this method</typeparam>
        /// <param name="fileName">The file to be deserialized as Xml consists of the fully qualified path and extension too</param>
        /// <returns>
        /// An instance of Type defined by the generic parameter that is constucted as per the Xml File specified.
        /// ?.default if the file does not exists or the xml cannot be properly deserialized to the object.
        /// </returns>
        public static T LoadFile<T>(string fileName)
        {
            Boolean _success = false;
            // The success flag is discarded, so callers of this overload cannot tell a failure
            // from a stored default(T), e.g. null for a reference type.
            return LoadFile<T>(fileName, out _success);
        }

        /// <summary>
        /// Deserializes the XML file to the object and returns the populated object. 
        /// The method checks if the file exists and returns the defauls instance if
        /// the file is missing, or the deserialization throws an exception.
        /// </summary>
        /// <typeparam name="T">Generic Type that specifies the object type specific to this method</typeparam>
        /// <param name="fileName">The file to be deserialized as Xml consists of the fully qualified path and extension too</param>
        /// <param name="success">if the load was successful and the object is a valid instance</param>
        /// <returns>
        /// An instance of Type defined by the generic parameter that is constucted as per the Xml File specified
        /// ?.default if the file does not exists or the xml cannot be properly deserialized to the object.
        /// </returns>
        public static T LoadFile<T>(string fileName, out Boolean success)
        {

            // File.Exists returns false for a null, empty or inaccessible path as well as for a
            // missing file, so all of these skip straight to the default result.
            if (File.Exists(fileName))
            {
                StreamReader _reader = null;

                try
                {
                    _reader = new StreamReader(fileName);
                    // A root element that does not fit T, malformed XML, or a result that cannot
                    // be cast to T all throw here and are caught below.
                    T obj = (T) 
                        new XmlSerializer(typeof(T)).Deserialize(_reader.BaseStream);
                    success = true;
                    return obj;
                }
                catch
                {
                    // Ignore
                    success = false;
                    // The catch takes every exception, including an unreadable or locked file, and
                    // reports it only through success being false.
                    return default(T);
                }
                finally
                {
                    // This runs after the return value has been taken in either branch, so the
                    // file is closed before the caller receives the object.
                    if (_reader != null)
                    {
                        _reader.Close();
                    }
                }
            }

            success = false;
            return default(T);
        }

        public class XmlNameSpace
        {
            public string Prefix { get; set; }
            public string NameSpace { get; set; }

            /// <summary>
            /// Constructor with default values for Prefix and Namespace.
            /// </summary>
            public XmlNameSpace()

            {
                // Both values start empty, which CreateNameSpace treats the same as blank, so a
                // default-constructed instance adds an empty prefix and namespace.
                this.Prefix = string.Empty;
                this.NameSpace = string.Empty;
            }

            /// <summary>
            /// Constructor with 2 parameters, used to create the XmlNameSpace
            /// </summary>
            /// <param name="prefix">The prefix for the namespace</param>
            /// <param name="nameSpace">The name space.</param>
            public XmlNameSpace(string prefix, string nameSpace)
            {
                // Values are stored as given, null included; blanks are only normalised later when
                // CreateNameSpace reads them.
                this.Prefix = prefix;
                this.NameSpace = nameSpace;
            }
        }
    }
}
