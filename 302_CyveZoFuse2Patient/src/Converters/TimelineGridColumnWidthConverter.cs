/*
 * Computes a column width for a timeline row that shows a callout text beside a status text. The
 * values are the callout text and the status text (each a string or an ObjectName), the
 * ContentPresenter whose TextBlock supplies the font, and the row's total width. Any further
 * doubles are subtracted from that width. Both texts are measured in that font and at that DPI. A
 * finite width comes back only when the two texts together overflow the remaining space; otherwise
 * the result is PositiveInfinity. The parameter tells whether the status column sits on the left.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;
using System.Windows.Media.TextFormatting;

using CyveZo.Fuse2.UICommon;
using CyveZo.XPlatform.Common;

namespace CyveZo.Fuse2.Patient.Converters
{
   public class TimelineGridColumnWidthConverter : IMultiValueConverter
   {
      private const double _StatusColumnWidthFactor = 0.3;

      public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
      {
         // The result stays infinite when value types don't match, no TextBlock is found, no space
         // remains, or both texts fit.
         double result = double.PositiveInfinity;

         // Decrement the values of the converter's parameters from the total space of the timeline row
         if(values?.Length >= 4)
         {
            if (values[0] is string || values[0] is ObjectName)
            {
               if (values[1] is string || values[1] is ObjectName)
               {
                  if( values[2] is ContentPresenter && values[3] is double)
                  {
                     // Get the texts of the callout and status columns
                     var columnCalloutText         = values[0] is string ? (string)values[0] : ((ObjectName)values[0]).StringValue;
                     var columnStatus              = values[1] is string ? (string)values[1] : ((ObjectName)values[1]).StringValue;
                     var columtCalloutContentPresenter = (ContentPresenter)values[2];
                     // Without a TextBlock there is no font to measure with, so the infinite
                     // result stands.
                     var columnCalloutTextBlock = columtCalloutContentPresenter.FindChild<TextBlock>();
                     if (columnCalloutTextBlock != null)
                     {
                        var totalRowSpace = (double) values[3];

                        // Decrement the converter's parameters from the total row space
                        for (int i = 4; i < values.Length; i++)
                        {
                           // Entries that are not doubles are skipped rather than subtracted.
                           if (values[i] is double)
                           {
                              totalRowSpace -= (double)values[i];
                           }
                        }

                        // A zero or negative remainder leaves the infinite result.
                        if(totalRowSpace > 0)
                        {
                           // Both texts are measured with the callout TextBlock's typeface, size
                           // and DPI, so the status text is measured in the callout's font too.
                           var callOutText  = new FormattedText(columnCalloutText,
                                                                CultureInfo.CurrentUICulture,
                                                                FlowDirection.LeftToRight,
                                                                new Typeface(columnCalloutTextBlock.FontFamily, columnCalloutTextBlock.FontStyle, columnCalloutTextBlock.FontWeight, columnCalloutTextBlock.FontStretch),
                                                                columnCalloutTextBlock.FontSize,
                                                                Brushes.Black,
                                                                VisualTreeHelper.GetDpi(columnCalloutTextBlock).PixelsPerDip);
                           var calloutWidth = callOutText.Width;

                           var statusText  = new FormattedText(columnStatus,
                                                                CultureInfo.CurrentUICulture,
                                                                FlowDirection.LeftToRight,
                                                                new Typeface(columnCalloutTextBlock.FontFamily, columnCalloutTextBlock.FontStyle, columnCalloutTextBlock.FontWeight, columnCalloutTextBlock.FontStretch),
                                                                columnCalloutTextBlock.FontSize,
                                                                Brushes.Black,
                                                                VisualTreeHelper.GetDpi(columnCalloutTextBlock).PixelsPerDip);
                           var statusWidth = statusText.Width;

                           // Adjust the column widths only when both texts don't fit into the total row space
                           if (calloutWidth + statusWidth > totalRowSpace)
                           {
                              // The status column's share is 30% of the remaining space, so 300
                              // gives 90.
                              var statusColumnWidth = totalRowSpace * _StatusColumnWidthFactor;

                              // What to return depends on the order of the property values in the converter's parameter given as a string "true":
                              // result = "true" means that status column is to the left; result = "false" means that status column is to the right 
                              bool statusOnLeft = true;
                              // "true" in any case puts the status on the left; null, "false" or
                              // any other text means the status is on the right.
                              if (!Boolean.TryParse((string)parameter, out statusOnLeft))
                                 statusOnLeft = false;

                              // Calculate the preferred column widths
                              if (statusWidth < statusColumnWidth)
                              {
                                 result = statusOnLeft ? totalRowSpace - statusWidth : statusWidth;
                              }
                              else if (calloutWidth < totalRowSpace - statusColumnWidth)
                              {
                                 result = statusOnLeft ? calloutWidth : totalRowSpace - calloutWidth;
                              }
                              else
                              {
                                 result = statusOnLeft ? totalRowSpace - statusColumnWidth : statusColumnWidth;
                              }
                           }
                           // There is enough room for both column values - all is as expected.
                        }
                     }
                  }
               }
            }
         }

         return result;
      }

      public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
      {
         return null;
      }
   }
}
