/*
 * String names of the six main navigation entries, which can be listed at runtime through the
 * inherited GetConstants.
 */
namespace CyveZo.Fuse.UI.Counseling
{
    public class MainNavigationChildren : Constants
    {
        public const string Home = "Home";
        public const string HearingLoss = "HearingLoss";
        public const string EarAnatomy = "EarAnatomy";
        public const string Lifestyles = "Lifestyles";
        public const string Solutions = "Solutions";
        public const string UserGuides = "UserGuides";
    }
}
