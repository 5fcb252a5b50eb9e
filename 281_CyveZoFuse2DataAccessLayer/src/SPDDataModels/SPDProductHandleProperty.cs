/*
 * Maps an SPDHandleProperties XML root holding a handle id attribute and a list of DefaultValue
 * items. ToString returns the handle id.
 */
using System.Collections.Generic;
using System.Xml.Serialization;
using CyveZo.Fuse3.DomainSupport;
using System;
using System.Xml;
using System.Xml.XPath;
using CyveZo.XPlatform.BleIdentifier;
using CyveZo.Fuse3.DomainSupport.Interfaces;
using CyveZo.Fuse2.DataAccessLayer.SPDDataModels;

namespace CyveZo.Fuse2.DataAccessLayer.SPDDataModels
{
    [Serializable]
    [XmlRoot("SPDHandleProperties")]
    public class SPDProductHandleProperty
    {
        [XmlAttribute("HandleID")]
        public string HandleID { get; set; }
        
        [XmlArray("DefaultValues")]
        [XmlArrayItem("DefaultValue")]
        public List<DefaultValue> DefaultValues { get; set; }

        /// <summary>
        /// DefaultValues stays null unless it is assigned or filled by deserialization.
        /// </summary>
        public SPDProductHandleProperty()
        {
        }

        public override string ToString()
        {
            // A null HandleID makes this throw, because ToString is called on it.
            return this.HandleID.ToString();
        }
    }

}
