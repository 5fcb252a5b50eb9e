/*
 * Publishes a type's static fields as application-wide resources. Each field's name is cleaned of
 * auto-property backing-field markers and used as the key. The field's current value becomes the
 * resource. The safe path writes only over a key that already resolves to a value of the same
 * runtime type, while the other path writes in every case.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows;

namespace CyveZo.Fuse3.Theme.WPF.Extensions
{
    public static class ResourcesDictionaryExtensions
    {
        /// <summary>
        /// Pushes every static field of the type into the application resources, keyed by
        /// field name. With isSafe only keys that already exist with the same runtime type are
        /// replaced.
        /// </summary>
        public static void AddValuesToResourceDictionary(this Type type, bool isSafe = true)
        {
            // GetRuntimeFields also returns non-public fields; instance fields are filtered out. A
            // null type gives null, and nothing is written.
            List<FieldInfo> properties = type?.GetRuntimeFields()?.Where(x => x.IsStatic)?.ToList();
            if (properties != null)
            {
                for (int i = 0; i < properties.Count; i++)
                {
                    FieldInfo fieldInfo = properties[i];

                    if (fieldInfo != default(FieldInfo))
                    {
                        // For example, '<Accent>k__BackingField' becomes 'Accent', while a plain
                        // field such as BlackColor keeps its name.
                        string name = fieldInfo.Name.Replace("<", string.Empty).Replace(">k__BackingField", string.Empty);
                        // The value is read at call time, so the resource holds a snapshot of the
                        // field.
                        object value = fieldInfo.GetValue(null);
                        if (isSafe)
                        {
                            TryAddValueToResourceDictionary(name, value);
                        }
                        else
                        {
                            AddValueToResourceDictionary(name, value);
                        }
                    }
                }
            }
        }

        internal static void AddValueToResourceDictionary(this string name, object value)
        {
            Application.Current.Resources[name] = value;
        }

        internal static bool TryAddValueToResourceDictionary(this string name, object value)
        {
            bool result = false;
            // A null value never replaces anything, and the runtime types must match exactly. For
            // example, a Color is not written over a key that holds a SolidColorBrush.
            object resource = Application.Current.TryFindResource(name);
            if (resource != null && value != null && resource.GetType() == value.GetType())
            {
                Application.Current.Resources[name] = value;
                result = true;
            }
            return result;
        }
    }
}
