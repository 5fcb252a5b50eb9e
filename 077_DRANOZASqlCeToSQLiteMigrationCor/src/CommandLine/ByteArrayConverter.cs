/*
 * Turns a command-line string into a byte array by taking its UTF-8 bytes. Any other source type
 * is handed to the base TypeConverter.
 */
using System.ComponentModel;
using System.Globalization;
using System.Text;

namespace DRANOZA.SqlCeToSQLiteMigration.Core.CommandLine;

public class ByteArrayConverter : TypeConverter
{
    public override bool CanConvertFrom(ITypeDescriptorContext? context, Type sourceType)
    {
        return sourceType == typeof(string) || base.CanConvertFrom(context, sourceType);
    }

    public override object? ConvertFrom(ITypeDescriptorContext? context, CultureInfo? culture, object value)
    {
        if (value is string stringValue)
        {
            // For example, "abc" becomes the three bytes 0x61, 0x62 and 0x63.
            return Encoding.UTF8.GetBytes(stringValue);
        }

        return base.ConvertFrom(context, culture, value);
    }
}
