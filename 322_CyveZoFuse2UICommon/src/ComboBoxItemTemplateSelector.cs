using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace CyveZo.Fuse2.UICommon
{
    /// <summary>
    /// Pairs an item type with the template used for it; subtypes match as well.
    /// </summary>
    public class ComboBoxItemTemplateMapping
    {
        public Type TargetType { get; set; }

        public DataTemplate Template { get; set; }
    }

    public class ComboBoxItemTemplateSelector : DataTemplateSelector
    {
        public Collection<ComboBoxItemTemplateMapping> SelectedTemplates { get; } = new ();
        
        public Collection<ComboBoxItemTemplateMapping> DropDownTemplates { get; } = new ();

        public DataTemplate SelectedTemplate { get; set; }
        
        public DataTemplate DropDownTemplate { get; set; }

        /// <summary>
        /// Items inside a ComboBoxItem are in the drop-down list; otherwise they are the selection
        /// box. The first matching mapping in list order wins, then the matching default template.
        /// </summary>
        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            if (item == null)
            {
                return base.SelectTemplate(null, container);
            }

            var isComboBoxItem = VisualTreeHelpers.FindAncestor<ComboBoxItem>(container) != null;

            // Determine whether the item is the selected area or drop-down area. Check whether
            // the parent of the given container is the ComboBoxItem or not. If yes, then the item
            // is the drop-down area,or else the selected area.
            var itemType = item.GetType();
            return (isComboBoxItem ? DropDownTemplates : SelectedTemplates)?
                .FirstOrDefault(m => m.TargetType?.IsAssignableFrom(itemType) == true)?.Template
                ?? (isComboBoxItem ? this.DropDownTemplate : this.SelectedTemplate);
        }
    }
}
