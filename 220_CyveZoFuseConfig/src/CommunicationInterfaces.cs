using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using CyveZo.Fuse.Common;

namespace CyveZo.Fuse.Config
{
    /// <summary>
    /// The communication interfaces and their connection animations, as ComInterfaceAnimations.xml
    /// in the data path lists them; ConfigMan fills the display texts and paths after loading.
    /// </summary>
    [Serializable]
    public class CommunicationInterfaces
    {
        public List<CommunicationInterface> Interfaces { get; set; } = new List<CommunicationInterface>();

        public List<ConnectionAnimation> Animations { get; set; } = new List<ConnectionAnimation>();
    }

    [Serializable]
    public class CommunicationInterface
    {
        [XmlAttribute]
        public string ID { get; set; }

        [XmlAttribute]
        public string Type { get; set; }

        [XmlAttribute]
        public string NameID { get; set; }

        [XmlAttribute]
        public string InstructionalTextID { get; set; }

        [XmlAttribute]
        public string ImageName { get; set; }

        [XmlIgnore]
        public ObjectName DisplayName { get; set; }

        [XmlIgnore]
        public ObjectName DisplayText { get; set; }

        [XmlIgnore]
        public string ImagePath { get; set; }
    }

    [Serializable]
    public class ConnectionAnimation
    {
        [XmlAttribute]
        public string Type { get; set; }

        [XmlAttribute]
        public string ToolTipID { get; set; }

        [XmlAttribute]
        public string ThumbNail { get; set; }

        [XmlAttribute]
        public string FileName { get; set; }

        [XmlAttribute]
        public string DeviceDisplayTextID { get; set; }

        [XmlIgnore]
        public ObjectName ToolTip { get; set; }

        [XmlIgnore]
        public string ThumbNailImageFilePath { get; set; }

        [XmlIgnore]
        public Uri AnimationFilePath { get; set; }

        [XmlIgnore]
        public ObjectName DeviceDisplayText { get; set; }
    }
}
