using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Linq.Expressions;
using CyveZo.Fuse2.IStandAloneDataProvider.Support;

namespace CyveZo.Fuse2.IStandAloneDataProvider.Validation
{
    /// <summary>
    /// A record whose properties live in a store keyed by property name, seeded by the derived
    /// class; each property is checked against its data-annotation attributes for the bindings
    /// that ask (IDataErrorInfo).
    /// </summary>
    public class DataValidation : NotifyPropertyChanged, IDataErrorInfo
    {
        private readonly Dictionary<string, object> _Values;

        protected DataValidation(Dictionary<string, object> values)
        {
            _Values = values ?? new Dictionary<string, object>();
        }

        private static string NameOf<T>(Expression<Func<T>> property)
        {
            return ((MemberExpression)property.Body).Member.Name;
        }

        protected T GetValue<T>(Expression<Func<T>> property)
        {
            return _Values.TryGetValue(NameOf(property), out var value) && value != null ? (T)value : default;
        }

        protected void SetValue<T>(Expression<Func<T>> property, T value)
        {
            var name = NameOf(property);
            if (_Values.TryGetValue(name, out var current) && Equals(current, value))
            {
                return;
            }
            _Values[name] = value;
            OnPropertyChanged(name);
        }

        public string this[string columnName]
        {
            get
            {
                var results = new List<ValidationResult>();
                var value = GetType().GetProperty(columnName)?.GetValue(this);
                Validator.TryValidateProperty(value, new ValidationContext(this) { MemberName = columnName }, results);
                return results.FirstOrDefault()?.ErrorMessage;
            }
        }

        public string Error
        {
            get
            {
                var results = new List<ValidationResult>();
                Validator.TryValidateObject(this, new ValidationContext(this), results, true);
                return results.FirstOrDefault()?.ErrorMessage;
            }
        }
    }
}
