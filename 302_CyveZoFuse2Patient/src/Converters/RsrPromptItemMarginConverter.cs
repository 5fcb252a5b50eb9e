/*
 * Turns a width into item margins. A double is divided by 12 to give equal left and right margins,
 * and top and bottom are fixed at 4, so 240 gives 20,4,20,4.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace CyveZo.Fuse2.Patient.Converters
{
   public class RsrPromptItemMarginConverter : IValueConverter
   {
      private const double _HorizontalMarginFactor = 12;
      private const double _VerticalMargin = 4;
      public object Convert( object value, Type targetType, object parameter,CultureInfo culture)
      {
         var result = new Thickness(0);
         // Only a boxed double matches; an int or a string falls through to a zero thickness.
         if( value is Double)
         {
            var horizontalMargin = (Double)value;
            horizontalMargin /= _HorizontalMarginFactor;
            result.Left = horizontalMargin;
            result.Right = horizontalMargin;
            result.Top = _VerticalMargin;
            result.Bottom = _VerticalMargin;
         }

         return result;
      }

      public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
      {
         throw new NotImplementedException();
      }
   }
}
