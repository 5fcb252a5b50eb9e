using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace CyveZo.Ratatosk
{
    /// <summary>
    /// What the MetaData table says about a stored type: the type, its assembly and, optionally, the static
    /// method that creates its instances.
    /// </summary>
    internal class MetaDataInfo
    {
        public string AssemblyString { get; set; }

        public string TypeName { get; set; }

        public string Method { get; set; }

        /// <summary>
        /// Gets the type, loaded from its assembly; null when it cannot be loaded.
        /// </summary>
        public Type Type
        {
            get { return System.Type.GetType(TypeName + ", " + AssemblyString, false); }
        }

        /// <summary>
        /// Creates an instance from the column values of its row: by the creating method when one is named,
        /// else, for an abstract type, as the stored item the row names by id, else by the type's parameterless
        /// constructor, setting the properties that share a column's name.
        /// </summary>
        public object CreateInstance(IEnumerable<KeyValuePair<string, object>> values)
        {
            var type = Type ?? throw new ConfigurationException("Type '{0}' in '{1}' could not be loaded.", TypeName, AssemblyString);
            var columns = values.Where(v => v.Value != DBNull.Value).ToList();
            if (!string.IsNullOrEmpty(Method))
            {
                var method = type.GetMethod(Method, BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic)
                             ?? throw new ConfigurationException("Type '{0}' has no method '{1}'.", TypeName, Method);
                return method.Invoke(null, new object[] { columns });
            }

            // A row of a relation table names an item of an abstract type by its id: the item is read from its own table,
            // whose MetaDataId gives its concrete type.
            var itemId = columns.FirstOrDefault(c => c.Key == type.Name + "Id").Value;
            if (type.IsAbstract && itemId is Guid)
            {
                return typeof(Configuration).GetMethod("CreateInstance", new[] { typeof(Guid) }).MakeGenericMethod(type).Invoke(null, new[] { itemId });
            }

            var instance = Activator.CreateInstance(type, true);
            foreach (var column in columns)
            {
                var property = type.GetProperty(column.Key, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
                if (property != null && property.CanWrite)
                {
                    property.SetValue(instance, column.Value, null);
                }
            }

            return instance;
        }
    }
}
