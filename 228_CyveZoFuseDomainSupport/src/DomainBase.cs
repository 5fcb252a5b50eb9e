using System;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using CyveZo.Fuse.Common;
using CyveZo.Fuse.Support;

namespace CyveZo.Fuse.DomainSupport
{
    /// <summary>
    /// All domain objects in DFuse should inherit this class
    /// </summary>
    public abstract class DomainBase : DirtyFlagImpl, ICloneable
    {
        protected DomainBase()
        {
        }

        public override string ToString()
        {
            // A property named after the type plus "Name", e.g. "FeatureChangeName" on
            // FeatureChange, takes precedence over every other rule; its value must not be null
            // here.
            PropertyInfo typeNamePropetyInfo = GetType().GetProperty(string.Format(CultureInfo.InvariantCulture, "{0}Name", GetType().Name));
            if (typeNamePropetyInfo != null)
            {
                // domain objects that follow have "NameTypeName" property schema will use that as their ToString result
                return typeNamePropetyInfo.GetValue(this, null).ToString();
            }

            // if a property of type ObjectName was declared, use its ToString result
            List<PropertyInfo> propertyInfos = new List<PropertyInfo>(GetType().GetProperties());
            // Each ObjectName-typed property is meant to come next; the match tests the
            // property's declared type.
            PropertyInfo nameTypePropertyInfo = propertyInfos.Find(info => info.PropertyType.Equals(typeof(ObjectName)));

            // A null ObjectName is skipped so the later fallbacks apply instead of throwing.
            if (nameTypePropertyInfo != null && nameTypePropertyInfo.GetValue(this, null) != null)
            {
                return nameTypePropertyInfo.GetValue(this, null).ToString();
            }

            // if a "Name" property exists, use its ToString result
            PropertyInfo namePropertyInfo = GetType().GetProperty("Name");
            // A null Name is skipped so the fallback to the type name applies instead of throwing.
            if (namePropertyInfo != null && namePropertyInfo.GetValue(this, null) != null)
            {
                return namePropertyInfo.GetValue(this, null).ToString();
            }

            return base.ToString();
        }

        /// <summary>
        /// Clone(shallow) this instance.
        /// </summary>
        public virtual object Clone()
        {
            // Shallow copy: reference-typed members are shared with the original.
            return Utils.CloneInstance(this);
        }

        /// <summary>
        /// Disposes this instance.
        /// </summary>
        public override void Dispose()
        {
            base.Dispose();
        }
    }
}
