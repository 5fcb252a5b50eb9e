using System;

namespace CyveZo.Ratatosk
{
    // The same class stands in AddressableConfiguration.cs, which is not in the build yet; when that file joins, this copy goes.
    /// <summary>
    /// Members with this attribute defined are handled by DataStore.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
    public sealed class ConfigurationPropertyAttribute : Attribute
    {
        public bool FromRelation { get; set; }

        public int LoadOrder { get; set; }
    }
}
