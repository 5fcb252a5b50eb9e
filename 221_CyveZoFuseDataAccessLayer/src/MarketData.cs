/*
 * Holds a market tree read from or written to XML by XmlSerializer: a Market root with an ID and
 * Families, each family with Products, and each product with one Programs element. The
 * constructors create empty collections and objects, so a freshly built or partly filled tree has
 * no null children to check. AlgoName is worked out from a product's ID and is never written to
 * XML.
 */
using System.Collections.ObjectModel;
using System.Xml.Serialization;
using CyveZo.Fuse.Common;

namespace CyveZo.Fuse.DataAccessLayer 
{    
    [System.Serializable]
    [XmlRoot("Market")]
    public class MarketData
    {
        [XmlAttribute("ID")]
        public string ID { get; set; }

        [XmlArrayItem("Family")]
        [XmlArray("Families")]
        public ObservableCollection<MarketFamily> Families { get; set; }

        public MarketData()
        {
            this.Families = new ObservableCollection<MarketFamily>();
        }
    }

    [System.Serializable]
    public class MarketFamily
    {
        [XmlAttribute("Name")]
        public string Name { get; set; }

        [XmlAttribute("IsPL")]
        public short IsPL { get; set; }
      
        [XmlArrayItem("Product")]
        [XmlArray("Products")]
        public ObservableCollection<MarketProduct> MarketProducts { get; set; }

        public MarketFamily()
        {
            this.MarketProducts = new ObservableCollection<MarketProduct>();
        }
    }

    [System.Serializable]
    public class MarketProduct
    {        
        [XmlAttribute("Name")]
        public string Name { get; set; }

        [XmlAttribute("ID")]
        public string ID { get; set; }

        [XmlIgnore]
        public string AlgoName
        {
            get
            {
                // Takes the second dot-separated part only when there are at least three, so
                // "a.b.c" gives "b", while "a.b" leaves it empty and it is worked out again on the
                // next read. Once filled, it stays the same even if ID changes.
                if (string.IsNullOrEmpty(algoName) && !string.IsNullOrEmpty(ID))
                {
                    string[] splittedID = ID.Split('.');
                    if (splittedID.Length > 2)
                    {
                        algoName = splittedID[1];
                    }
                }
                return algoName;
            }
        }

        /// <summary>
        /// Starts empty, so the getter's null-or-empty check always triggers the first derivation.
        /// </summary>
        private string algoName = string.Empty;

        [XmlAttribute("MaxProgramNumber")]
        public short MaxProgramCount { get; set; }

        [XmlAttribute("DisplayMode")]
        public ProductSelectionDisplayMode DisplayMode { get; set; }

        [XmlElement("Programs")]
        public MarketPrograms Programs { get; set; }

        public MarketProduct()
        {                                     
            // Used when the XML has no DisplayMode attribute.
            this.DisplayMode = ProductSelectionDisplayMode.List;
            // If the XML has no Programs element, this empty instance stays in place.
            this.Programs = new MarketPrograms();
        }
    }

    [System.Serializable]
    public class MarketPrograms
    {
        /// <summary>
        /// If the XML has no P1 attribute, P1 stays null, and the same holds for P2 to P4.
        /// </summary>
        [XmlAttribute("P1")]
        public string P1 { get; set; }

        [XmlAttribute("P2")]
        public string P2 { get; set; }

        [XmlAttribute("P3")]
        public string P3 { get; set; }

        [XmlAttribute("P4")]
        public string P4 { get; set; }
    }
}
