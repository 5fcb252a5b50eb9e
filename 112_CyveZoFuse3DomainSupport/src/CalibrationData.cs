using System;
using System.Xml.Serialization;
using CyveZo.Fuse3.DomainSupport.Interfaces;

namespace CyveZo.Fuse3.DomainSupport
{
    /// <summary>
    /// Value is serialized as the element text and Index as an attribute.
    /// </summary>
    [Serializable]
    public class CalibrationData : ICalibrationData
    {
        /// <summary>
        /// XML Constructor
        /// </summary>
        public CalibrationData() : this(0, string.Empty)
        {
        }

        /// <summary>
        /// Constructor to Instance
        /// </summary>
        /// <param name="index">Index of the Data</param>
        /// <param name="value">Hexadecimal string</param>
        public CalibrationData(int index, string value)
        {
            Index = index;
            Value = value;
        }

        #region ICalibrationData Members

        [XmlAttribute("Index")]
        public int Index { get; set; }

        [XmlText]
        public string Value { get; set; }

        #endregion
    }
}
