using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using CyveZo.Fuse3.DomainSupport.Interfaces;
using CyveZo.XPlatform.BleIdentifier;
using CyveZo.XPlatform.Common;
using CyveZo.Fuse3.Shared.Common;

namespace CyveZo.Fuse3.DomainSupport
{
    /// <summary>
    /// Deseriliaze Information from the XML file regarding the device configuration, parse the xml information and assign it to be used by the EQP.
    /// </summary>
    [Serializable]
    public class DeviceCalibration : IDeviceCalibration
    {
        [XmlAttribute("Type")]
        public DeviceConfiguration DeviceConfig { get; set; }

        [XmlArray("ButtonPositions")]
        [XmlArrayItem("ButtonPosition")]
        public List<ButtonPositions> ButtonPositions { get; set; }

        /// <summary>
        /// Holds the deserialized list; the getter hands out copies so callers cannot change the
        /// stored values.
        /// </summary>
        private List<FittingRangeValue> _FittingRangeValues;

        [XmlArray("FittingRangeValues")]
        [XmlArrayItem("FittingRangeValue")]
        public List<FittingRangeValue> FittingRangeValues
        {
            // A null or empty list is returned as the stored instance itself, not as a copy.
            get
            {
                //Get a copy of FittingRangeValues, so they can't accidentally be changed
                if(_FittingRangeValues == null || _FittingRangeValues.Count == 0)
                    return _FittingRangeValues;

                var result = new List<FittingRangeValue>(_FittingRangeValues.Count);
                foreach (var value in _FittingRangeValues)
                {
                    // Only Frequency, MinValue and MaxValue are copied; any other member of
                    // FittingRangeValue is not carried into the copy.
                    var copy = new FittingRangeValue()
                    {
                        Frequency = value.Frequency,
                        MinValue = value.MinValue,
                        MaxValue = value.MaxValue
                    };
                    result.Add(copy);
                }

                return result;
            }

            // The setter stores the caller's list by reference without copying it.
            set { _FittingRangeValues = value; }
        }

        /// <summary>
        /// This list is returned directly, so unlike FittingRangeValues its items can be changed by
        /// callers.
        /// </summary>
        [XmlIgnore]
        public List<FittingRangeValue> OpenFittingRangeValues { get; set; }
        
        /// <summary>
        /// The PictureId, the default value would be picture name.
        /// </summary>
        /// <value>The picture.</value>
        [XmlAttribute("InEarPicturePath")]
        public string InEarPicturePath { get; set; }

        /// <summary>
        /// Gets or sets the main ER picture path.
        /// </summary>
        /// <value>The main picture path.</value>
        [XmlAttribute("MainPicturePath")]
        public string MainPicturePath { get; set; }

        /// <summary>
        /// This new property should genererally point to the same XXXdevice.png as we have referenced in FITTING_1
        /// </summary>
        /// <value>The device image path.</value>
        [XmlAttribute("DeviceImagePath")]
        public string DeviceImagePath { get; set; }

        /// <summary>
        /// Gets or sets the developer common device image path.
        /// </summary>
        /// <value>The developer common device image path.</value>
        [XmlAttribute("DeveloperCommonDeviceImagePath")]
        public string DeveloperCommonDeviceImagePath { get; set; }

        /// <summary>
        /// Gets or sets the developer common brand device image path.
        /// </summary>
        /// <value>The developer common brand device image path.</value>
        [XmlAttribute("DeveloperCommonBrandDeviceImagePath")]
        public string DeveloperCommonBrandDeviceImagePath { get; set; }

        /// <summary>
        /// The RatatoskID, mapping to version in Ratatosk.
        /// </summary>
        /// <value>The ratatosk ID.</value>
        [XmlAttribute("RatatoskID")]
        public string RatatoskID { get; set; }

        /// <summary>
        /// The SpecificationFilePath is the file path where the specification files is located.
        /// </summary>
        /// <value>The spec file path.</value>
        [XmlAttribute("SpecFilePath")]
        public string SpecificationFilePath { get; set; }

        /// <summary>
        /// Specification Path for the extended bandwidth for this device
        /// </summary>
        [XmlAttribute("ExtendedBandwidthSpecFilePath")]
        public string ExtendedBandwidthSpecFilePath { get; set; }

        /// <summary>
        /// Gets or sets the long tube spec file path.
        /// </summary>
        /// <value>The long tube spec file path.</value>
        [XmlAttribute("LongTubeSpecFilePath")]
        public string LongTubeSpecFilePath { get; set; }

        /// <summary>
        /// Gets or sets the developer common specification file path.
        /// </summary>
        /// <value>The developer common specification file path.</value>
        [XmlAttribute("DeveloperCommonSpecificationFilePath")]
        public string DeveloperCommonSpecificationFilePath { get; set; }

        /// <summary>
        /// Gets or sets the developer common brand specification file path.
        /// </summary>
        /// <value>The developer common brand specification file path.</value>
        [XmlAttribute("DeveloperCommonBrandSpecificationFilePath")]
        public string DeveloperCommonBrandSpecificationFilePath { get; set; }

        /// <summary>
        /// Gets or sets the customer code.
        /// </summary>
        /// <value>The customer code.</value>
        [XmlAttribute("CustomerCode")]
        public int CustomerCode { get; set; }

        /// <summary>
        /// Not read from the XML; filled in after deserialization.
        /// </summary>
        [XmlIgnore]
        public List<Specification> Specifications { get; set; }

        [XmlIgnore]
        public ObjectName DeviceConfigName { get; set; }

        [XmlIgnore]        
        public ObjectName DeviceConfigShortName { get; set; }

        /// <summary>
        /// With no Xml attributes, these are serialized as child elements under their property
        /// names.
        /// </summary>
        public string DeviceConfigShortNameId { get; set; }
        public string DeviceConfigFullNameId { get; set; }

        [XmlIgnore]
        public Tubes TubeType { get; set; }

        [XmlIgnore]
        public IUIDeviceImagePaths UIDeviceImagePaths { get; set; }

        [XmlArray("ExtendedPhysicalProperties")]
        [XmlArrayItem("ExtendedPhysicalProperty")]
        public List<ExtendedPhysicalProperty> ExtendedPhysicalPropertyLists { get; set; }

        public override string ToString()
        {
            // Returns null when no name has been assigned.
            return DeviceConfigName?.ToString();
        }
    }
}
