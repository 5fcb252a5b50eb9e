/*
 * Property names kept as string constants, each equal to its own identifier, so code that raises
 * change notifications and code that listens for them share one spelling. Changing a value here
 * changes which property name is matched.
 */
using CyveZo.Fuse.UI.Tsg.Models;

namespace CyveZo.Fuse.UI.Tsg.Common
{
    public static class PropertyNames
    {
        public const string IsNaturalSounds = "IsNaturalSounds";

        public const string IsStereoEnabled = "IsStereoEnabled";

        public const string CheckStereoEnabled = "CheckStereoEnabled";

        public const string NaturalSoundImage = "NaturalSoundImage";

        public const string IsSelected = "IsSelected";

        public const string LowCutLevel = "LowCutLevel";

        public const string MidCutLevel = "MidCutLevel";

        public const string HighCutLevel = "HighCutLevel";

        public const string Level = "Level";
        
        public const string MinCutLevelNoise = "MinCutLevelNoise";

        public const string IsTsgLinked = "IsTsgLinked";
        public const string IsTsgLinkEnabled = "IsTsgLinkEnabled";
        public const string IsEnabled = "IsEnabled";
    }
}
