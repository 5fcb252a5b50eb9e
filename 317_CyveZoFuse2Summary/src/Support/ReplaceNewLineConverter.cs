using System;
using System.Globalization;
using System.Text.RegularExpressions;
using System.Windows.Data;

namespace CyveZo.Fuse2.Summary.Support
{
    public class ReplaceNewLineConverter : IValueConverter
    {
        #region Private fields

        private const string LineBreakPattern = @"\r\n?|\n";
        private const string SpecialSpace = " \u200B";
        private const string LineBreak = "\r\n";

        #endregion

        #region IValueConverter Members

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            string text = value as string;
            if (!string.IsNullOrWhiteSpace(text))
            {
                text = Regex.Replace(text, LineBreakPattern, SpecialSpace);
            }

            return text;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            string text = value as string;
            if (!string.IsNullOrWhiteSpace(text))
            {
                // SpecialSpace is used as a regex pattern here; it holds no regex metacharacters,
                // so only the exact space and zero-width space pair matches.
                text = Regex.Replace(text, SpecialSpace, LineBreak);
            }

            return text;
        }

        #endregion
    }
}
