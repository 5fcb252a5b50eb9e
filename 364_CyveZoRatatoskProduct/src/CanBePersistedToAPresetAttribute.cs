/*
 * Marker attribute with no data for fields; it may be applied more than once and is not inherited.
 */
using System;

namespace CyveZo.Ratatosk.Product
{
    [AttributeUsage(AttributeTargets.Field, AllowMultiple = true, Inherited = false)]
    public sealed class CanBePersistedToAPresetAttribute : Attribute
    {
        public CanBePersistedToAPresetAttribute()
        {
        }
    }
}
