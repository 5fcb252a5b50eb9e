/*
 * Names of module groups as plain string constants. A caller passes one to the module loader, as
 * WebUpdateState does with WebUpdate when it activates.
 */
namespace CyveZo.Fuse2.EllaTor.Support
{
    /// <summary>
    /// Class ModuleGroup.
    /// </summary>
    public static class ModuleGroup
    {
        #region Public Fields

        public const string Main = "Main";
        public const string StandAlone = "StandAlone";
        public const string Fitting = "Fitting";
        public const string Theme = "Theme";
        public const string Counseling = "Counseling";
        public const string SmartLauncher = "SmartLauncher";
        public const string XML = "XML";
        /// <summary>
        /// The value is "Misc" rather than the field name, so code that names this group by string
        /// must use "Misc".
        /// </summary>
        public const string Miscellaneous = "Misc";
        public const string Connection = "Connection";
        public const string ExpressFit = "ExpressFit";
        public const string LoadAfterInitialization = "LoadAfterInitialization";
        public const string Debug = "Debug";
        public const string Play = "Play";
        public const string Noah = "Noah";
        /// <summary>
        /// Loaded by WebUpdateState during its activation, before it navigates to the background
        /// view.
        /// </summary>
        public const string WebUpdate = "WebUpdate";
        public const string Patient = "Patient";

        public const string LegacyAccessories = "LegacyAccessories";
        public const string Accessories = "Accessories";

        #endregion Public Fields
    }
}
