using System;
using System.Collections.Generic;

namespace CyveZo.Ratatosk.NvramLayout
{
    /// <summary>
    /// A layout item whose properties other items in the same layout can stand in for, by their
    /// InterceptingGet and InterceptingSet methods.
    /// </summary>
    public interface IInterceptableLayoutItem
    {
        Dictionary<string, Func<object>> OverrideGetters { get; set; }

        Dictionary<string, List<Action<object>>> OverrideSetters { get; set; }
    }
}
