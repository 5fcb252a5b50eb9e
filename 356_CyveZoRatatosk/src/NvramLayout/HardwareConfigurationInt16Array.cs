using System;
using System.Collections.Generic;
using CyveZo.Ratatosk.Properties;


namespace CyveZo.Ratatosk.NvramLayout
{
    /// <summary>
    /// Read-only view over a name-to-Int16[] map, built only inside the assembly from an existing
    /// dictionary.
    /// </summary>
    public class HardwareConfigurationInt16Array : Dictionary<string, Int16[]>
    {
        // This constructor will make sure that the Add-method is overridden and 
        // nullified (read-only).
        // The constructor is made internal since we don't want the casting to be
        // performed outside the scope of the layout SDK.
        internal HardwareConfigurationInt16Array(IDictionary<string, Int16[]> feed)
            : base(feed)
        {
        }

        /// <summary>
        /// The "new" modifier only hides the base method; calls made through a Dictionary or
        /// IDictionary reference still add.
        /// </summary>
        public new void Add(string key, Int16[] value)
        {
            throw new NotSupportedException(Resources.CollectionIsReadOnly);
        }

        /// <summary>
        /// Hides Remove the same way; the base Remove can still be reached through a base-typed
        /// reference.
        /// </summary>
        public new void Remove(string key)
        {
            throw new NotSupportedException(Resources.CollectionIsReadOnly);
        }
    }
}
