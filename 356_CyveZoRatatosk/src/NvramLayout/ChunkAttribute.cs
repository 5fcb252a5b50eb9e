/*
 * Two attributes that apply only to properties, at most one of each per property, and are
 * inherited: one holds a sort order, which is -1 when none is given, and the other holds a
 * serializer type; both values can be changed after construction.
 */
using System;

namespace CyveZo.Ratatosk.NvramLayout
{
    [AttributeUsage(AttributeTargets.Property, AllowMultiple = false, Inherited = true)]
    public sealed class CrititcalOrderAttribute : Attribute
    {
        public CrititcalOrderAttribute()
            : this(-1)
        {
        }

        public CrititcalOrderAttribute(int sortOrder)
        {
            this.SortOrder = sortOrder;
        }

        public int SortOrder { get; set; }
    }

    [AttributeUsage(AttributeTargets.Property, AllowMultiple = false, Inherited = true)]
    public sealed class CustomDataSerializerAttribute : Attribute
    {
        public CustomDataSerializerAttribute(Type serializerType)
        {
            this.SerializerType = serializerType;
        }

        public Type SerializerType { get; set; }
    }
}
