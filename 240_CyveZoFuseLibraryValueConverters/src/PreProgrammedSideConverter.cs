/*
 * Tells whether a bound ear side equals the left or right side named by the converter parameter,
 * and gives false for null input or for any other parameter side.
 */
namespace CyveZo.Fuse.Library.ValueConverters
{
    using System;
    using System.Globalization;
    using System.Windows.Data;
    using Common;

    [ValueConversion(typeof(EarSide), typeof(bool))]
    public class PreProgrammedSideConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null || parameter == null)
                return false;

            // Both parse calls throw if the text names no EarSide member.
            var earsideParam = (EarSide) Enum.Parse(typeof (EarSide), parameter.ToString());
            if (earsideParam != EarSide.LEFT_EAR && earsideParam != EarSide.RIGHT_EAR)
                return false;

            var earside = (EarSide) Enum.Parse(typeof (EarSide), value.ToString());
            // Example: value RIGHT_EAR with parameter RIGHT_EAR gives true, and with parameter
            // LEFT_EAR gives false.
            return earsideParam == earside;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
