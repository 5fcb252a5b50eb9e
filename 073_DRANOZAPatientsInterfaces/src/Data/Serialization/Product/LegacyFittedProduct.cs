/*
 * Maps the legacy Product root element, which FittingItem tries only when no ActiveProduct root is
 * found for a left or right fitting. It holds programs, accessory programs, HIFeatures,
 * calibration data and an ADL element, plus device attributes; several of these use different CLR
 * types than in FittedProductData, such as string network addresses and a DateTime warranty end
 * date.
 */
using CyveZo.XPlatform.Common;
using System;
using System.Xml.Serialization;

namespace DRANOZA.Patients.Interfaces.Data.Serialization.Product
{
    /// <summary>
    /// Class for serialize LegacyFittedProduct
    /// XmlRoot
    /// -> Programs -> Program-> Features + Gains + MPO 
    /// </summary>
    [XmlRoot(ElementName = "Product")]
    public class LegacyFittedProduct : FittingData
    {
        [XmlElement(ElementName = "Programs")]
        public LegacyPrograms Programs { get; set; }

        [XmlElement(ElementName = "AccessoryPrograms")]
        public AccessoryPrograms AccessoryPrograms { get; set; }

        [XmlElement(ElementName = "HIFeatures")]
        public LegacyHIFeatures HIFeatures { get; set; }

        /// <summary>
        /// Same CalibrationData type as the ActiveProduct layout, so Data entries parse the same
        /// way.
        /// </summary>
        [XmlElement(ElementName = "CalibrationData")]
        public CalibrationData CalibrationData { get; set; }

        [XmlElement(ElementName = "ADL")]
        public LegacyADL ADL { get; set; }

        /// <summary>
        /// These match unprefixed attributes literally named xsi and xsd.
        /// </summary>
        [XmlAttribute(AttributeName = "xsi")]
        public string Xsi { get; set; }

        [XmlAttribute(AttributeName = "xsd")]
        public string Xsd { get; set; }

        [XmlAttribute(AttributeName = "EarSide")]
        public string Side { get; set; }

        [XmlAttribute(AttributeName = "MajorVersion")]
        public int MajorVersion { get; set; }

        [XmlAttribute(AttributeName = "MinorVersion")]
        public int MinorVersion { get; set; }

        [XmlAttribute(AttributeName = "Name")]
        public string Name { get; set; }

        [XmlAttribute(AttributeName = "Driver")]
        public string Driver { get; set; }

        /// <summary>
        /// Parsed as an XML dateTime; other text makes deserialization throw, and a missing
        /// attribute leaves DateTime.MinValue.
        /// </summary>
        [XmlAttribute(AttributeName = "WarrantyEndDate")]
        public DateTime WarrantyEndDate { get; set; }

        /// <summary>
        /// BinauralCorrection is text here, while OtherData parses its own as short.
        /// </summary>
        [XmlAttribute(AttributeName = "BinauralCorrection")]
        public string BinauralCorrection { get; set; }

        /// <summary>
        /// Kept as text, unlike the int addresses of FittedProductData.
        /// </summary>
        [XmlAttribute(AttributeName = "NetworkAddress")]
        public string NetworkAddress { get; set; }

        [XmlAttribute(AttributeName = "OtherNetworkAddress")]
        public string OtherNetworkAddress { get; set; }

        [XmlAttribute(AttributeName = "ProgramInterface")]
        public string ProgramInterface { get; set; }

        [XmlAttribute(AttributeName = "RawDFSData")]
        public string RawDFSData { get; set; }

        [XmlAttribute(AttributeName = "MaximumPrograms")]
        public int MaximumPrograms { get; set; }

        [XmlAttribute(AttributeName = "PowerBands")]
        public int PowerBands { get; set; }

        [XmlAttribute(AttributeName = "VCEnabled")]
        public bool VCEnabled { get; set; }

        [XmlAttribute(AttributeName = "PBEnabled")]
        public bool PBEnabled { get; set; }

        [XmlAttribute(AttributeName = "SatisfyPerDay")]
        public int SatisfyPerDay { get; set; }

        [XmlAttribute(AttributeName = "SatisfyDurationPeriod")]
        public int SatisfyDurationPeriod { get; set; }

        [XmlAttribute(AttributeName = "ConnectionAuthenthicationToken")]
        public string ConnectionAuthenthicationToken { get; set; }

        [XmlIgnore]
        public override DataType DataType
        {
            get
            {
                // Same mapping as FittedProductData: null Side or any EarSide other than Left
                // gives RightFitting; "Left" gives LeftFitting; text that is neither a member name
                // nor a number makes Enum.Parse throw ArgumentException when the property is read.
                return Side != null && (EarSide)Enum.Parse(typeof(EarSide), Side) == EarSide.Left ?
                    DataType.LeftFitting :
                    DataType.RightFitting;
            }
        }
    }
}
