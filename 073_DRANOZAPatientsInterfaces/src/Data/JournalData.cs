using DRANOZA.Patients.Interfaces.Data.Serialization.Others;
using System.Xml.Serialization;

namespace DRANOZA.Patients.Interfaces.Data
{
    /// <summary>
    /// Has no XmlRoot attribute, so FromXml&lt;JournalData&gt; throws when it reads the root
    /// attribute.
    /// </summary>
    public class JournalData : FittingData
    {
        [XmlIgnore]
        public override DataType DataType => DataType.Journal;
    }
}
