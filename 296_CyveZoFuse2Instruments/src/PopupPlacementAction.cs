using System.Windows.Controls;
using Microsoft.Xaml.Behaviors;
using Microsoft.Xaml.Behaviors.Core;

namespace CyveZo.Fuse2.Instruments
{
    /// <summary>
    /// This class will find the container of the newly selected item and pass it to the Change Property Action itself.
    /// </summary>
    public class PopupPlacementAction : ChangePropertyAction
    {
        /// <summary>
        /// Passes the container of the newly selected item as Value to the base property change.
        /// </summary>
        protected override void Invoke(object parameter)
        {
            var listBox = AssociatedObject as ListBox;

            // Reads the first added item, or null when the selection change adds no items.
            var args = parameter as SelectionChangedEventArgs;
            var selectedItem = args?.AddedItems.Count > 0 ? args.AddedItems[0] : null;
            Value = listBox?.ItemContainerGenerator.ContainerFromItem(selectedItem);

            base.Invoke(parameter);
        }
    }
}
