/*
 * Name and value of a variable, with no preset flag; a null or empty name throws, and neither
 * property can be set from outside.
 */
using System;

namespace CyveZo.Ratatosk.Product
{
    public class ForeignFirmwareVariable
    {
        public string Name { get; private set; }
        public object Value { get; private set; }

        public ForeignFirmwareVariable(string name, object value)
        {
            if (string.IsNullOrEmpty(name)) throw new ArgumentNullException("name");

            this.Name = name;
            this.Value = value;
        }
    }
}
