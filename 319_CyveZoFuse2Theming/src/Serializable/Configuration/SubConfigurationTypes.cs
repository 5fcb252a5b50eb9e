/*
 * Qualifiers that refine a configuration entry: sides, sizes, and specific image slots.
 */
namespace CyveZo.Fuse2.Theming.Serializable.Configuration
{
    public enum SubConfigurationTypes
    {
        None,

        Left,

        Top,

        Right,

        Bottom,

        Small,

        Large,

        Base,

        /// <summary>
        /// These image slots match the ImageSpecifications entries, except the two Reversed
        /// members, which have no spec of their own.
        /// </summary>
        TitleIcon,

        AppIcon,

        NoahIcon,

        AccIcon,

        Logo,

        Noah,

        Splash,

        InstallBanner,

        InstallBannerReversed,

        InstallWelcome,

        InstallWelcomeReversed,

        InstallSetup
    }
}
