/*
 * Maps a request status value to a theme icon geometry for XAML bindings. The bound value is
 * turned into text and parsed into ROSStatus, either by member name or by number. Each status that
 * has a case picks one Geometries member, and Closed and Failed share the same icon. Text that
 * doesn't parse, or a status with no case such as Undefined, yields the default Geometries value.
 * Converting back is not supported.
 */
using System;
using System.Globalization;
using System.Windows.Data;

using CyveZo.Fuse3.Theme;
using CyveZo.Fuse2.Patient.Support;

namespace CyveZo.Fuse2.Patient.Converters
{
   public class ROSStatus2GeometryConverter : IValueConverter
   {
      public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
      {
         // This default is what gets returned whenever no case below assigns a geometry.
         Geometries result = default;

         ROSStatus status = ROSStatus.Undefined;
         // A null value becomes the empty string, which fails to parse. Names are matched
         // case-sensitively. A numeric string parses even when no status has that value, and then
         // falls through every case.
         if( Enum.TryParse(value?.ToString() ?? string.Empty, out status))
         {
            switch (status)
            {
               case ROSStatus.Accepted:
                  result = Geometries.Checkmark;
                  break;
               case ROSStatus.Closed:
                  result = Geometries.CircleCancel;
                  break;
               case ROSStatus.DispenserFit:
                  result = Geometries.Locked;
                  break;
               case ROSStatus.Downloaded:
                  result = Geometries.Location;
                  break;
               case ROSStatus.Failed:
                  result = Geometries.CircleCancel;
                  break;
               case ROSStatus.New:
                  result = Geometries.NewPage;
                  break;
               case ROSStatus.Obsolete:
                  result = Geometries.Refresh;
                  break;
               case ROSStatus.Rejected:
                  result = Geometries.X;                 
                  break;
               case ROSStatus.Saved:
                  result = Geometries.Settings;
                  break;
               case ROSStatus.Sent:
                  result = Geometries.MailSend;
                  break;
               case ROSStatus.Ratings:
                  result = Geometries.File;
                  break;
            }
         }

         return result;
      }

      public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
      {
         throw new NotImplementedException();
      }
   }
}
