/*
 * Declares a filter class with the same members and XML names as the one in the Filter namespace,
 * but as a separate type in the parent namespace; SoundInputLevelSerializable derives from the
 * Filter one.
 */
using System;
using System.Xml.Serialization;
using CyveZo.XPlatform.Common;
using CyveZo.XPlatform.FittingDataSerializable.Filter.Interfaces;

namespace CyveZo.XPlatform.FittingDataSerializable
{
    [Serializable]
    public class FilterSerializable : IFilterSerializable
    {
        [XmlAttribute("AlgoPackage")]
        public string AlgoPackage { get; set; }

        [XmlAttribute("BR")]
        public long lBR { get; set; }

        [XmlAttribute("EV")]
        public long lEV { get; set; }

        [XmlAttribute("FF")]
        public string FormFactorFilterString { get; set; }

        [XmlAttribute("PP")]
        public long lPP { get; set; }

        [XmlAttribute("RunTimeFilter")]
        public TBWRunTimeFilter RuntimeFilter { get; set; }
    }
}
