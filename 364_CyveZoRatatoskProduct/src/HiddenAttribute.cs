using System;

namespace CyveZo.Ratatosk.Product
{
    /// <summary>
    /// Marks a command or property as hidden from the user interface.
    /// </summary>
    [AttributeUsage(AttributeTargets.Method | AttributeTargets.Property | AttributeTargets.Class, AllowMultiple = false, Inherited = true)]
    public sealed class HiddenAttribute : Attribute
    {
    }
}
