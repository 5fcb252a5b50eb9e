using System;

namespace CyveZo.Ratatosk.NvramLayout
{
    /// <summary>
    /// Marks a layout item class as a system layout item.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, Inherited = true, AllowMultiple = false)]
    public sealed class SystemLayoutItemAttribute : Attribute
    {
    }
}
