/*
 * Attaches to a DataGrid to hide the last Thumb under the header of the last displayed column, and
 * under any header with no column, and to mark preview double-clicks on the grid as handled.
 * Handlers are hooked in OnAttached and removed in OnDetaching.
 */
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using Microsoft.Xaml.Behaviors;
using CyveZo.Fuse2.UICommon;

namespace CyveZo.Fuse2.Instruments.Behaviors
{
    public class SpecificationDataGridBehavior : Behavior<DataGrid>
    {
        protected override void OnAttached()
        {
            base.OnAttached();
            AssociatedObject.Loaded += AssociatedObjectLoaded;

            AssociatedObject.PreviewMouseDoubleClick += AssociatedObjectPreviewMouseDoubleClick;
        }

        protected override void OnDetaching()
        {
            AssociatedObject.Loaded -= AssociatedObjectLoaded;
            AssociatedObject.PreviewMouseDoubleClick -= AssociatedObjectPreviewMouseDoubleClick;
            base.OnDetaching();
        }

        private void AssociatedObjectLoaded(object sender, RoutedEventArgs e)
        {
            // Runs on each Loaded, over the headers present in the visual tree at that moment. A
            // header whose Column is null counts, and so does the one at DisplayIndex
            // Columns.Count - 1, e.g. index 3 in a four-column grid.
            VisualTreeHelpers.FindChildren<DataGridColumnHeader>(AssociatedObject).ToList().ForEach(header =>
            {
                if (null != header)
                {
                    if (header.Column == null || (header.Column.DisplayIndex == AssociatedObject.Columns.Count - 1))
                    {
                        var thumb = VisualTreeHelpers.FindChildren<Thumb>(header).LastOrDefault();
                        if (null != thumb)
                        {
                            thumb.Visibility = Visibility.Collapsed;
                        }
                    }
                }
            });
        }

        private void AssociatedObjectPreviewMouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            e.Handled = true;
        }
    }
}
