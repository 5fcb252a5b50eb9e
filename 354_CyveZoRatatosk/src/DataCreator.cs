using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Reflection;

namespace CyveZo.Ratatosk
{
    /// <summary>
    /// Creates a configured item from its row: the type the row's metadata names, with its
    /// <see cref="ConfigurationPropertyAttribute"/> properties set from the row's columns, its dictionaries from
    /// their key/value tables and its arrays of items from their relation tables.
    /// </summary>
    internal static class DataCreator
    {
        public static T CreateFromData<T>(DataRow row, RatatoskSqlConnection connection)
        {
            var type = typeof(T);
            MetaDataInfo info = null;
            if (row.Table.Columns.Contains("MetaDataId") && row["MetaDataId"] != DBNull.Value &&
                MetaDataHandler.MetaDataCache.TryGetValue(row.Field<Guid>("MetaDataId"), out info))
            {
                if (!string.IsNullOrEmpty(info.Method))
                {
                    return (T)info.CreateInstance(row.Table.Columns.Cast<DataColumn>().Select(c => new KeyValuePair<string, object>(c.ColumnName, row[c])));
                }

                type = info.Type ?? type;
            }

            var item = Activator.CreateInstance(type, true);
            var properties = type.GetProperties(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
                                 .Select(p => new { p, at = (ConfigurationPropertyAttribute)Attribute.GetCustomAttribute(p, typeof(ConfigurationPropertyAttribute), true) })
                                 .Where(c => c.at != null && c.p.CanWrite)
                                 .OrderBy(c => c.at.LoadOrder);
            foreach (var c in properties)
            {
                var property = c.p;
                var propertyType = property.PropertyType;
                if (row.Table.Columns.Contains(property.Name))
                {
                    if (row[property.Name] != DBNull.Value)
                    {
                        property.SetValue(item, ToType(row[property.Name], propertyType), null);
                    }
                }
                else if (propertyType.IsGenericType && typeof(IDictionary).IsAssignableFrom(propertyType))
                {
                    var read = typeof(SqlDataPopulator).GetMethod("GetKeyValuePairs", BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic).MakeGenericMethod(typeof(T));
                    property.SetValue(item, read.Invoke(null, new object[] { propertyType, row, property, connection }), null);
                }
                else if (propertyType.IsArray && !SqlDataPopulator.IsSimpleType(propertyType.GetElementType()) && row.Table.Columns.Contains("Id"))
                {
                    var read = typeof(SqlDataPopulator).GetMethod("GetChildrenFromParentId", BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic)
                                                       .MakeGenericMethod(propertyType.GetElementType(), typeof(T));
                    var children = ((IEnumerable)read.Invoke(null, new object[] { row.Field<Guid>("Id") })).Cast<object>().ToArray();
                    var array = Array.CreateInstance(propertyType.GetElementType(), children.Length);
                    Array.Copy(children, array, children.Length);
                    property.SetValue(item, array, null);
                }
            }

            return (T)item;
        }

        private static object ToType(object value, Type type)
        {
            var target = Nullable.GetUnderlyingType(type) ?? type;
            if (target.IsInstanceOfType(value))
            {
                return value;
            }

            var text = value as string;
            if (target.IsEnum)
            {
                return text != null ? Enum.Parse(target, text) : Enum.ToObject(target, value);
            }

            if (target == typeof(Guid))
            {
                return Guid.Parse(value.ToString());
            }

            if (target == typeof(Version))
            {
                return Version.Parse(value.ToString());
            }

            if (target == typeof(Type))
            {
                return Type.GetType(value.ToString(), true);
            }

            if (text != null && !SqlDataPopulator.IsSimpleType(target))
            {
                return ValueSerializer.CreateSerializer(target).Deserialize(text);
            }

            return Convert.ChangeType(value, target, CultureInfo.InvariantCulture);
        }
    }
}
