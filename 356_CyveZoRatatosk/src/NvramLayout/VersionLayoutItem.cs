using System;
using System.Globalization;
using System.Xml.Linq;
using CyveZo.XPlatform.BleIdentifier;
using CyveZo.XPlatform.Transform.Enums;
using CyveZo.XPlatform.Transform.Parsers;

namespace CyveZo.Ratatosk.NvramLayout
{
    /// <summary>
    /// This layout item holds the TDI, CDI and FDI version data.
    /// </summary>
    public class VersionLayoutItem : VariableSizeLayoutItem
    {
        private const string XmlPlatformAttribute = "Platform";
        private const string XmlTdiMajorVersionAttribute = "TdiMajorVersion";
        private const string XmlTdiMinorVersionAttribute = "TdiMinorVersion";
        private const string XmlCdiVersionAttribute = "CdiVersion";
        private const string XmlFdiVersionAttribute = "FdiVersion";
        private const string XmlVersionSchemeAttribute = "VersionScheme";

        /// <summary>
        /// Gets or sets the <see cref="AlgoPackage"/>
        /// </summary>
        [CLSCompliant(false)]
        public AlgoPackage SoftwarePlatform { get; set; }

        /// <summary>
        /// All four version parts are capped at 99, so each fits in two decimal digits and a byte.
        /// </summary>
        private byte _tdiMajorVersion;

        /// <summary>
        /// Gets or sets the TDI major version, Only supports 0-99.
        /// </summary>
        public byte TdiMajorVersion
        {
            get { return _tdiMajorVersion; }
            set
            {
                if (value > 99)
                {
                    throw new ArgumentOutOfRangeException(XmlTdiMajorVersionAttribute, value, "Value cannot be larger than 99");
                }
                _tdiMajorVersion = value;
            }
        }

        private byte _tdiMinorVersion;
        /// <summary>
        /// Gets or sets the TDI Minor version, Only supports 0-99.
        /// </summary>
        public byte TdiMinorVersion
        {
            get { return _tdiMinorVersion; }
            set
            {
                if (value > 99)
                {
                    throw new ArgumentOutOfRangeException(XmlTdiMinorVersionAttribute, value, "Value cannot be larger than 99");
                }
                _tdiMinorVersion = value;
            }
        }


        private byte _cdiVersion;
        /// <summary>
        /// Gets or sets the CDI version, Only supports 0-99.
        /// </summary>
        public byte CdiVersion
        {
            get { return _cdiVersion; }
            set
            {
                if (value > 99)
                {
                    throw new ArgumentOutOfRangeException(XmlCdiVersionAttribute, value, "Value cannot be larger than 99");
                }
                _cdiVersion = value;
            }
        }
        
        private byte _fdiVersion;
        /// <summary>
        /// Gets or sets the FDI version, Only supports 0-99. This number is feature dependent.
        /// </summary>
        public byte FdiVersion
        {
            get { return _fdiVersion; }
            set
            {
                if (value > 99)
                {
                    throw new ArgumentOutOfRangeException(XmlFdiVersionAttribute, value, "Value cannot be larger than 99");
                }
                _fdiVersion = value;
            }
        }

        /// <summary>
        /// Gets the version as the <see cref="Version"/> type.
        /// </summary>
        public Version Version
        {
            get
            {
                // The Version is built fresh on every read, so changing a part is reflected at
                // once.
                return new Version(TdiMajorVersion, TdiMinorVersion, CdiVersion, FdiVersion);
            }
        }

        private VersionScheme _versionScheme;
        /// <summary>
        /// Gets or sets the <see cref="VersionScheme"/>.
        /// </summary>
        [CLSCompliant(false)]
        public VersionScheme VersionScheme
        {
            get { return _versionScheme; }
            set
            {
                // FourPart is the only accepted scheme; setting anything else, including a scheme
                // read from memory or XML, throws.
                if (value != VersionScheme.FourPart)
                {
                    throw new ArgumentOutOfRangeException(XmlVersionSchemeAttribute, value, "Value can only be VersionScheme.FourPart");
                }

                _versionScheme = value;
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="VersionLayoutItem"/> class.
        /// </summary>
        public VersionLayoutItem()
            : base("VersionLayoutItem", 0, 16, false)
        {
            // Goes through the setter so the range check runs even for the default.
            VersionScheme = VersionScheme.FourPart;
        }

        /// <summary>
        /// Returns a string representation of the current object.
        /// </summary>
        /// <returns>
        /// A <see cref="string"/> that represents the current object.
        /// </returns>
        public override string ToString()
        {
            return new DcVersion(VersionScheme, SoftwarePlatform, new Version(TdiMajorVersion, TdiMinorVersion, CdiVersion, FdiVersion)).ToString();
        }

        /// <summary>
        /// Called after data has been read from the memory space.
        /// </summary>
        public override void AfterRead()
        {
            // Only the first 12 bytes of the 16-byte item hold the encoded version.
            DcVersion dcVersion = new DcVersionParser().FromBytes(GetRange(0, 12));

            // The scheme is assigned first, so a non-FourPart value in memory throws before any
            // other field changes; a part above 99 also throws, leaving earlier fields already
            // updated.
            VersionScheme = dcVersion.VersionScheme;
            SoftwarePlatform = dcVersion.Platform;
            TdiMajorVersion = dcVersion.TdiMajorVersion;
            TdiMinorVersion = dcVersion.TdiMinorVersion;
            CdiVersion = dcVersion.CdiVersion;
            FdiVersion = dcVersion.FdiVersion;
        }

        /// <summary>
        /// Called before data is written to the memory space.
        /// </summary>
        public override void BeforeWrite()
        {
            DcVersion dcVersion = new DcVersion(VersionScheme, SoftwarePlatform, new Version(TdiMajorVersion, TdiMinorVersion, CdiVersion, FdiVersion));
            DcVersionParser dcVersionParser = new DcVersionParser();

            // The version bytes are placed before the base call so they are part of the data the
            // base class writes and checks.
            SetRange(0, dcVersionParser.ToBytes(dcVersion));

            base.BeforeWrite();
        }

        /// <summary>
        /// Writes the current item to xml.
        /// </summary>
        /// <param name="xml">The container to write to.</param>
        protected override void WriteSpecific(XElement xml)
        {
            // Enum values are written as their numeric byte value with the invariant culture, so
            // ReadSpecific can parse them back with byte.TryParse.
            xml.Add(new XAttribute(XmlVersionSchemeAttribute, ((byte)VersionScheme).ToString(CultureInfo.InvariantCulture)));
            xml.Add(new XAttribute(XmlPlatformAttribute, ((byte)SoftwarePlatform).ToString(CultureInfo.InvariantCulture)));
            xml.Add(new XAttribute(XmlTdiMajorVersionAttribute, TdiMajorVersion.ToString(CultureInfo.InvariantCulture)));
            xml.Add(new XAttribute(XmlTdiMinorVersionAttribute, TdiMinorVersion.ToString(CultureInfo.InvariantCulture)));
            xml.Add(new XAttribute(XmlCdiVersionAttribute, CdiVersion.ToString(CultureInfo.InvariantCulture)));
            xml.Add(new XAttribute(XmlFdiVersionAttribute, FdiVersion.ToString(CultureInfo.InvariantCulture)));
        }

        /// <summary>
        /// Reads the layout item from xml.
        /// </summary>
        /// <param name="xml">The source to read from.</param>
        protected override void ReadSpecific(XElement xml)
        {
            // The scheme is read first, so an XML file with another scheme is rejected before the
            // version parts are read.
            VersionScheme = (VersionScheme)(ReadValue(xml, XmlVersionSchemeAttribute));
            SoftwarePlatform = (AlgoPackage)(ReadValue(xml, XmlPlatformAttribute));
            TdiMajorVersion = ReadValue(xml, XmlTdiMajorVersionAttribute);
            TdiMinorVersion = ReadValue(xml, XmlTdiMinorVersionAttribute);
            CdiVersion = ReadValue(xml, XmlCdiVersionAttribute);
            FdiVersion = ReadValue(xml, XmlFdiVersionAttribute);
        }

        /// <summary>
        /// A missing attribute throws InvalidOperationException, while a present value outside
        /// 0-255 or not numeric throws LayoutException.
        /// </summary>
        private byte ReadValue(XElement xml, string elementName)
        {
            string elementValue = ParseAttribute(xml, elementName);
            if (elementValue == null)
            {
                throw new InvalidOperationException("Attribute " + elementName + " not found in xml");
            }

            byte result;
            if (!byte.TryParse(elementValue, out result))
            {
                throw new LayoutException("Illegal layout for attribute " + elementName);
            }
            return result;
        }
    }
}
