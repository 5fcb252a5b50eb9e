/*
 * Turns a string ID into its display text through the string service, which the constructor
 * resolves from the Prism container. The container therefore has to be set up before the converter
 * is created.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using Prism.Ioc;
using CyveZo.Fuse2.StringService.Interfaces;

namespace CyveZo.Fuse2.Controls.Extended.WPF.Converters
{
    public class StringIdConverter : IValueConverter
    {
        private IStringServiceManager _StringManager;

        public StringIdConverter()
        {
            _StringManager = ContainerLocator.Container.Resolve<IStringServiceManager>();
        }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Non-string, null, empty or whitespace values pass through unchanged, without any
            // lookup.
            if (value is not string id || string.IsNullOrWhiteSpace(id))
                return value;

            return _StringManager?.GetStringValueByID(id);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
