using System;
using System.Collections.ObjectModel;
using System.Xml.Serialization;
using CyveZo.Fuse.Common;

namespace CyveZo.Fuse.FittingDataSerialization
{
    /// <summary>
    /// The rest of a saved session: accessories, rule parameters, audiogram and real-ear
    /// measurement settings, in-situ settings, notes.
    /// </summary>
    [Serializable]
    [XmlRoot("Others")]
    public class Others
    {
        public Others()
        {
            Accessories = new ObservableCollection<AccessoryData>();
            FittingRules = new ObservableCollection<FittingRuleParameter>();
            InSituSettings = new ObservableCollection<InSituSetting>();
            MeasurementData = new MeasurementData();
        }

        [XmlArray("Accessories")]
        [XmlArrayItem("Accessory")]
        public ObservableCollection<AccessoryData> Accessories { get; set; }
        [XmlArray("FittingRules")]
        [XmlArrayItem("Parameter")]
        public ObservableCollection<FittingRuleParameter> FittingRules { get; set; }
        [XmlElement("MeasurementData")]
        public MeasurementData MeasurementData { get; set; }
        [XmlArray("InSituSettings")]
        [XmlArrayItem("InSituSetting")]
        public ObservableCollection<InSituSetting> InSituSettings { get; set; }
        [XmlElement("UseGainClamping")]
        public bool UseGainClamping { get; set; }
        [XmlElement("BinauralCorrection")]
        public short BinauralCorrection { get; set; }
        [XmlElement("SessionNotes")]
        public string SessionNotes { get; set; }
        [XmlElement("SessionNotesSubject")]
        public string SessionNotesSubject { get; set; }
        [XmlElement("TargetPercentageValue")]
        public TargetPercentage TargetPercentageValue { get; set; }
    }

    [Serializable]
    public class AccessoryData
    {
        public AccessoryData()
        {
        }

        public AccessoryData(string serialNumber, string type)
        {
            SerialNumber = serialNumber;
            Type = type;
        }

        public AccessoryData(string serialNumber, string type, long bleAddress, string bleDeviceName, byte[] bleInfo) : this(serialNumber, type)
        {
            BleAddress = bleAddress;
            BleDeviceName = bleDeviceName;
            BleInfo = bleInfo;
        }

        [XmlAttribute("SerialNumber")]
        public string SerialNumber { get; set; }
        [XmlAttribute("Type")]
        public string Type { get; set; }
        [XmlAttribute("BleAddress")]
        public long BleAddress { get; set; }
        [XmlAttribute("BleDeviceName")]
        public string BleDeviceName { get; set; }
        [XmlAttribute("BleInfo")]
        public byte[] BleInfo { get; set; }
    }

    [Serializable]
    public class FittingRuleParameter
    {
        public FittingRuleParameter()
        {
        }

        public FittingRuleParameter(string name, string value)
        {
            ParamName = name;
            ParamValue = value;
        }

        [XmlAttribute("Name")]
        public string ParamName { get; set; }
        [XmlAttribute("Value")]
        public string ParamValue { get; set; }
    }

    [Serializable]
    public class MeasurementData
    {
        public MeasurementData()
        {
            AudiogramMeasurement = new AudiogramMeasurement();
            RECDs = new ObservableCollection<RECDREUG>();
            REUGs = new ObservableCollection<RECDREUG>();
        }

        [XmlElement("AudiogramMeasurement")]
        public AudiogramMeasurement AudiogramMeasurement { get; set; }
        [XmlArray("RECDs")]
        [XmlArrayItem("RECD")]
        public ObservableCollection<RECDREUG> RECDs { get; set; }
        [XmlArray("REUGs")]
        [XmlArrayItem("REUG")]
        public ObservableCollection<RECDREUG> REUGs { get; set; }
    }

    [Serializable]
    public class AudiogramMeasurement
    {
        [XmlAttribute("MeasurementMethod")]
        public string MeasurementMethod { get; set; }
        [XmlAttribute("Transducer")]
        public string Transducer { get; set; }
        [XmlAttribute("MeasuredIn")]
        public string MeasuredIn { get; set; }
        [XmlAttribute("ClientFittingMode")]
        public string ClientFittingMode { get; set; }
    }

    /// <summary>
    /// A real-ear-to-coupler difference or real-ear unaided gain of one ear.
    /// </summary>
    [Serializable]
    public class RECDREUG
    {
        public RECDREUG()
        {
            MeasuredCurve = new ObservableCollection<Pair>();
        }

        [XmlAttribute("EarSide")]
        public EarSide EarSide { get; set; }
        [XmlAttribute("Transducer")]
        public string Transducer { get; set; }
        [XmlAttribute("UsingMeasured")]
        public bool UsingMeasured { get; set; }
        [XmlAttribute("CreationDate")]
        public string CreationDate { get; set; }
        [XmlArray("MeasuredCurve")]
        [XmlArrayItem("Pair")]
        public ObservableCollection<Pair> MeasuredCurve { get; set; }
    }

    [Serializable]
    public class InSituSetting
    {
        [XmlAttribute("EarSide")]
        public EarSide EarSide { get; set; }
        [XmlAttribute("UsingInSituAC")]
        public bool UsingInSituAC { get; set; }
    }
}
