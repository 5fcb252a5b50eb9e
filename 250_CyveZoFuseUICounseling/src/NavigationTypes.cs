/*
 * Upper-case codes for the fourteen kinds of navigation node;
 * GetConstants(typeof(NavigationTypes)) returns them as a string collection. Compare against these
 * values, not the member names, because a value need not match its name.
 */
namespace CyveZo.Fuse.UI.Counseling
{
    public class NavigationTypes : Constants
    {
        public const string Home = "HOME";
        public const string Nav = "NAV";
        public const string Image = "IMAGE";
        public const string Video = "VIDEO";
        public const string Audiogram = "AUDIOGRAM";
        public const string HLSIM = "HLSIM";
        public const string Items = "ITEMS";
        public const string Item = "ITEM";
        public const string Sounds = "SOUNDS";
        public const string HLSOUND = "HLSOUND";
        public const string Chart = "CHART";
        public const string SlideShow = "SLIDESHOW_BOB";
        public const string Document = "DOCUMENT";
        public const string Grid = "GRID";
    }
}
