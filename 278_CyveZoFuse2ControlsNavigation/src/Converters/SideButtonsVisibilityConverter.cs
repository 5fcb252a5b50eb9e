using CyveZo.Fuse2.UICommon;
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace CyveZo.Fuse2.Controls.Navigation.Converters
{
    public class SideButtonsVisibilityConverter : IMultiValueConverter
    {
        public object Convert(object[] value, Type targetType, object parameter, CultureInfo culture)
        {
            // The ?. makes a null array compare unequal to 4, so null input collapses the buttons
            // too.
            if (value?.Length != 4 || !(value[0] is bool) ||
                !(value[1] is EnvironmentOptionsViewModel) || !(value[2] is short) || !(value[3] is short))
            {
                return Visibility.Collapsed;
            }

            bool isLimited = (bool)value[0];
            EnvironmentOptionsViewModel currentEnvOptions = value[1] as EnvironmentOptionsViewModel;
            short leftID = (short)value[2];
            short rightID = (short)value[3];

            // If detail is so low it won't even support a right or left side, collapse the buttons.
            if (leftID < 0 || rightID < 0) { return Visibility.Collapsed; }

            // Hidden keeps the layout space, while Collapsed above frees it, so an unsupported
            // side removes the buttons entirely.
            Visibility visible = Visibility.Hidden;

            if(!currentEnvOptions.CanSelectSides)
            {
                // Only appear if the environment applies to one side and not the other.
                if ((leftID == currentEnvOptions.EnvironmentId || rightID == currentEnvOptions.EnvironmentId) && leftID != rightID) { visible = Visibility.Visible; }
            }
            else
            {
                // Only appear if the limit is enforced and outside of that, if this is the global environment.
                if(isLimited || leftID == currentEnvOptions.EnvironmentId || rightID == currentEnvOptions.EnvironmentId) { visible = Visibility.Visible; }
            }
            return visible;
        }

        object[] IMultiValueConverter.ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
