namespace DRANOZA.Web.Localization.Resources {
    using System.Globalization;
    using System.Resources;

    /// <summary>
    ///   The resource lookup the generated FittingLanguage.*.Designer.cs parts call; its strings are
    ///   the resources named DRANOZA.Web.Localization.Resources.FittingLanguage of this assembly.
    /// </summary>
    public partial class FittingLanguage {
        private static ResourceManager resourceMan;

        private static CultureInfo resourceCulture;

        public static ResourceManager ResourceManager {
            get {
                resourceMan ??= new ResourceManager("DRANOZA.Web.Localization.Resources.FittingLanguage", typeof(FittingLanguage).Assembly);
                return resourceMan;
            }
        }

        public static string _9743 {
            get {
                return ResourceManager.GetString("9743", resourceCulture);
            }
        }

        public static string _9744 {
            get {
                return ResourceManager.GetString("9744", resourceCulture);
            }
        }
    }
}
