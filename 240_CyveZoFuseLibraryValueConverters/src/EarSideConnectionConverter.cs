/*
 * Maps a bound active product, or an ear side named by the converter parameter, to a localized
 * left or right ear label from the string service, and otherwise looks up the bound value itself
 * as a string key.
 */
namespace CyveZo.Fuse.Library.ValueConverters
{
    using System;
    using System.Globalization;
    using System.Windows.Data;
    using Config;
    using Domain;
    using Common;

    public class EarSideConnectionConverter : IValueConverter
    {
        //Left and right ear Id's
        private const string RightEar = "2913";
        private const string LeftEar = "2914";

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var activeProduct = value as ActiveProduct;

            // The product's side wins over the parameter, and a parameter that names no EarSide
            // member makes Enum.Parse throw.
            var earside = activeProduct?.EarSide ?? (parameter != null ? (EarSide)Enum.Parse(typeof(EarSide), parameter.ToString()) : EarSide.NO_EARS);

            if (earside == EarSide.LEFT_EAR)
                return ConfigMan.Instance.StrServiceManager.GetString(LeftEar);
            if (earside == EarSide.RIGHT_EAR)
                return ConfigMan.Instance.StrServiceManager.GetString(RightEar);

            // A bound value that is not a string gives a null key here.
            return ConfigMan.Instance.StrServiceManager.GetString(value as string);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
