using System;

namespace CyveZo.Ratatosk.Product
{
    /// <summary>
    /// Declares a calibration item of a component: its name, type and values (in array string form).
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true, Inherited = false)]
    public sealed class CalibrationItemAttribute : Attribute
    {
        public CalibrationItemAttribute(string name, Type type, string values)
        {
            if (string.IsNullOrEmpty(name))
            {
                throw new ArgumentException("name");
            }

            Name = name;
            Type = type;
            Values = values;
        }

        public string Name { get; private set; }

        public Type Type { get; private set; }

        public string Values { get; private set; }

        public bool FromConfiguration { get; set; }

        public object MaxValue { get; set; }

        public object MinValue { get; set; }
    }
}
