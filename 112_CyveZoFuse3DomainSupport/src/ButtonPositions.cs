/*
 * XML-serializable pair of start and end coordinates plus a type string, compared by value.
 */
using System;
using System.Xml.Serialization;
using CyveZo.Fuse3.DomainSupport.Interfaces;

namespace CyveZo.Fuse3.DomainSupport
{
    [Serializable]
    public class ButtonPositions : IButtonPositions
    {
        #region IButtonPositions Members

        [XmlAttribute("StartX")]
        public double StartX { get; set; }

        [XmlAttribute("StartY")]
        public double StartY { get; set; }

        [XmlAttribute("EndX")]
        public double EndX { get; set; }

        [XmlAttribute("EndY")]
        public double EndY { get; set; }

        [XmlAttribute("Type")]
        public string Type { get; set; }

        #endregion

        public ButtonPositions()
        {
            // double.MinValue marks each coordinate as not yet set.
            StartX = double.MinValue;
            StartY = double.MinValue;
            EndX = double.MinValue;
            EndY = double.MinValue;
            Type = null;
        }

        /// <summary>
        /// Equal only to a non-null ButtonPositions whose four coordinates match exactly as doubles
        /// and whose Type strings compare equal by value.
        /// </summary>
        public override bool Equals(object obj)
        {
            var item = obj as ButtonPositions;

            return item != null &&
                    StartX == item.StartX &&
                    StartY == item.StartY &&
                    EndX == item.EndX &&
                    EndY == item.EndY &&
                    Type == item.Type;
        }

        public override int GetHashCode()
        {
            // Hashes the same five fields that Equals compares, so equal instances produce equal
            // hashes.
            return HashCode.Combine(StartX, StartY, EndX, EndY, Type);
        }
    }
}
