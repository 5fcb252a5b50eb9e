/*
 * A marker attribute without members, for methods only, at most once per method and not inherited.
 */
using System;

namespace CyveZo.Algorithm.Core
{
    [AttributeUsage(AttributeTargets.Method, AllowMultiple = false, Inherited = false)]
    public sealed class PropertyTransformationAttribute : Attribute
    {
    }
}
