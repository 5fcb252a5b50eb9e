/*
 * Reads the first child element under the Product root of a markets XML file in a Markets
 * subfolder of the source directory, and copies six of its attributes into string properties. The
 * two-argument constructor does all the loading when the object is built. The one-argument
 * constructor only stores the directory, so XmlFile and the module properties stay null. Load
 * failures surface as an XmlException. Failures while reading the element are only logged, and the
 * properties keep their defaults.
 */
using System;
using System.IO;
using System.Xml;
using System.Xml.Linq;
using System.Linq;
using FuseCACSharp.DataAccess;

namespace FuseCACSharp.BusinessObjects
{
    internal class BrandModule
    {
        private const string XML_FILE_NAME = "Markets.xml";
        private const string XML_FOLDER_NAME = "Markets";
        private MsiWrapper _msiwrapper;
        private string _xmlFile;
        internal string XmlFile { get => _xmlFile; set => _xmlFile = value; }
        internal string SuperModuleLocalId { get; set; }
        internal string SuperModuleName { get; set; }
        internal string SubModuleOneId { get; set; }
        internal string SubModuleTwoId { get; set; }
        internal string LocalId { get; set; }
        internal string NoahModuleName { get; set; }
        internal string SourceDir { get; set; }

        public BrandModule(string sourcedir)
        {
            SourceDir = sourcedir;
        }

        public BrandModule(string sourcedir, MsiWrapper msiwrapper)
        {
            // The Markets folder is appended here, so SourceDir differs from the argument:
            // "C:\src" gives SourceDir "C:\src\Markets" and XmlFile "C:\src\Markets\Markets.xml".
            SourceDir = Path.Combine(sourcedir, XML_FOLDER_NAME);
            _xmlFile = Path.Combine(SourceDir, XML_FILE_NAME);
            _msiwrapper = msiwrapper;
            XDocument doc = new XDocument();
            try
            {
                doc = XDocument.Load(_xmlFile);
                Logger.Instance().Write("LoadMarketData: xml file loaded OK");
                GetModuleInfo(doc);
            }
            catch
            {
                // Any exception in the try block is replaced by this one with a fixed message,
                // including a missing file or a logger error, and the original exception is not
                // attached.
                throw new XmlException("Invalid XML format in markets file.");
            }
        }

        private bool GetModuleInfo(XDocument doc)
        {
            try
            {
                // If the root is not named Product, Element returns null and this throws
                // NullReferenceException. If Product has no child elements, First throws
                // InvalidOperationException. Both are handled by the catch below.
                XElement node = doc.Element("Product").Elements().First();
                if (node != null)
                {
                    // Each attribute that is absent becomes an empty string rather than null, so
                    // callers can tell a read element from a failed read.
                    SuperModuleLocalId = (node.Attribute("SuperModuleLocalId") != null) ? node.Attribute("SuperModuleLocalId").Value : string.Empty;
                    SuperModuleName = (node.Attribute("SuperModuleName") != null) ? node.Attribute("SuperModuleName").Value : string.Empty;
                    SubModuleOneId = (node.Attribute("SubModuleOneId") != null) ? node.Attribute("SubModuleOneId").Value : string.Empty;
                    SubModuleTwoId = (node.Attribute("SubModuleTwoId") != null) ? node.Attribute("SubModuleTwoId").Value : string.Empty;
                    LocalId = (node.Attribute("LocalId") != null) ? node.Attribute("LocalId").Value : string.Empty;
                    NoahModuleName = (node.Attribute("NoahModuleName") != null) ? node.Attribute("NoahModuleName").Value : string.Empty;
                }

            }
            catch (Exception e)
            {
                Logger.Instance().Write("Get Module Info Failed due to: " + e.Message);
                // The constructor ignores this result, so after a failure every module property is
                // still null.
                return false;
            }
            return true;
        }
    }
}
