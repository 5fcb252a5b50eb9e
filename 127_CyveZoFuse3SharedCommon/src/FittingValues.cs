/*
 * Collects string keys for fitting parameters, so callers name each parameter through one shared
 * constant. None of the keys uses a dotted prefix, and most texts equal their member names; WBTC
 * is an exception.
 */
namespace CyveZo.Fuse3.Shared.Common
{
    public static class FittingValues
    {
        //CorfigProcessor
        public const string WBTC = "WideBandCompressionThreshold";
        public const string StimulusType = "StimulusType";
        public const string GainType = "GainType";
        public const string TargetType = "TargetType";
        public const string Channels = "Channels";
        public const string MicPosition = "MicPosition";
        public const string Limiting = "Limiting";
        
        public const string AidType = "AidType";
        public const string CouplerType = "CouplerType";
        /// <summary>
        /// The member name is plural but the key text is singular, "InputLevel", so a literal built
        /// from the member name would not match.
        /// </summary>
        public const string InputLevels = "InputLevel";
        public const string Orientation = "Orientation";
        public const string Tubing = "Tubing";
        public const string Vent = "Vent";
        public const string ExperienceLevel = "ExperienceLevel";
        public const string UseUCL = "UseUCL";
        public const string AgeInMonths = "AgeInMonths";
        public const string UseBoneConduction = "UseBoneConduction";
        public const string CurveConfig = "CurveConfig"; // Dictionary with ChannelId as Key and EarMic as Value
        public const string Depth = "Depth";

        //FLD adaption 
        public const string Gender = "Gender";
        public const string ClientType = "ClientType";
    }
}
