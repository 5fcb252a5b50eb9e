using System;
namespace CyveZo.Fuse3.Shared.Common
{
    /// <summary>
    /// This attribute marks object for ignoring while clonning an object or its child object.
    /// </summary>
    [AttributeUsage(AttributeTargets.All)]
    public sealed class CloneIgnoreAttribute : Attribute
    {
    }
}
