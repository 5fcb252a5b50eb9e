/*
 * Flag attribute for methods that carries no data, applies at most once and is not inherited.
 */
namespace CyveZo.Ratatosk.Product
{
    using System;

    [AttributeUsage(AttributeTargets.Method, AllowMultiple = false, Inherited = false)]
    public sealed class NotForPresetAttribute : Attribute
    {
        public NotForPresetAttribute()
        {
        }
    }
}
