using System.Diagnostics.CodeAnalysis;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace CyveZo.Fuse.UI.Tsg.Views
{
    /// <summary>
    /// Represents a Profle combobox items template selector.
    /// </summary>
    [SuppressMessage("Microsoft.Maintainability", "CA1011:ConsiderPassingBaseTypesAsParameters", Justification = @"The DataTemplate is used to identify the presence of a DataTemplate not as a collection of DataTemplates.")]
    public class ProfileComboBoxItemTemplateSelector : DataTemplateSelector
    {
        /// <summary>
        /// Gets or sets the selected template.
        /// </summary>
        /// <value>
        /// The selected template.
        /// </value>
        public DataTemplate SelectedTemplate { get; set; }

        /// <summary>
        /// Gets or sets the drop down template.
        /// </summary>
        /// <value>
        /// The drop down template.
        /// </value>
        public DataTemplate DropDownTemplate { get; set; }

        /// <summary>
        /// When overridden in a derived class, returns a <see cref="T:System.Windows.DataTemplate"/> based on custom logic.
        /// </summary>
        /// <param name="item">The data object for which to select the template.</param><param name="container">The data-bound object.</param>
        /// <returns>
        /// Returns a <see cref="T:System.Windows.DataTemplate"/> or null. The default value is null.
        /// </returns>
        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            // Inside the open dropdown the container sits under a ComboBoxItem; the closed
            // selection box has the ComboBox itself above it instead.
            ComboBoxItem cbi = GetComboBoxItem(container);
            if (cbi == null)
            {
                return SelectedTemplate;
            }
            return DropDownTemplate;
        }

        /// <summary>
        /// Gets the combo box item.
        /// </summary>
        /// <param name="container">The container.</param>
        private static ComboBoxItem GetComboBoxItem(DependencyObject container)
        {
            DependencyObject parent = container;
            while (parent != null)
            {
                // Hitting the ComboBox first means the walk has passed the dropdown items, so this
                // is the closed selection display.
                if (parent is ComboBox)
                {
                    return null;
                }
                if (parent is ComboBoxItem)
                {
                    return (ComboBoxItem)parent;
                }

                // Walks visual parents up to the root; no match returns null and selects
                // SelectedTemplate.
                parent = VisualTreeHelper.GetParent(parent);
            }

            return null;
        }
    }
}
