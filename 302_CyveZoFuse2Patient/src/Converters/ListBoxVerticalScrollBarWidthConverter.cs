using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace CyveZo.Fuse2.Patient.Converters
{
   public partial class ListBoxVerticalScrollBarWidthConverter : IMultiValueConverter
   {
      /// <summary>
      /// The width the list's vertical scroll bar takes: values are its computed visibility (the
      /// list's ScrollViewer.ComputedVerticalScrollBarVisibility) and its width; 0 while it is hidden.
      /// </summary>
      public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
      {
          return values?.Length >= 2 && values[0] is Visibility visibility && visibility == Visibility.Visible && values[1] is double width
              ? width
              : 0.0;
      }

      /// <summary>
      /// One-way converter; returning null means no value is written back to the sources.
      /// </summary>
      public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
      {
          return null;
      }
   }
}
