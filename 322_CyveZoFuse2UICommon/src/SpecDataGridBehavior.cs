/*
 * Data grid behavior that hides the resize thumb on the last header once the grid loads, and marks
 * every double-click on the grid as handled.
 */
using Microsoft.Xaml.Behaviors;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;

namespace CyveZo.Fuse2.UICommon
{
    public class SpecDataGridBehavior : Behavior<DataGrid>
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
            VisualTreeHelpers.FindChildren<DataGridColumnHeader>(AssociatedObject).ToList().ForEach(header =>
            {
                if (header is not null)
                {
                    // A header with no column, or the one for the last displayed column, loses its
                    // last Thumb. This runs once on Loaded, so headers created later keep their
                    // thumbs.
                    if (header.Column == null || header.Column.DisplayIndex == this.AssociatedObject.Columns.Count - 1)
                    {
                        Thumb thumb = VisualTreeHelpers.FindChildren<Thumb>(header).LastOrDefault();
                        if (thumb is not null)
                        {
                            thumb.Visibility = Visibility.Hidden;
                        }
                    }
                }
            });
        }

        private void AssociatedObjectPreviewMouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // Handled in the preview phase, so ordinary handlers on the grid, its headers and its
            // cells never see a double-click.
            e.Handled = true;
        }
    }
}
