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
    /// A model whose properties live in a store keyed by property name (seeded by the subclass),
    /// read and written through GetValue and SetValue; each property is checked against its
    /// data annotations for the view's IDataErrorInfo.
    /// </summary>
    public abstract class DataValidation : NotifyPropertyChanged, IDataErrorInfo
    {
        private readonly Dictionary<string, object> _Values;

        protected DataValidation(Dictionary<string, object> values)
        {
            _Values = values ?? new Dictionary<string, object>();
        }

        protected T GetValue<T>(Expression<Func<T>> property)
        {
            return _Values.TryGetValue(GetName(property), out var value) && value is T typed ? typed : default;
        }

        protected void SetValue<T>(Expression<Func<T>> property, T value)
        {
            var name = GetName(property);
            if (_Values.TryGetValue(name, out var old) && Equals(old, value))
            {
                return;
            }
            _Values[name] = value;
            OnPropertyChanged(name);
        }

        public string Error => string.Join(Environment.NewLine, GetType().GetProperties().Select(p => this[p.Name]).Where(e => !string.IsNullOrEmpty(e)));

        public string this[string columnName]
        {
            get
            {
                var property = GetType().GetProperty(columnName);
                if (property == null)
                {
                    return null;
                }
                var results = new List<ValidationResult>();
                Validator.TryValidateProperty(property.GetValue(this), new ValidationContext(this) { MemberName = columnName }, results);
                return results.Count == 0 ? null : string.Join(Environment.NewLine, results.Select(r => r.ErrorMessage));
            }
        }

        private static string GetName<T>(Expression<Func<T>> property)
        {
            return ((MemberExpression)property.Body).Member.Name;
        }
    }
}
