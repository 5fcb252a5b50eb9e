/*
 * Adds to the variable-size layout item two string-keyed delegate dictionaries, one of value
 * getters and one of setter action lists, both created empty per instance.
 */
using System;
using System.Collections.Generic;

namespace CyveZo.Ratatosk.NvramLayout
{
    public abstract class VariableSizedInterceptableLayoutItem : VariableSizeLayoutItem, IInterceptableLayoutItem
    {
        public Dictionary<string, Func<object>> OverrideGetters { get; set; }
        public Dictionary<string, List<Action<object>>> OverrideSetters { get; set; }

        /// <summary>
        /// Implicitly chains to the base parameterless constructor, so every instance starts at
        /// address 0 with size 4.
        /// </summary>
        protected VariableSizedInterceptableLayoutItem()
        {
            OverrideGetters = new Dictionary<string, Func<object>>();
            OverrideSetters = new Dictionary<string, List<Action<object>>>();
        }
    }
}
