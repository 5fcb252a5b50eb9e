/*
 * Pairs an index with a text value; XmlSerializer writes each one as an element with an Index
 * attribute and the value as its text content.
 */
using System;
using System.Xml.Serialization;
using CyveZo.XPlatform.FittingDataSerializable.Interfaces;

namespace CyveZo.XPlatform.FittingDataSerializable
{
    [Serializable]
    public class CalibrationDataSerializable : ICalibrationDataSerializable
    {
        [XmlAttribute("Index")]
        public int Index { get; set; }

        [XmlText]
        public string Value { get; set; }
    }
}
