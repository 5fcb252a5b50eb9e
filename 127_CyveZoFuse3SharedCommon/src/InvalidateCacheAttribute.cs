/*
 * Marks a method, at most once, with an optional list of target names.
 */
using System;

namespace CyveZo.Fuse3.Shared.Common
{
    [AttributeUsage(AttributeTargets.Method, AllowMultiple = false)]
    public sealed class InvalidateCacheAttribute : Attribute
    {
        /// <summary>
        /// Through params the attribute can be applied with no arguments, which gives an empty
        /// array.
        /// </summary>
        public InvalidateCacheAttribute(params string[] target)
        {
            Target = target;
        }

        public string[] Target { get; private set; }
    }
}
