using System;
using System.Globalization;
using System.Windows.Data;

namespace CyveZo.Fuse2.Patient.Converters
{
   public partial class ListBoxVerticalScrollBarWidthConverter : IMultiValueConverter
   {
      /// <summary>
      /// One-way converter; returning null means no value is written back to the sources.
      /// </summary>
      public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
      {
          return null;
      }
   }
}
