using System.Collections.Generic;

namespace CyveZo.XPlatform.CloudCommonData
{
    /// <summary>
    /// Wrapper for a store list in service responses.
    /// </summary>
    public class StoreCollection
    {
        /// <summary>
        /// Gets or sets the types.
        /// </summary>
        /// <value>The types.</value>
        public List<StoreModel> Stores { get; set; }
    }
}
