/*
 * A parameterless attribute with no data that marks a method, at most once.
 */
using System;

namespace CyveZo.Fuse3.Shared.Common
{
    [AttributeUsage(AttributeTargets.Method, AllowMultiple = false)]
    public sealed class RequiresInternetAttribute : Attribute
    {
        public RequiresInternetAttribute()
        {
        }
    }
}
