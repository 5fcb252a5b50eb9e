using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using CyveZo.Fuse3.DomainSupport.Interfaces;
using CyveZo.XPlatform.Common;
using CyveZo.XPlatform.Logging.Interfaces;
using CyveZo.XPlatform.Curves;


namespace CyveZo.Fuse3.DomainSupport
{
    /// <summary>
    /// DeSerializes the EnvironmentDetails from the XML file on each device.
    /// </summary>
    [Serializable]
    public class DomainEnvironment : BaseEntity, IEnvironment
    {
        private short _EnvironmentID;
        /// <summary>
        /// Zero means "not yet computed". Because an EnvironmentID of 0 also gives 0, that case is
        /// recomputed on every read.
        /// </summary>
        private long _EnvionmentFilter = 0; 

        [XmlAttribute("Id")]
        public short EnvironmentID
        {
            get { return _EnvironmentID; }
            set
            {
                // Rejecting the value here makes deserialization fail on an unknown ID instead of
                // silently storing it.
                if (IsXPlatformValidEnvironmentID(value))
                {
                    _EnvironmentID = value;
                }
                else
                {
                    throw new TypeLoadException("Unrecognized Environment ID in XML");
                }
            }
        }
        
        /// <summary>
        /// Checks if the environment ID in XML is valid against XPlatform enum(HIProgramEnvironmentID)
        /// </summary>
        /// <param name="value">Environment ID from XML</param>
        /// <returns>Returns true if valid, else false</returns>
        private bool IsXPlatformValidEnvironmentID(short value)
        {
            bool isValid = false;
            if (Enum.IsDefined(typeof(HIProgramEnvironmentID), value))
            {
                // A defined ID is still invalid when it is ModeOff.
                isValid = value != ((short)HIProgramEnvironmentID.ModeOff); // Mode off is not allowed in EnvironmentDescription.xml
            }

            return isValid;
        }
        [XmlAttribute("StringId")]
        public string StringId { get; set; }

        [XmlAttribute("DescriptionId")]
        public string DescriptionId { get; set; }
       
        [XmlAttribute("RemoteControlAppStringId")]
        public string RemoteControlAppStringId { get; set; }

        /// <summary>
        /// Gets or sets the EnvironmentType. This defines whether DSO or ALG.
        /// </summary>
        [XmlAttribute("EnvironmentType")]
        public EnvironmentType Type { get; set; }

        [XmlAttribute("AlternateId")]
        public short AlternateId { get; set; }

        /// <summary>
        /// Gets or sets the XML_NAME_ID. This defines whether the feature to be preset for environment.
        /// </summary>
        [XmlAttribute("XML_NAME_ID")]
        public string XML_NAME_ID { get; set; }

        /// <summary>
        /// Gets or sets if the environment has binaural, monaural or none.
        /// </summary>
        [XmlAttribute("FactoryGainType")]
        public FactoryGainTypes FactoryGainType { get; set; }

        /// <summary>
        /// Gets or sets the environment offsets.
        /// </summary>
        [XmlArray("Offsets")]
        [XmlArrayItem("SoundInputLevel")]
        public List<SoundInputLevel> Offsets { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether this instance can fit monaural in binaural fitting.
        /// </summary>
        /// <value><c>true</c> if this instance can fit monaural in binaural fitting; otherwise, <c>false</c>.</value>
        [XmlAttribute("CanFitMonauralInBinauralFitting")]
        public bool CanFitMonauralInBinauralFitting { get; set; }

        /// <summary>
        /// The name of the environment from the xml file and the reference to the NVram Information
        /// </summary>
        [XmlIgnore]
        public ObjectName EnvironmentName { get; set; }

        /// <summary>
        /// The Description of the environment from the xml file and reference to the NVram information.
        /// </summary>
        [XmlIgnore]
        public ObjectName EnvironmentDescription { get; set; }

        /// <summary>
        /// The Description of the environment from the xml file and reference to the NVram information.
        /// </summary>
        [XmlIgnore]
        public string RemoteControlAppName { get; set; }

        /// <summary>
        /// Gets the bit mask of this environment.
        /// </summary>
        /// <value>
        /// The bit mask of this environment.
        /// </value>
        [XmlIgnore]
        public long EnvionmentFilter
        {
            get
            {
                // The cached mask is not cleared when EnvironmentID changes, so setting the ID
                // after the first read leaves a stale mask.
                if (_EnvionmentFilter == 0) //always calculate once
                {
                    if (EnvironmentID == 0)
                    {
                        _EnvionmentFilter = 0;
                    }
                    else
                    {
                        // Example: ID 3 gives the mask 0b100. The shift count is masked to 6 bits,
                        // so IDs above 64 wrap around, and negative IDs shift by a wrapped amount.
                        _EnvionmentFilter = 1L << (this.EnvironmentID - 1);
                    }
                }
                return _EnvionmentFilter;
            }
        }

        /// <summary>
        /// The list of curves which allow for the interpolation of level
        /// based curves.
        /// </summary>
        [XmlIgnore]
        public CurveCollection EnvironmentOffsets { get; set; }

        /// <summary>
        /// A List of E2E features available for this environment.
        /// </summary>
        [XmlIgnore]
        public List<CyveZo.Fuse3.DomainSupport.Feature> Features { get; set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="DomainEnvironment"/> class.
        /// </summary>
        public DomainEnvironment()
        {
            FactoryGainType = FactoryGainTypes.None;
            EnvironmentOffsets = null;
        }

        /// <summary>
        /// Deserializes the Environment Offset string from each environment and converts it to a domain curve data model.
        /// </summary>
        public void DeSerializeEnvironmentOffsets(ILogger logger)
        {
            // With null or empty Offsets, EnvironmentOffsets is left untouched rather than being
            // reset to null or cleared.
            if (Offsets != null && Offsets.Count > 0)
            {
                EnvironmentOffsets = new CurveCollection();

                foreach (SoundInputLevel envOffset in Offsets)
                {
                    // Environment offsets are always loaded as VStream curves, whatever type the
                    // stored text holds.
                    DomainCurve curve = CurveConversionHelpers.ConvertToDomainCurve(envOffset, logger, CurveType.VStream);

                    if (curve != null)
                    {
                        EnvironmentOffsets.Add(curve);
                    }
                }
            }
        }

        #region Overrides
        /// <summary>
        /// Override ToString method, so because otherwise the Environment will be displayed as well.
        /// </summary>
        /// <returns>
        /// A <see cref="System.String"/> that represents this instance.
        /// </returns>
        public override string ToString()
        {
            return EnvironmentName?.StringValue;
        }

        /// <summary>
        /// Equality ignores names, offsets, features and the filter; only these identifying fields
        /// are compared.
        /// </summary>
        public override bool Equals(Object obj)
        {
            DomainEnvironment environment = obj as DomainEnvironment;
            return environment != null &&
                   environment.EnvironmentID == EnvironmentID &&
                   environment.AlternateId == AlternateId &&
                   environment.DescriptionId == DescriptionId &&
                   environment.FactoryGainType == FactoryGainType &&
                   environment.XML_NAME_ID == XML_NAME_ID &&
                   environment.StringId == StringId &&
                   environment.Type == Type;
        }

        public override int GetHashCode()
        {
            // Uses the same fields as Equals so equal instances hash alike. Mutating these fields
            // while the instance is in a hashed collection will lose it.
            return (EnvironmentID,
                    AlternateId,
                    DescriptionId,
                    FactoryGainType,
                    XML_NAME_ID,
                    StringId,
                    Type).GetHashCode();
        }
        #endregion
    }
}
