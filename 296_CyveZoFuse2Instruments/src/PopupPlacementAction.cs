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

            // Reads AddedItems[0] directly, so a selection change that adds no items throws here.
            var selectedItem = (parameter as SelectionChangedEventArgs)?.AddedItems[0];
            Value = listBox?.ItemContainerGenerator.ContainerFromItem(selectedItem);

            base.Invoke(parameter);
        }
    }
}
