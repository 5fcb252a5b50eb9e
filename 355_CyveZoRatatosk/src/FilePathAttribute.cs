/*
 * Marks a property as a file path with an extension and description; one per property.
 */
using System;

namespace CyveZo.Ratatosk
{
    [AttributeUsage(AttributeTargets.Property, AllowMultiple = false, Inherited = true)]
    public sealed class FilePathAttribute : Attribute
    {
        public string Extension { get; set; }

        public string Description { get; set; }
    }
}
