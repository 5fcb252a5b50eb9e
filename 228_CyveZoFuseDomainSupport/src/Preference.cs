/*
 * Holds one preference value with a default and an enabled flag, and raises PropertyChanged with
 * the property's name whenever the value, the default or the enabled state is assigned. Outside
 * code can only read Value and changes it through SetValue, which subclasses may override.
 * IsDefaultSameAsValue compares value and default.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using CyveZo.Fuse.Common;

namespace CyveZo.Fuse.DomainSupport
{
    public class Preference : INotifyPropertyChanged
    {
        protected object _Value;
        private object _DefaultValue;
        private Dictionary<SourcePreference, object> _DefaultValues = new Dictionary<SourcePreference, object>();
        private bool _Enabled = true;

        public Preference()
            : base()
        {
            this.ID = String.Empty;
            this.Name = null;
            this.Source = SourcePreference.Platform;
        }

        public String ID { get; set; }
        public ObjectName Name { get; set; }
        public SourcePreference Source { get; set; }
        public PreferenceDataType Type { get; set; }

        /// <summary>
        /// Intended as a way for Controls using this Setting (BindingSource, really) to specify Preference-specific
        /// default values before passing the Setting off to the Binding.
        /// </summary>
        public Dictionary<SourcePreference, object> DefaultValues
        {
            get
            {
                // The setter accepts null, so the getter recreates an empty dictionary on demand
                // and callers never receive null.
                if (_DefaultValues == null)
                {
                    _DefaultValues = new Dictionary<SourcePreference, object>();
                }
                return _DefaultValues;
            }
            set { _DefaultValues = value; }
        }

        public object Value
        {
            get { return _Value; }
        }
        public object DefaultValue
        {
            get { return _DefaultValue; }
            set 
            { 
                // There is no equality check, so assigning the same default again still raises a
                // notification.
                _DefaultValue = value;
                this.NotifyChange(PropertyKeyNames.DefaultValue);
            }
        }
        public Boolean Enabled
        {
            get { return _Enabled; }
            set
            {
                _Enabled = value;
                this.NotifyChange(PropertyKeyNames.Enabled);
            }
        }

        public virtual void SetValue(object value)
        {
            // Notifies even when the new value equals the old one.
            _Value = value;
            this.NotifyChange(PropertyKeyNames.Value);
        }
        public virtual Boolean IsDefaultSameAsValue()
        {
            // Object.Equals returns true when both are null and false when only one is. Otherwise
            // it uses the default's Equals, so a boxed int 5 and a boxed long 5 compare unequal.
            return Object.Equals(this.DefaultValue, this.Value);
        }

        #region INotifyPropertyChanged Members

        public event PropertyChangedEventHandler PropertyChanged;

        internal void NotifyChange(string propertyName)
        {
            // With no subscribers the notification is skipped.
            if (this.PropertyChanged != null)
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
        #endregion

        /// <summary>
        /// These strings match the property names, so handlers can compare PropertyName against
        /// them.
        /// </summary>
        public static class PropertyKeyNames
        {
            public const String Value = "Value";
            public const String DefaultValue = "DefaultValue";
            public const String Enabled = "Enabled";
        }
    }
}
