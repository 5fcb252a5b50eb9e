using DRANOZA.Patients.Interfaces.Data.Serialization.Others;
using System.Xml.Serialization;

namespace DRANOZA.Patients.Interfaces.Data
{
    /// <summary>
    /// Root element Journal; FromXml looks for it to find the record.
    /// </summary>
    [XmlRoot(ElementName = "Journal")]
    public class JournalData : FittingData
    {
        [XmlIgnore]
        public override DataType DataType => DataType.Journal;
    }
}
