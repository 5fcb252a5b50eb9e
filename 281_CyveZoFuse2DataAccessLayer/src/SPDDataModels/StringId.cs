/*
 * A filter entry holding a string resource id and a tooltip id, each mapped to an XML attribute.
 */
using System;
using System.Xml.Serialization;
using CyveZo.Fuse3.DomainSupport;

namespace CyveZo.Fuse2.DataAccessLayer.SPDDataModels
{
    [Serializable]
    public class StringId : FilterSerializable
    {
        /// <summary>
        /// Plain backing fields with no validation, so null or empty values pass through unchanged.
        /// </summary>
        private string _StringID;
        /// <summary>
        /// Serialized as ToolTipId, whose case differs from the property name. XML names are
        /// case-sensitive, so input must use that spelling.
        /// </summary>
        private string _ToolTipID;

        /// <summary>
        /// value
        /// </summary>
        [XmlAttribute("StringID")]
        public string StringID
        {
            get { return _StringID; }
            set { _StringID = value; }
        }

        /// <summary>
        /// value
        /// </summary>
        [XmlAttribute("ToolTipId")]
        public string ToolTipID
        {
            get { return _ToolTipID; }
            set { _ToolTipID = value; }
        }

        public StringId()
        {
        }
    }
}
