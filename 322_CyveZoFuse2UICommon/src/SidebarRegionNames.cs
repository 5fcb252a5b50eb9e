/*
 * Region names for the sidebar's open and closed states and its panels. Each value equals its
 * field name, including the literal SidebarOpenedPatientInfoRegion.
 */
namespace CyveZo.Fuse2.UICommon
{
    public static class SidebarRegionNames
    {
        public const string SidebarRegion = nameof(SidebarRegion);
        public const string SidebarOpenedRegion = nameof(SidebarOpenedRegion);
        public const string SidebarClosedRegion = nameof(SidebarClosedRegion);
        public const string SidebarClosedIconsRegion = nameof(SidebarClosedIconsRegion);
        public const string SidebarOpenedPatientInfoRegion = "SidebarOpenedPatientInfoRegion";
        public const string SidebarOpenedInstrumentsRegion = nameof(SidebarOpenedInstrumentsRegion);
        public const string SidebarOpenedMediaPlayerRegion = nameof(SidebarOpenedMediaPlayerRegion);
        public const string SidebarOpenedGpsRegion = nameof(SidebarOpenedGpsRegion);
        public const string SidebarOpenedCloseRegion = nameof(SidebarOpenedCloseRegion);
        public const string SidebarOpenedTeleAudiologyRegion = nameof(SidebarOpenedTeleAudiologyRegion);
        /// <summary>
        /// Written "SideBar" with a capital B, unlike the other "Sidebar" names, so the text is
        /// "SideBarConnectRegion".
        /// </summary>
        public const string SideBarConnectRegion = nameof(SideBarConnectRegion);
    }
}
