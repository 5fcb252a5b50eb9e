namespace CyveZo.Ratatosk.Properties {
    using System;

    /// <summary>
    ///   A strongly-typed resource class, for looking up localized strings, etc.
    /// </summary>
    internal class Resources {

        private static global::System.Resources.ResourceManager resourceMan;

        internal Resources() {
        }

        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    resourceMan = new global::System.Resources.ResourceManager("CyveZo.Ratatosk.SqlDataPopulator.Properties.Resources", typeof(Resources).Assembly);
                }
                return resourceMan;
            }
        }

        internal static string DuplicateEntries {
            get {
                return ResourceManager.GetString("DuplicateEntries");
            }
        }

        internal static string FailedOperation {
            get {
                return ResourceManager.GetString("FailedOperation");
            }
        }

        internal static string IsNotEnough {
            get {
                return ResourceManager.GetString("IsNotEnough");
            }
        }

        internal static string ItemNotFound {
            get {
                return ResourceManager.GetString("ItemNotFound");
            }
        }

        internal static string KeyValuePairs {
            get {
                return ResourceManager.GetString("KeyValuePairs");
            }
        }

        internal static string MultipleMetaData {
            get {
                return ResourceManager.GetString("MultipleMetaData");
            }
        }

        internal static string NotRegistered {
            get {
                return ResourceManager.GetString("NotRegistered");
            }
        }

        internal static string PropertyNotSupported {
            get {
                return ResourceManager.GetString("PropertyNotSupported");
            }
        }
    }
}
