using System;
using System.Collections.Generic;

namespace CyveZo.Ratatosk.Product
{
    /// <summary>
    /// Carries the properties, shared between blackboards, that changed on the sending blackboard.
    /// </summary>
    internal class SharedPropertiesChangedEventArgs : EventArgs
    {
        internal IEnumerable<BlackboardProperty> SharedProperties { get; set; }
    }
}
