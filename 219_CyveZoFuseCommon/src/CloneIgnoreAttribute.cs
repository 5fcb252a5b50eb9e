namespace CyveZo.Fuse.Common
{
    using System;

    /// <summary>
    /// Attribute to mark a field in a CloneableObject that should not be copied to
    /// the duplicate on a Clone call.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field, Inherited = false)]
    public sealed class CloneIgnoreAttribute : Attribute
    {
    }
}
