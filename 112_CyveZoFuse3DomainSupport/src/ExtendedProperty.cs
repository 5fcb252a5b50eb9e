using CyveZo.Fuse3.DomainSupport.Interfaces;
using CyveZo.Fuse3.Shared.Common;
using CyveZo.XPlatform.Common;
using System;
using System.Collections.Generic;

namespace CyveZo.Fuse3.DomainSupport
{
    /// <summary>
    /// Represents a ExtendedProperty in a Extended Settings json object
    /// </summary>
    public class ExtendedProperty : IExtendedProperty, IPortableClonable, IDisposable
    {
        public ExtendedPropertyType PropertyType { get; set; }

        public List<PropertyValue> PropertyValuesList { get; set; }
        public string DefaultValue { get; set; }
        /// <summary>
        /// Creates a new instance of type <see cref="IPortableClonable"/>.
        /// </summary>
        /// <returns>
        /// A new object that is a copy of the current instance.
        /// </returns>
        public virtual object Clone()
        {
            // The copy constructor is used, so the clone gets its own PropertyValuesList.
            return new ExtendedProperty(this);
        }

        /// <summary>
        /// Condition for default constructor.
        /// </summary>
        /// <example>PropertyType == MultiSelection</example>
        public ExtendedProperty()
        {
            // A new property starts as a multi-selection with an empty value list and no default
            // value.
            PropertyType = ExtendedPropertyType.MultiSelection;
            PropertyValuesList = new List<PropertyValue>();
            DefaultValue = null;
        }

        /// <summary>
        /// Copy constructor
        /// </summary>
        /// <param name="extendedProperty"> to create a new instance of type <see cref="ExtendedProperty"/>.</param>
        /// <exception cref="ArgumentNullException">extendedProperty</exception>
        public ExtendedProperty(ExtendedProperty extendedProperty)
        {
            // Passing null throws ArgumentNullException instead of yielding an empty copy.
            if (extendedProperty == null)
            {
                throw new ArgumentNullException(nameof(extendedProperty), "parameter should not be null");
            }

            PropertyType = extendedProperty.PropertyType;
            // The list is copied, so adding or removing values on a clone leaves the source as it
            // is, and the reverse; the values themselves are shared.
            PropertyValuesList = extendedProperty.PropertyValuesList != null ? new List<PropertyValue>(extendedProperty.PropertyValuesList) : null;
            DefaultValue = extendedProperty.DefaultValue;
        }
        /// <summary>
        /// Has no body; it releases nothing.
        /// </summary>
        public virtual void Dispose()
        {
        }
    }
}
