/*
 * Multiplies a numeric binding value by a random factor between 0.25 and 1, drawn from the
 * cryptographic random number generator. Null or non-numeric input gives 0.
 */
using System.Globalization;
using System.Security.Cryptography;
using System.Windows.Data;

namespace CyveZo.Fuse3.Material.WPF.Converters;

public class RandomMultiplicationConverter : IValueConverter
{
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
        double convertedValue = 0;
        double currentValue = 0;
        bool isNumeric = false;
        if (value != null)
        {
            string valueString = System.Convert.ToString(value, CultureInfo.InvariantCulture);

            // The number is written and parsed with InvariantCulture, so 1.5 is read back as 1.5.
            isNumeric = double.TryParse(valueString, NumberStyles.Any, CultureInfo.InvariantCulture, out currentValue);
        }

        if (isNumeric)
        {
            // Eight random bytes become a ulong, and dividing by ulong.MaxValue maps that number
            // into the range 0 to 1.
            Span<byte> randomNumberBytes = stackalloc byte[8];
            RandomNumberGenerator.Create().GetBytes(randomNumberBytes);
            ulong randomNumber = BitConverter.ToUInt64(randomNumberBytes);

            double convertedMultiplier = randomNumber / (double)ulong.MaxValue;
            // Raising small factors to 0.25 keeps the result at least a quarter of the input. For
            // example, 200 becomes a value between 50 and 200.
            double cappedConvertedMultiplier = Math.Max(0.25, convertedMultiplier);

            convertedValue = currentValue * cappedConvertedMultiplier;
        }

        return convertedValue;
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
        throw new NotSupportedException();
    }
}
