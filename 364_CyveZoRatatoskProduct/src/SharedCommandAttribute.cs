using System;

namespace CyveZo.Ratatosk.Product
{
    /// <summary>
    /// Marks a command as shared: it is run once for both sides of a binaural pair.
    /// </summary>
    [AttributeUsage(AttributeTargets.Method, AllowMultiple = false, Inherited = false)]
    public sealed class SharedCommandAttribute : Attribute
    {
    }
}
