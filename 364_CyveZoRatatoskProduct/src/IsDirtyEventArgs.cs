using System;

namespace CyveZo.Ratatosk.Product
{
    /// <summary>
    /// Carries whether a blackboard holds changes not yet written to the device.
    /// </summary>
    internal class IsDirtyEventArgs : EventArgs
    {
        internal bool IsDirty { get; private set; }

        internal IsDirtyEventArgs(bool isDirty)
        {
            IsDirty = isDirty;
        }
    }
}
