/*
 * Declares the REM event delegate signatures and the XML-serializable records for stored
 * measurements. MeasurementsData is the root element "MeasurementsData", holding each
 * MeasurementData inline as a "Measurement" element. Each measurement wraps its points in a
 * "MeasurementPoints" element.
 */
using CyveZo.Fuse2.AutoREM2.Backend.Common;
using System;

namespace CyveZo.Fuse2.AutoREM2.Backend
{
    public class RemEventHandlers
    {
        public delegate void RemErrorHandler(object sender, RemErrorEventArgs e);
        public delegate void RemFinishedOperationEventHandler(object sender, RemFinishedOperationEventsArgs e);
        public delegate void RemOperationEventHandler(object sender, RemOperationEventArgs e);
    }

    [Serializable()]
    public class MeasurementData
    {
        [System.Xml.Serialization.XmlElementAttribute("CreatedDate")]
        public string CreatedDate { get; set; }

        [System.Xml.Serialization.XmlElementAttribute("EarSide")]
        public Privevex.IMC2.DataDefinitions.TSide EarSide { get; set; }

        [System.Xml.Serialization.XmlElementAttribute("CurveType")]
        public AutoRemCurveType CurveType { get; set; }

        [System.Xml.Serialization.XmlElementAttribute("ModuleName")]
        public string ModuleName { get; set; }

        [System.Xml.Serialization.XmlElementAttribute("SweepPass")]
        public int SweepPass { get; set; }

        [System.Xml.Serialization.XmlElementAttribute("InputLevel")]
        public int InputLevel { get; set; }

        [System.Xml.Serialization.XmlArrayAttribute("MeasurementPoints")]
        [System.Xml.Serialization.XmlArrayItemAttribute("MeasurementPoint")]
        public System.Collections.Generic.List<Privevex.IMC2.DataDefinitions.MeasurementPoint> MeasurementPoints { get; set; }

        /// <summary>
        /// Defaults act as "not set" markers: -1 for SweepPass and InputLevel, Undefined curve
        /// type, Binaural side and an empty point list.
        /// </summary>
        public MeasurementData()
        {
            // Stored as text in the current culture's format, so GetCreatedDate's parse depends on
            // the culture being the same when the data is read back.
            this.CreatedDate = DateTimeOffset.Now.ToString();
            this.CurveType = AutoRemCurveType.Undefined;
            this.EarSide = Privevex.IMC2.DataDefinitions.TSide.Binaural;
            this.ModuleName = string.Empty;
            this.SweepPass = -1;
            this.InputLevel = -1;
            this.MeasurementPoints = new System.Collections.Generic.List<Privevex.IMC2.DataDefinitions.MeasurementPoint>();
        }
        /// <summary>
        /// On a parse failure TryParse leaves the out value at default(DateTimeOffset), which
        /// equals MinValue, so that is returned instead of an exception.
        /// </summary>
        public DateTimeOffset GetCreatedDate()
        {
            DateTimeOffset result = DateTimeOffset.MinValue;
            DateTimeOffset.TryParse(this.CreatedDate, out result);
            return result;
        }
    }

    [Serializable()]
    [System.Xml.Serialization.XmlRootAttribute("MeasurementsData")]
    public class MeasurementsData
    {
        [System.Xml.Serialization.XmlElementAttribute("Measurement")]
        public System.Collections.Generic.List<MeasurementData> Measurements { get; set; }

        public MeasurementsData()
        {
            // Starts empty so that serializing a new instance gives a root element with no
            // Measurement children.
            this.Measurements = new System.Collections.Generic.List<MeasurementData>();
        }
    }
}
