using System;
using System.Collections.Generic;

namespace CyveZo.Ratatosk.NvramLayout
{
    /// <summary>
    /// The fixed-size counterpart of <see cref="VariableSizedInterceptableLayoutItem"/>.
    /// </summary>
    public abstract class FixedSizeInterceptableLayoutItem : FixedSizeLayoutItem, IInterceptableLayoutItem
    {
        public Dictionary<string, Func<object>> OverrideGetters { get; set; }
        public Dictionary<string, List<Action<object>>> OverrideSetters { get; set; }

        protected FixedSizeInterceptableLayoutItem(string name, int address, int size, bool ignoreCrc)
            : base(name, address, size, ignoreCrc)
        {
            OverrideGetters = new Dictionary<string, Func<object>>();
            OverrideSetters = new Dictionary<string, List<Action<object>>>();
        }
    }
}
