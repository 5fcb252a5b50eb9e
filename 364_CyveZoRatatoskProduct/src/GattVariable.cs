using System;

using CyveZo.Ratatosk.Product;

namespace CyveZo.Ratatosk.Product
{
    /// <summary>
    /// A named change to one GattEntry: either a whole value, or an element or run of elements
    /// starting at Index. Key combines Name and Index, e.g. "Gain:2".
    /// </summary>
    public class GattVariable
    {
        /// <summary>
        /// Name of the field
        /// </summary>
        public string Name { get; protected set; }
        /// <summary>
        /// Value to be applied to the field
        /// </summary>
        public object Value { get; protected set; }
        /// <summary>
        /// Index into the field - if applicable
        /// </summary>
        public int Index { get; protected set; }

        /// <summary>
        /// returns a string unique for the name and index of this variable. Can be used as dictionary key.
        /// </summary>
        public string Key { get { return Name + ":" + Index; } }

        /// <summary>
        /// Initializes a new instance of the GattVariable class.
        /// </summary>
        /// <param name="name">Name of the variable.</param>
        /// <param name="value">Value for variable.</param>
        /// <param name="index">Vaild if addressing an array.</param>
        public GattVariable(string name, object value, int index)
        {
            if (String.IsNullOrEmpty(name))
                throw new ArgumentException("name should not be null or empty");

            Name = name;
            Value = value;
            Index = index;
        }

        /// <summary>
        /// Initializes a new instance of the GattVariable class.
        /// </summary>
        /// <param name="name">Name of the variable.</param>
        /// <param name="value">Value for variable.</param>
        public GattVariable(string name, object value)
            : this(name, value, 0)
        {
        }

        /// <summary>
        /// Reads the entry's current value, changes it, and assigns the whole value back. While
        /// attached, both steps go through the page bytes.
        /// </summary>
        public virtual void UpdateEntry(GattEntry entry)
        {
            // Single non-binary fields are replaced outright, and Index is ignored.
            if (entry.FieldCount == 1 && entry.Type != GattEntryType.Binary)
            {
                entry.Value = Value;
                return;
            }

            // Multi-field binary is turned into one byte[] per field, so Index selects a whole
            // field.
            Array entryValue = entry.Type == GattEntryType.Binary && entry.FieldCount > 1 ?
                (entry.Value as byte[,]).ToJaggedArray() :
                entry.Value as Array;

            // If Index is out of range, the value is left as it was but still assigned back.
            if (Index >= 0 && Index < entryValue.Length)
            {
                Array val = Value as Array;
                // With several fields, Value fills one slot. For a single binary field, an array
                // Value is copied byte by byte from Index and must fit in the remaining bytes.
                if (val == null || entry.FieldCount > 1)
                {
                    // copy a single value into an array
                    entryValue.SetValue(Value, Index);
                }
                else
                {
                    // copy array into array
                    for (int i = 0; i < val.Length; i++)
                        entryValue.SetValue(val.GetValue(i), Index + i);
                }
            }

            // Restored to byte[,], the shape the entry expects for multi-field binary.
            if( entry.Type == GattEntryType.Binary && entry.FieldCount > 1)
                {
                    entryValue = (entryValue as byte[][]).To2dArray();
                }
                entry.Value = entryValue;
        }
    }
}
