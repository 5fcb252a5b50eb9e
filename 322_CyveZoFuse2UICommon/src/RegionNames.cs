/*
 * Names for UI regions, from the shell and menu down to sign-in, express fit and accessory areas.
 * Most values come from nameof. A few are literals, and two of them differ from their field names.
 */
namespace CyveZo.Fuse2.UICommon
{
    public static class RegionNames
    {
        public const string BeepsVCNavigation = nameof(BeepsVCNavigation);
        /// <summary>
        /// Value is "CounselingContent", not "Counseling".
        /// </summary>
        public const string Counseling = "CounselingContent";
        public const string CounselingNavigation = nameof(CounselingNavigation);
        public const string ConnectionFlowNavigation = nameof(ConnectionFlowNavigation);
        public const string Footer = nameof(Footer);
        public const string FullPageContent = nameof(FullPageContent);
        /// <summary>
        /// Value is "PreparationRegion", without the InSitu prefix.
        /// </summary>
        public const string InSituPreparationRegion = "PreparationRegion";
        public const string InSituMainAudiometryViewRegion = "InSituMainAudiometryViewRegion";
        public const string MainContent = nameof(MainContent);
        public const string MainSystemContent = nameof(MainSystemContent);
        public const string ShellContent = nameof(ShellContent);
        public const string ShellNavigation = nameof(ShellNavigation);
        public const string Menu = "Menu";
        public const string MenuRightRegion = "MenuRightRegion";
        public const string MenuPatientInfoRegion = "MenuPatientInfoRegion";
        public const string NavigationRightRegion = "NavigationRightRegion";
        public const string ExpressFitFooterRegion = nameof(ExpressFitFooterRegion);
        /// <summary>
        /// Literal "ExpressFitConnection"; it is distinct from ExpressFitNames.ExpressFitConnect,
        /// whose value is "ExpressFitConnect".
        /// </summary>
        public const string ExpressFitConnection = "ExpressFitConnection";
        public const string HITestMainContent = nameof(HITestMainContent);
        /// <summary>
        /// Same text as SignInRegionNames.SignInDialogRegion; changing one alone makes them name
        /// different regions.
        /// </summary>
        public const string SignInDialogRegion = nameof(SignInDialogRegion);
        public const string DiscoveryScreenCommunicationInterface = nameof(DiscoveryScreenCommunicationInterface);
        /// <summary>
        /// Same string as SignInRegionNames.SignInRegion.
        /// </summary>
        public const string SignInContent = nameof(SignInContent);
        /// <summary>
        /// Same text as SignInRegionNames.SignInSaveRegion.
        /// </summary>
        public const string SignInSaveRegion = nameof(SignInSaveRegion);
        public const string ConnectionFlowRootRegion = nameof(ConnectionFlowRootRegion);
        public const string SaveRemoteServiceRegion = nameof(SaveRemoteServiceRegion);
        public const string AccessoryPairingBar = nameof(AccessoryPairingBar);
        public const string AccessoryToolBar = nameof(AccessoryToolBar);
        public const string AccessoryCenter = nameof(AccessoryCenter);
        public const string AccessoryFeatures = nameof(AccessoryFeatures);
        public const string AccessoryFeaturesStrip = nameof(AccessoryFeaturesStrip);
    }
}
