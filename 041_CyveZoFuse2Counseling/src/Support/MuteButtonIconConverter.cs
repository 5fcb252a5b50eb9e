/*
 * Maps a boolean to Visible or Collapsed and inverts it when the converter parameter is the string
 * "true"; a non-boolean value gives Collapsed.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace CyveZo.Fuse2.Counseling.Support
{
    public class MuteButtonIconConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object isAntonym, CultureInfo culture)
        {
            var muteButton = false;
            if ((value != null) && (value is bool))
            {
                muteButton = (bool)value;
                // bool.Parse ignores case but throws on any string other than true or false.
                if (isAntonym != null && isAntonym is string && bool.Parse((string)isAntonym))
                { muteButton = !muteButton; }
            }

            return muteButton ? Visibility.Visible : Visibility.Collapsed;
        }

        public object ConvertBack(object value, Type targetType, object isAntonym, CultureInfo culture)
        {
            var muteButton = (value is Visibility) && ((Visibility)value == Visibility.Visible);
            // ConvertBack inverts only for a boolean parameter, not for the string form that
            // Convert accepts.
            if (isAntonym != null && isAntonym is bool && (bool)isAntonym)
            { muteButton = !muteButton; }

            return muteButton;
        }
    }
}
