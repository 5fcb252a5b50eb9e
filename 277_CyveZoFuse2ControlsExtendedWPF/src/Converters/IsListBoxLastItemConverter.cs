/*
 * Turns a ListBoxItem into true when it is the last container of its nearest ancestor ListBox, by
 * comparing its generator index with Items.Count minus one. Any other value, an item with no
 * ListBox ancestor, or an empty list gives false.
 */
using System;
using System.Globalization;
using System.Windows.Controls;
using System.Windows.Data;
using CyveZo.Fuse2.UICommon;

namespace CyveZo.Fuse2.Controls.Extended.WPF.Converters
{
    public class IsListBoxLastItemConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is not ListBoxItem)
            {
                return false;
            }

            ListBoxItem item = (ListBoxItem)value;

            ListBox parentListBox = VisualTreeHelpers.FindAncestor<ListBox>(item);
            if ((parentListBox?.Items?.Count ?? 0) == 0)
            {
                return false;
            }

            // With three items lastIndex is 2; a container the generator does not know gets -1, so
            // it never matches.
            int lastIndex = (int)(parentListBox?.Items?.Count - 1);
            int thisIndex = parentListBox?.ItemContainerGenerator?.IndexFromContainer(item) ?? -1;

            return thisIndex == lastIndex;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
