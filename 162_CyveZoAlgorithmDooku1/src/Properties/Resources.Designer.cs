namespace CyveZo.Algorithm.Dooku1.Properties {
    /// <summary>
    ///   The gain model's messages, from Resources.resx.
    /// </summary>
    internal class Resources {
        private static global::System.Resources.ResourceManager resourceMan;

        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    resourceMan = new global::System.Resources.ResourceManager("CyveZo.Algorithm.Dooku1.Properties.Resources", typeof(Resources).Assembly);
                }
                return resourceMan;
            }
        }

        internal static string GenericRange {
            get {
                return ResourceManager.GetString("GenericRange");
            }
        }

        internal static string NoFeedbackSuppressionSupported {
            get {
                return ResourceManager.GetString("NoFeedbackSuppressionSupported");
            }
        }
    }
}
