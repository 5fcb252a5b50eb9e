/*
 * Pairs an enum value with a display name and holds no other logic.
 */
using System;
using System.ComponentModel;
using System.Reflection;

namespace CyveZo.XPlatform.BleIdentifier.Organization
{
    public class BleProperty<T> where T: struct
    {
        public T Value { get; set; }
        public string DisplayName { get; set; }

        public BleProperty(T value, string displayName)
        {
            // The constraint where T: struct still admits types such as int, so the enum check
            // runs at construction and throws ArgumentException.
            if(!typeof(T).GetTypeInfo().IsEnum)
            {
                // T must be an enumerated type
                throw new ArgumentException("T must be an enumerated type");
            }
            
            Value = value;
            DisplayName = displayName;
        }
    }
}
