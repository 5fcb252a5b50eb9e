using System;

namespace CyveZo.Ratatosk.Product
{
    /// <summary>
    /// Marks a component or property class as filled from configuration data (table-driven).
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false, Inherited = true)]
    public sealed class IsDataDrivenAttribute : Attribute
    {
    }
}
