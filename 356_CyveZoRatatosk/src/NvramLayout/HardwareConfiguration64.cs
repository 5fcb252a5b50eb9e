using System;
using System.Collections.Generic;
using CyveZo.Ratatosk.Properties;

namespace CyveZo.Ratatosk.NvramLayout
{
    /// <summary>
    /// Read-only view over a name-to-long map, built from the feed dictionary.
    /// </summary>
    public class HardwareConfiguration64 : Dictionary<string, long>
    {
        // This constructor will make sure that the Add-method is overridden and 
        // nullified (read-only).
        // The constructor is made internal since we don't want the casting to be
        // performed outside the scope of the layout SDK.
        internal HardwareConfiguration64(IDictionary<string, long> feed)
            : base(feed)
        {
        }

        /// <summary>
        /// Hides the base Add only on this static type; a Dictionary-typed reference still allows
        /// additions.
        /// </summary>
        public new void Add(string key, long value)
        {
            throw new NotSupportedException(Resources.CollectionIsReadOnly);
        }

        /// <summary>
        /// Hides the base Remove only on this static type; a base reference still allows removal.
        /// </summary>
        public new void Remove(string key)
        {
            throw new NotSupportedException(Resources.CollectionIsReadOnly);
        }
    }
}
