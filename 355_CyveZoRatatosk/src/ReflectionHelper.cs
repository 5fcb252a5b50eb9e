using System;
using System.Reflection;

namespace CyveZo.Ratatosk
{
    /// <summary>
    /// Reads and writes members that a type does not expose publicly.
    /// </summary>
    public static class ReflectionHelper
    {
        /// <summary>
        /// Reads an instance field of any visibility, searching the base types too. When the field
        /// does not exist, returns default(T) if defaultIfMissing is set, else throws.
        /// </summary>
        public static T GetPrivateField<T>(object instance, string fieldName, bool defaultIfMissing = false)
        {
            if (instance == null) throw new ArgumentNullException(nameof(instance));

            for (var type = instance.GetType(); type != null; type = type.BaseType)
            {
                var field = type.GetField(fieldName, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public);
                if (field != null)
                {
                    return (T)field.GetValue(instance);
                }
            }

            if (defaultIfMissing)
            {
                return default(T);
            }
            throw new MissingFieldException(instance.GetType().FullName, fieldName);
        }
    
        /// <summary>
        /// Writes an instance field of any visibility, searching the base types too; throws when
        /// the field does not exist.
        /// </summary>
        public static void SetPrivateField(object instance, string fieldName, object value)
        {
            if (instance == null) throw new ArgumentNullException(nameof(instance));

            for (var type = instance.GetType(); type != null; type = type.BaseType)
            {
                var field = type.GetField(fieldName, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public);
                if (field != null)
                {
                    field.SetValue(instance, value);
                    return;
                }
            }

            throw new MissingFieldException(instance.GetType().FullName, fieldName);
        }

        /// <summary>
        /// Reads a property of any visibility, also one declared on a base type.
        /// </summary>
        public static T GetProperty<T>(this object instance, string propertyName)
        {
            if (instance == null) throw new ArgumentNullException(nameof(instance));

            for (var type = instance.GetType(); type != null; type = type.BaseType)
            {
                var property = type.GetProperty(propertyName, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.DeclaredOnly);
                if (property != null && property.GetMethod != null)
                {
                    return (T)property.GetValue(instance);
                }
            }
            throw new MissingMemberException(instance.GetType().FullName, propertyName);
        }

        /// <summary>
        /// Sets a property of any visibility, also one with a private setter declared on a base
        /// type.
        /// </summary>
        public static void SetProperty(this object instance, string propertyName, object value)
        {
            if (instance == null) throw new ArgumentNullException(nameof(instance));

            for (var type = instance.GetType(); type != null; type = type.BaseType)
            {
                var property = type.GetProperty(propertyName, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.DeclaredOnly);
                if (property != null && property.SetMethod != null)
                {
                    property.SetValue(instance, value);
                    return;
                }
            }
            throw new MissingMemberException(instance.GetType().FullName, propertyName);
        }
    }
}
