/*
 * Scrolls the selected item's container into view and gives it keyboard focus each time the
 * ListBox selection changes; the handler is subscribed on attach and removed on detach.
 */
namespace CyveZo.Fuse2.UICommon
{
    using Microsoft.Xaml.Behaviors;

    using System.Windows.Controls;

    public class ListBoxSelectedItemSetFocusedBehavior : Behavior<ListBox>
    {

        protected override void OnAttached()
        {
            base.OnAttached();
            this.AssociatedObject.SelectionChanged += OnSelectionChanged;
        }

        protected override void OnDetaching()
        {
            this.AssociatedObject.SelectionChanged -= OnSelectionChanged;

            base.OnDetaching();
        }

        private void OnSelectionChanged( object sender, SelectionChangedEventArgs e )
        {
            // Does nothing when the selected item has no generated container, which covers a null
            // selection or an item not yet realized.
            if ( this.AssociatedObject.ItemContainerGenerator.ContainerFromItem( this.AssociatedObject.SelectedItem ) is ListBoxItem listBoxItem )
            {
                listBoxItem.BringIntoView();
                listBoxItem.Focus();
            }
        }
    }
}
