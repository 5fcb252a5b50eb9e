/*
 * Name and value of one firmware variable; the name must be non-empty, and an internal flag marks
 * values excluded from preset synchronization.
 */
using System;

namespace CyveZo.Ratatosk.Product
{
    public class FirmwareVariable
    {
        public string Name { get; private set; }
        public object Value { get; private set; }

        internal bool NotForPreset { get; set; }

        public FirmwareVariable(string name, object value)
        {
            if (string.IsNullOrEmpty(name)) throw new ArgumentNullException("name");

            this.Name = name;
            this.Value = value;
        }
    }
}
