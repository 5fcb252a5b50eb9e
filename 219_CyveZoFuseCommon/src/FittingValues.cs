namespace CyveZo.Fuse.Common
{
    /*  Defines constant values within the FittingServer. Values can be in raw format or a reference to another part 
     *  of the Unitysettings file containing a text value. If they are not found in the Unitysettings file, they will
     *  be returned in their raw format, as defined here.
     */

    public class FittingValues
    {
        /// <summary>
        /// The member name is short but the stored key is the full "WideBandCompressionThreshold"
        /// text.
        /// </summary>
        public const string   WBTC          = "WideBandCompressionThreshold";

        public const string   StimulusType   = "StimulusType";
        public const string   GainType       = "GainType";
        public const string   TargetType     = "TargetType";
        public const string   Channels       = "Channels";
        public const string   MicPosition    = "MicPosition";
        public const string   Limiting       = "Limiting";
        public const string   AidQuantity    = "AidQuantity";
        public const string   AidType        = "AidType";
        public const string   CouplerType    = "CouplerType";
        /// <summary>
        /// The member is plural but the key string is singular "InputLevel".
        /// </summary>
        public const string   InputLevels    = "InputLevel";
        public const string   Orientation    = "Orientation";
        public const string   Tubing         = "Tubing";
        public const string   Vent           = "Vent";
        public const string   ExperienceLevel = "ExperienceLevel";
        public const string   UseUCL = "UseUCL";
        public const string   AgeInMonths = "AgeInMonths";
        public const string   UseBoneConduction = "UseBoneConduction";
        public const string   CurveConfig = "CurveConfig";
        public const string   Depth      = "Depth";
        public const string   Gender = "Gender";
        public const string   ClientType = "ClientType";

    }


    /// <summary>
    /// Auto program type names; DAI has the same text as PreferenceValueIDs.DAI.
    /// </summary>
    public class AutoProgramTypes
    {
        public const string   Magnet        = "Magnet";
        public const string   DAI           = "DAI";
        public const string   SAS           = "SAS";
        public const string   BTP           = "BTP";
    }
}
