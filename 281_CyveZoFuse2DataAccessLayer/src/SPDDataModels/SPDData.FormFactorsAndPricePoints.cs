/*
 * Models the SPDProductData XML root with its form factor and price point entries for
 * XmlSerializer. Form factors and price points each turn their number into a power of two, so each
 * maps to one bit. Form factors keep that bit as a decimal BigInteger string so it can exceed 64
 * bits.
 */
using System.Collections.Generic;
using System.Numerics;
using System.Xml.Serialization;
using CyveZo.XPlatform.BleIdentifier;

namespace CyveZo.Fuse2.DataAccessLayer.SPDDataModels
{
    [System.Serializable]
    [XmlRoot("SPDProductData")]
    public class SPDData
    {
        [XmlAttribute("AlgoPackageName")]
        public string AlgoPackageName { get; set; }

        [XmlAttribute("AlgoPackage")]
        public AlgoPackage AlgoPackage { get; set; }

        [XmlElement("Version")]
        public SPDDataVersion DataVersion { get; set; }

        [XmlElement("StandardSPDFiles")]
        public SPDStandardProduct StandardSPDFiles { get; set; }

        [XmlArray("PricePoints")]
        [XmlArrayItem("PricePoint")]
        public List<SPDPricePoint> PricePoints { get; set; }

        [XmlArray("FormFactors")]
        [XmlArrayItem("FormFactor")]
        public List<SPDFormFactor> FormFactors { get; set; } 

        [XmlElement("ProductFeatures")]
        public ProductFeatures ProductFeatures { get; set; }

        [XmlElement("ProgramFeatures")]
        public ProgramFeatures ProgramFeatures { get; set; }          

        [XmlArray("ProductTargetOffsets")]
        [XmlArrayItem("ProductTargetOffset")]
        public List<ProductTargetOffsets> ProductTargetOffsets { get; set;}

        /// <summary>
        /// All lists and most child objects start empty rather than null; StandardSPDFiles and the
        /// two algo package attributes stay unset.
        /// </summary>
        public SPDData()
        {
            this.DataVersion = new SPDDataVersion();
            this.ProgramFeatures = new ProgramFeatures();
            this.ProductFeatures = new ProductFeatures();
            this.FormFactors = new List<SPDFormFactor>();
            this.PricePoints = new List<SPDPricePoint>();
            this.ProductTargetOffsets = new List<ProductTargetOffsets>();
        }
    }

    [System.Serializable]
    public class SPDFormFactor
    {
        [XmlAttribute("HWPlatform")]
        public HardwarePlatform HwPlatform { get; set; }

        [XmlAttribute("Type")]
        public FormFactor FormFactorType { get; set; }

        [XmlAttribute("BatterySize")]
        public BatterySize BatterySize { get; set; }

        [XmlAttribute("MicroPhone")]
        public MicrophoneConfiguration MicConfiguration { get; set; }

        [XmlAttribute("IsWireless")]
        public bool IsWireless { get; set; }

        [XmlAttribute("ModelExtension")]
        public ModelExtension Extension { get; set; }

        [XmlAttribute("DeviceConfiguration")]
        public DeviceConfiguration DeviceConfig { get; set; }

        [XmlAttribute("ID")]
        public int Id { get; set; }

        [XmlAttribute("FormFactorName")]
        public string Name { get; set; }

        /// <summary>
        /// Unique bit identifer for form factor(Bit values represent: 2^(ID-1)
        /// </summary>
        private string _FormFactorFilterString;

        /// <summary>
        /// Numeric form of the filter string, zero until a value is set or parsed.
        /// </summary>
        private BigInteger _FF;

        /// <summary>
        /// Serialized as the FF attribute; the getter and setter keep this string and _FF in step.
        /// </summary>
        [XmlAttribute("FF")]
        public string FormFactorFilterString
        {
            get
            {
                // Caches the text of _FF. An instance that was never set therefore serializes FF
                // as "0".
                if (string.IsNullOrEmpty(_FormFactorFilterString))
                {
                    _FormFactorFilterString = _FF.ToString();
                }
                
                return _FormFactorFilterString;
            }
            set
            {
                _FormFactorFilterString = value;
                // A null or empty value keeps the previous _FF, so the getter then returns that
                // number's text.
                if (!string.IsNullOrEmpty(_FormFactorFilterString))
                {
                    // If parsing fails, TryParse sets _FF to zero while the string keeps the text
                    // as given.
                    BigInteger.TryParse(_FormFactorFilterString, out _FF);
                }
            }
        }

        public SPDFormFactor()
        {
        }

        /// <summary>
        /// Writes 2^(Id-1) through the property setter, so _FF is updated too. For example, Id 3
        /// gives power 2, value 4 and FF "4".
        /// </summary>
        public void SetFormFactorValue()
        {
            // Id 0 maps to power 0 and value 1, the same result as Id 1.
            double power = Id == 0 ? 0 : Id - 1;
            double value = System.Math.Pow(2, power);
            // A double holds powers of two exactly up to 2^1023, so Ids up to 1024 convert to
            // BigInteger without rounding.
            var intialValue = new BigInteger(value);

            FormFactorFilterString = intialValue.ToString();
        }
    }

    [System.Serializable]
    public class SPDPricePoint 
    {
        [XmlAttribute("PricePoint")]
        public PricePoint PricePoint { get; set; }

        [XmlArray("Accessories")]
        [XmlArrayItem("Accessory")]
        public List<SPDAccessory> SupportedAccessories { get; set; }

        /// <summary>
        /// Not serialized. Computed as 2^(n-1) from the enum's integer value n, so 1 gives 1 and 3
        /// gives 4.
        /// </summary>
        [XmlIgnore]
        public long FilterValue
        {
            get
            {
                // For enum value 0, Math.Pow returns 0.5, which the long cast truncates to 0.
                return (long) System.Math.Pow(2, ((int)PricePoint) - 1);
            }
        }

        /// <summary>
        /// Starts with an empty accessory list so callers can add to it without a null check.
        /// </summary>
        public SPDPricePoint()
        {
            this.SupportedAccessories = new List<SPDAccessory>();
        }
    }
}
