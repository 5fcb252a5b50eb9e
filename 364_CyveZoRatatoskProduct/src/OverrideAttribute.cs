/*
 * Method attribute that carries a required replacement name, read back through OverriddenName. A
 * null or empty name throws ArgumentException.
 */
namespace CyveZo.Ratatosk.Product
{
    using System;

    [AttributeUsage(AttributeTargets.Method, AllowMultiple = false, Inherited = false)]
    public sealed class OverrideAttribute : Attribute
    {
        private readonly string name;

        /// <summary>
        /// Private, so the attribute cannot be applied without a name.
        /// </summary>
        private OverrideAttribute()
        {
        }

        public OverrideAttribute(string name)
            : this()
        {
            if (string.IsNullOrEmpty(name))
            {
                throw new ArgumentException("Name requried.");
            }
            this.name = name;
        }

        public string OverriddenName
        {
            get
            {
                return this.name;
            }
        }
    }
}
