using System;
using System.Collections.ObjectModel;
using System.Xml.Serialization;
using CyveZo.Fuse.Common;

namespace CyveZo.Fuse.FittingDataSerialization
{
    /// <summary>
    /// A saved fitting as the host keeps it: the fitted product of each ear, the patient's
    /// answers and the rest of the session (accessories, rule parameters, measurements).
    /// </summary>
    [Serializable]
    [XmlRoot("FittingData")]
    public class FittingData
    {
        public FittingData()
        {
            ActiveProducts = new ObservableCollection<ActiveProductElement>();
            Questions = new Questions();
            Others = new Others();
        }

        [XmlElement("Product")]
        public ObservableCollection<ActiveProductElement> ActiveProducts { get; set; }

        [XmlElement("Questions")]
        public Questions Questions { get; set; }

        [XmlElement("Others")]
        public Others Others { get; set; }
    }
}
