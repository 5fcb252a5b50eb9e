using System.Collections.Generic;
using CyveZo.XPlatform.Common;

namespace CyveZo.XPlatform.FittingDataSerializable.FeatureValue.Interfaces
{
    /// <summary>
    /// A vent feature value, adding to the shared feature value data how the vent is attached,
    /// which earpieces and domes it fits and how Ratatosk encodes it.
    /// </summary>
    public interface IVentFeatureValueSerializable : IFeatureValueSerializable
    {
        /// <summary>
        /// The Ratatosk algorithm needs to take into account that some vents do not impact targets
        /// </summary>
        public bool CanAffectTargets { get; set; }

        /// <summary>
        /// Whether this vent option can be used with domes, which goes with the dome type and
        /// supported dome sizes of the same option.
        /// </summary>
        public bool CanSupportDomes { get; set; }

        /// <summary>
        /// To facilitate vent simulations, the UI needs to know if a particular vent option can
        /// be used with regular tubes
        /// </summary>
        public bool CanSupportTubeSizes { get; set; }

        /// <summary>
        /// Hook attachment configuration
        /// </summary>
        public HookAttachments HookAttachment { get; set; }

        /// <summary>
        /// in-situ dome description ID if applicable to vent option
        /// </summary>
        public string InsituDomeDescriptionId { get; set; }

        /// <summary>
        /// in-situ dome name ID if applicable to vent option
        /// </summary>
        public string InsituDomeNameId { get; set; }

        /// <summary>
        /// indicates whether this feature value is the default 
        /// feature value for a vent feature
        /// used when product or side cannot allow any of the feature values in the feature
        /// </summary>
        public bool IsDefault { get; set; }

        /// <summary>
        /// The encoded value of the vent for Ratatosk
        /// </summary>
        public byte RatatoskInfoSpaceValue { get; set; }

        /// <summary>
        /// Tube attachment configuration
        /// </summary>
        public TubeAttachments TubeAttachment { get; set; }

        /// <summary>
        /// Determines whether the corresponding vent option supports a mould tip, zip tip, hook, or a combination
        /// </summary>
        public VentTypes VentSupportType { get; set; }

        /// <summary>
        /// The dome type of the vent option
        /// </summary>
        public string DomeType { get; set; }

        /// <summary>
        /// The earpiece type of the vent option
        /// </summary>
        public EarpieceTypes EarpieceType { get; set; }

        /// <summary>
        /// The dome sizes supported by the vent option
        /// </summary>
        public List<DomeSize> SupportedDomeSizes { get; set; }
    }
}
