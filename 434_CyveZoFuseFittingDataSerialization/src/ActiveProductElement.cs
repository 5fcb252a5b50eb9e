using System;
using System.Collections.ObjectModel;
using System.Xml.Serialization;
using CyveZo.Fuse.Common;

namespace CyveZo.Fuse.FittingDataSerialization
{
    /// <summary>
    /// The fitted product of one ear: its identity, instrument settings, features, programs and
    /// data logging.
    /// </summary>
    [Serializable]
    [XmlRoot("Product")]
    public class ActiveProductElement
    {
        public ActiveProductElement()
        {
            MajorVersion = 2;
            Features = new ObservableCollection<FeatureData>();
            Programs = new ObservableCollection<ProgramData>();
            AccessoryPrograms = new ObservableCollection<ProgramData>();
            UICalibrationData = new ObservableCollection<Data>();
            ADL = new ADLSavedData();
        }

        [XmlAttribute("ID")]
        public string ID { get; set; }
        [XmlAttribute("Name")]
        public string Name { get; set; }
        [XmlAttribute("EarSide")]
        public EarSide EarSide { get; set; }
        [XmlAttribute("MajorVersion")]
        public int MajorVersion { get; set; }
        [XmlAttribute("MinorVersion")]
        public int MinorVersion { get; set; }
        [XmlAttribute("Driver")]
        public string Driver { get; set; }
        [XmlAttribute("SerialNumber")]
        public string SerialNumber { get; set; }
        [XmlAttribute("NetworkAddress")]
        public string NetworkAddress { get; set; }
        [XmlAttribute("OtherNetworkAddress")]
        public string OtherNetworkAddress { get; set; }
        [XmlAttribute("ProgramInterface")]
        public string ProgramInterface { get; set; }
        [XmlAttribute("PowerBands")]
        public int PowerBands { get; set; }
        [XmlAttribute("WarrantyEndDate")]
        public DateTime WarrantyEndDate { get; set; }
        [XmlAttribute("VCEnabled")]
        public bool VCEnabled { get; set; }
        [XmlAttribute("PBEnabled")]
        public bool PBEnabled { get; set; }
        [XmlAttribute("SatisfyPerDay")]
        public short SatisfyPerDay { get; set; }
        [XmlAttribute("SatisfyDurationPeriod")]
        public short SatisfyDurationPeriod { get; set; }
        [XmlElement("RawDFSData")]
        public string RawDFSData { get; set; }
        [XmlArray("UICalibrationData")]
        [XmlArrayItem("Data")]
        public ObservableCollection<Data> UICalibrationData { get; set; }
        [XmlArray("HIFeatures")]
        [XmlArrayItem("Feature")]
        public ObservableCollection<FeatureData> Features { get; set; }
        [XmlArray("Programs")]
        [XmlArrayItem("Program")]
        public ObservableCollection<ProgramData> Programs { get; set; }
        [XmlArray("AccessoryPrograms")]
        [XmlArrayItem("Program")]
        public ObservableCollection<ProgramData> AccessoryPrograms { get; set; }
        [XmlElement("ADL")]
        public ADLSavedData ADL { get; set; }
    }

    /// <summary>
    /// One program: its environment with the features set in it, its rule, MPO and gains.
    /// </summary>
    [Serializable]
    public class ProgramData
    {
        public ProgramData()
        {
            Environment = new EnvironmentData();
            FittingRule = new FittingRuleData();
            MPO = new ObservableCollection<Pair>();
        }

        [XmlAttribute("Location")]
        public int Location { get; set; }
        [XmlAttribute("DisplayName")]
        public string DisplayName { get; set; }
        [XmlAttribute("AutoRelate")]
        public bool AutoRelate { get; set; }
        [XmlElement("Environment")]
        public EnvironmentData Environment { get; set; }
        [XmlElement("FittingRule")]
        public FittingRuleData FittingRule { get; set; }
        [XmlArray("MPO")]
        [XmlArrayItem("Pair")]
        public ObservableCollection<Pair> MPO { get; set; }
        [XmlElement("Gains")]
        public Gains Gains { get; set; }
        [XmlElement("SatisfyStartGains")]
        public Gains SatisfyStartGains { get; set; }
    }

    [Serializable]
    public class EnvironmentData
    {
        public EnvironmentData()
        {
            Features = new ObservableCollection<FeatureData>();
        }

        [XmlAttribute("ID")]
        public string ID { get; set; }
        [XmlElement("Feature")]
        public ObservableCollection<FeatureData> Features { get; set; }
    }

    /// <summary>
    /// A feature by its id and the id (or text) of its value.
    /// </summary>
    [Serializable]
    public class FeatureData
    {
        public FeatureData()
        {
        }

        public FeatureData(string id, string value)
        {
            ID = id;
            Value = value;
        }

        [XmlAttribute("ID")]
        public string ID { get; set; }
        [XmlAttribute("Value")]
        public string Value { get; set; }
    }

    [Serializable]
    public class FittingRuleData
    {
        [XmlAttribute("ID")]
        public string ID { get; set; }
        [XmlAttribute("BaseTypeId")]
        public string BaseTypeId { get; set; }
        [XmlElement("Offsets")]
        public Offsets Offsets { get; set; }
    }

    [Serializable]
    public class Offsets
    {
        public Offsets()
        {
            DBLevel = new ObservableCollection<DBLevel>();
        }

        [XmlElement("DBLevel")]
        public ObservableCollection<DBLevel> DBLevel { get; set; }
    }

    [Serializable]
    public class Gains
    {
        public Gains()
        {
            DBLevel = new ObservableCollection<DBLevel>();
        }

        [XmlElement("DBLevel")]
        public ObservableCollection<DBLevel> DBLevel { get; set; }
    }

    /// <summary>
    /// One curve of an input level, as frequency and dB pairs.
    /// </summary>
    [Serializable]
    public class DBLevel
    {
        public DBLevel() : this(string.Empty)
        {
        }

        public DBLevel(string level)
        {
            Level = level;
            Pairs = new ObservableCollection<Pair>();
        }

        [XmlAttribute("Level")]
        public string Level { get; set; }
        [XmlElement("Pair")]
        public ObservableCollection<Pair> Pairs { get; set; }
    }

    [Serializable]
    public class Pair
    {
        public Pair()
        {
        }

        public Pair(double frequency, double db)
        {
            Frequency = frequency;
            Db = db;
        }

        [XmlAttribute("Frequency")]
        public double Frequency { get; set; }
        [XmlAttribute("Db")]
        public double Db { get; set; }
    }

    /// <summary>
    /// One row of a table of numbers, its values comma-separated.
    /// </summary>
    [Serializable]
    public class Data
    {
        public Data()
        {
        }

        public Data(int index, string value)
        {
            Index = index;
            Value = value;
        }

        [XmlAttribute("Index")]
        public int Index { get; set; }
        [XmlAttribute("Value")]
        public string Value { get; set; }
    }

    /// <summary>
    /// The data logging the host keeps: the reset date and each parameter's points.
    /// </summary>
    [Serializable]
    public class ADLSavedData
    {
        public ADLSavedData()
        {
            Params = new ObservableCollection<SerializableADLParameter>();
        }

        [XmlAttribute("ResetDate")]
        public string ResetDate { get; set; }
        [XmlElement("Param")]
        public ObservableCollection<SerializableADLParameter> Params { get; set; }
    }

    [Serializable]
    public class SerializableADLParameter
    {
        public SerializableADLParameter() : this(null)
        {
        }

        public SerializableADLParameter(string name)
        {
            Name = name;
            ADLDataPoints = new ObservableCollection<SerializableADLDataPoint>();
        }

        [XmlAttribute("Name")]
        public string Name { get; set; }
        [XmlElement("Point")]
        public ObservableCollection<SerializableADLDataPoint> ADLDataPoints { get; set; }
    }

    [Serializable]
    public class SerializableADLDataPoint
    {
        public SerializableADLDataPoint()
        {
        }

        public SerializableADLDataPoint(int hiPosition, string description, string pointId, int yValue)
        {
            HIPosition = hiPosition;
            Description = description;
            PointID = pointId;
            YValue = yValue;
        }

        [XmlAttribute("HIPosition")]
        public int HIPosition { get; set; }
        [XmlAttribute("Description")]
        public string Description { get; set; }
        [XmlAttribute("PointID")]
        public string PointID { get; set; }
        [XmlAttribute("YValue")]
        public int YValue { get; set; }
    }
}
