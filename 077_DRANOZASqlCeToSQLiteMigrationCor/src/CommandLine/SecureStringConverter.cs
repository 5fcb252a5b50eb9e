/*
 * Turns a command-line string into a SecureString through the ToSecureString extension. Any other
 * source type is handed to the base TypeConverter, so only string input is converted here.
 */
using CyveZo.XPlatform.Encryption.Extensions;
using System.ComponentModel;
using System.Globalization;

namespace DRANOZA.SqlCeToSQLiteMigration.Core.CommandLine;

public class SecureStringConverter : TypeConverter
{
    public override bool CanConvertFrom(ITypeDescriptorContext? context, Type sourceType)
    {
        return sourceType == typeof(string) || base.CanConvertFrom(context, sourceType);
    }

    public override object? ConvertFrom(ITypeDescriptorContext? context, CultureInfo? culture, object value)
    {
        if (value is string stringValue)
        {
            return stringValue.ToSecureString();
        }

        return base.ConvertFrom(context, culture, value);
    }
}
