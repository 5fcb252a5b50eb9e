/*
 * A variable symbol for a 16-bit peripheral register in the io memory space, read and written
 * through a Channel under the name Peripheral at its address. The constructor fixes its type as
 * IntSymbolType along with its word layout, and ToString lists the name, the address and any
 * value.
 */
using System;
using System.Globalization;
using System.Text;
using CyveZo.Ratatosk.FirmwareHelpers;
using CyveZo.Ratatosk.Properties;

namespace CyveZo.Ratatosk
{
    public class PeripheralVariableSymbol : VariableSymbol
    {
        internal PeripheralVariableSymbol(String name, String decoratedName, Int16 address, Object value)
        {
            if (name == null)
            {
                throw new ArgumentNullException("name");
            }
            if (name.Length == 0)
            {
                throw new ArgumentException(Resources.NonEmptyStringRequired, "name");
            }
            if (decoratedName == null)
            {
                throw new ArgumentNullException("decoratedName");
            }
            if (decoratedName.Length == 0)
            {
                throw new ArgumentException(Resources.NonEmptyStringRequired, "decoratedName");
            }
            if (address < 0)
            {
                throw new ArgumentOutOfRangeException("address", Resources.NonNegativeNumberRequired);
            }
            if (value == null)
            {
                throw new ArgumentNullException("value");
            }

            Type = new IntSymbolType();
            // The value must be of IntSymbolType's managed type or a type assignable to it;
            // otherwise an ArgumentException names the expected type.
            if (!Type.ManagedType.IsAssignableFrom((value.GetType())))
            {
                throw new ArgumentException(
                    string.Format(CultureInfo.CurrentCulture, Resources.InvalidValueType, Type.ManagedType.FullName),
                    "value");
            }

            // Every peripheral symbol gets this same layout: two words of size 2 in an io space
            // whose word size is also 2.
            WordSize = 2;
            WordCount = 2;

            Name = name;
            DecoratedName = decoratedName;
            Address = address;
            MemorySpace = new MemorySpace("io", 2);
        }

        public override void Read(Channel channel)
        {
            if (channel == null)
            {
                throw new ArgumentNullException("channel");
            }

            Value = channel.Read16("Peripheral", Address);
        }

        public override void Write(Channel channel)
        {
            channel.Write("Peripheral", Address, (Int16) Value);
        }

        public override String ToString()
        {
            var builder = new StringBuilder();
            builder.AppendLine("Name = " + Name);
            // The address is printed as eight upper-case hex digits. The Value line appears only
            // once a value is set, for example after Read.
            builder.AppendLine("Address = 0x" + Address.ToString("X8", CultureInfo.CurrentCulture));

            if (Value != null)
            {
                builder.AppendLine("Value = " + Value);
            }
            return builder.ToString();
        }
    }
}
