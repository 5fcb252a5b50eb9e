using System;
using System.Globalization;
using System.Windows.Data;
using CyveZo.Fuse.Common;
using CyveZo.Fuse.Domain;

namespace CyveZo.Talrelio
{
    /// <summary>
    /// Converter to convert a ActiveProduct to its string (ie Left Ear or Right Ear)
    /// </summary>
    public class ActiveProductEarLabelContentConverter : IValueConverter
    {
        /// <summary>
        /// Keys into WinSession.Instance.GlobalStrings; the looked-up text, not the key, becomes
        /// the label.
        /// </summary>
        private const string LEFT_EAR_KEY = "LeftEar";
        private const string RIGHT_EAR_KEY = "RightEar";

        /// <summary>
        /// Converts a CyveZo.Fuse.Domain.ActiveProduct to its string (ie Left Ear or Right Ear)
        /// </summary>
        /// <param name="value">ActiveProduct</param>
        /// <param name="targetType">target type</param>
        /// <param name="parameter">A parameter</param>
        /// <param name="culture">Flag for culture dependence</param>
        /// <returns>The ear label</returns>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            try
            {
                if (value == null)
                {
                    return string.Empty;
                }
                // Anything that is not an ActiveProduct gives an empty label.
                var ap = value as ActiveProduct;
                if (ap == null)
                {
                    return string.Empty;
                }
                // Any EarSide other than L, not only R, gets the right-ear label. A failed lookup
                // in GlobalStrings is caught below and gives an empty label.
                return WinSession.Instance.GlobalStrings[ap.EarSide == EarSide.LEFT_EAR ? LEFT_EAR_KEY : RIGHT_EAR_KEY];
            }
            catch
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// No back conversion
        /// </summary>
        /// <param name="value">A string</param>
        /// <param name="targetType">target type</param>
        /// <param name="parameter">Aprameter</param>
        /// <param name="culture">culture</param>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
