/*
 * WPF value converters for the HL simulator views. They map a checked state to an ear colour, a
 * player state to a play or pause icon path, and null to visibility. Each is one-way, and
 * ConvertBack throws NotImplementedException.
 */
using CyveZo.Fuse.Common;
using CyveZo.Fuse.Config;
using CyveZo.Fuse.Domain;
using CyveZo.Fuse.Library.HLSimPlayer;
using CyveZo.Fuse.Support;
using CyveZo.Fuse.UI.CustomControls.CounselingHLSim.Interfaces;
using CyveZo.Fuse.UI.CustomControls.CounselingHLSim.Models;
using CyveZo.Fuse.UI.CustomControls.CounselingHLSim.Services;
using CyveZo.Fuse.UI.CustomControls.CounselingHLSim.ValueConverters;
using CyveZo.Fuse.UI.Support;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Threading;

namespace CyveZo.Fuse.UI.CustomControls.CounselingHLSim.ValueConverters
{
    /// <summary>
    /// Converter class used to bind the color based on the value
    /// </summary>
    public class EarSideToDefaultColorValueConverter : System.Windows.Data.IValueConverter
    {
        /// <summary>
        /// The value must be a bool: true picks the right ear's colour and false the left's. A null
        /// or any other type makes the cast throw.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            bool isChecked = (bool)value;
            EarSide currentSide = isChecked ? EarSide.RIGHT_EAR : EarSide.LEFT_EAR;
            return Common.ChartSymbols.GetDefaultTextColor(currentSide);
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }

    /// <summary>
    /// Converter class used to bind the source path based on the value
    /// </summary>
    [ValueConversion(typeof(HLSimPlayer.States), typeof(string))]
    public class HLSimPlayerStateToImageConverter : IValueConverter
    {
        /// <summary>
        /// Null gives an empty path. Playing shows the pause icon, and every other state shows the
        /// play icon. The path is the ImagePath app preference joined to the file name with a
        /// backslash.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value == null)
                return string.Empty;

            HLSimPlayer.States currentState = (HLSimPlayer.States)value;
            if (currentState == HLSimPlayer.States.Playing)
                return CyveZo.Fuse.Config.ConfigMan.Instance.GetAppPreference("ImagePath") + "\\MPFPauseIcon.png";
            else
                return CyveZo.Fuse.Config.ConfigMan.Instance.GetAppPreference("ImagePath") + "\\MPPlayIcon.png";
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
namespace CyveZo.Fuse.UI.CustomControls.CounselingHLSim.ValueConverters
{
    /// <summary>
    /// Converter class used to bind the visibility based on the value
    /// </summary>
    public class NullToVisibilityConverter : IValueConverter
    {
        /// <summary>
        /// Only null shows the element; any non-null value collapses it.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return value == null ? Visibility.Visible : Visibility.Collapsed;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
