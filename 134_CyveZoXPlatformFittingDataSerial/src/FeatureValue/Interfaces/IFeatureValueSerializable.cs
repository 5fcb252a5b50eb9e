using System.Collections.Generic;
using CyveZo.XPlatform.Common;
using CyveZo.XPlatform.FittingDataSerializable.Filter;

namespace CyveZo.XPlatform.FittingDataSerializable.FeatureValue.Interfaces
{
    /// <summary>
    /// Interface with the common functionality for different types of feature values. 
    /// Feature values include tube and vent extra options.
    /// </summary>
    public interface IFeatureValueSerializable
    {
        /// <summary>
        /// The value that the UI has to send to the hearing device
        /// </summary>
        public int AlgoValue { get; set; }

        /// <summary>
        /// Unique ID for the feature value
        /// </summary>
        public string FeatureValueId { get; set; }

        /// <summary>
        /// Restrictions on a feature value;
        /// used e.g. because the algorithms does not 
        /// support a combination of feature values
        /// </summary>
        public FeatureRestrictionType FeatureValueRestriction { get; set; }

        /// <summary>
        /// ID for an xlif label string
        /// </summary>
        public string FeatureValueStringId { get; set; }

        /// <summary>
        /// Determines whether the feature value should be displayed; 
        /// insitu tips are only shown for I2.4 or above.
        /// </summary>
        public bool IsVisible { get; set; }

        /// <summary>
        /// The minimum firmware version of form factor needed for this feature value
        /// </summary>
        public int MinimumMajorVersion { get; set; }

        /// <summary>
        /// Indicates wheter the feature value adds the restriction of never allowing
        /// any other vent size or type for the fitting at the other ear. 
        /// </summary>
        public bool NeedsBinaural { get; set; }

        /// <summary>
        /// Indicates if a product REC is needed
        /// </summary>
        public bool NeedsGNRec { get; set; }

        /// <summary>
        /// Indicates if MaRIE REC is required for this feature value
        /// </summary>
        public bool NeedsMaRIE { get; set; }

        /// <summary>
        /// Indicates wheter the feature value adds the restriction of never allowing
        /// any other vent size or type for the fitting when fitted monaurally.
        /// </summary>
        public bool NeedsMonaural { get; set; }

        /// <summary>
        /// The path to the local file that contains the image needed for display
        /// </summary>
        public string PicturePath { get; set; }

        /// <summary>
        /// The Ratatosk database ID for encoding extra vent options data
        /// </summary>
        public string RatatoskID { get; set; }

        /// <summary>
        /// A list of output power adjustments for some parts
        /// </summary>
        public List<SoundInputLevelSerializable> GainOffsets { get; set; }
    }
}
