/*
 * Picks a DataTemplate for a ComboBox item according to whether it is shown in the drop-down list
 * or in the selection box. The drop-down case is detected by finding a ComboBoxItem among the
 * container's ancestors. It returns the first mapping in DropDownTemplates or SelectedTemplates
 * whose TargetType accepts the item's type, and otherwise DropDownTemplate or SelectedTemplate.
 * For an IBindableContentControlViewModel<> item, the type of its Content is matched instead.
 */
using CyveZo.Fuse3.Bindable.Interfaces;
using System.Collections.ObjectModel;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace CyveZo.Fuse3.Bindable.WPF.TemplateSelector
{
    public class ComboBoxItemTemplateSelector : DataTemplateSelector
    {
        public DataTemplate SelectedTemplate { get; set; }
        public DataTemplate DropDownTemplate { get; set; }

        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            if (item == null) return base.SelectTemplate(item, container);

            bool isDropDown = FindAncestor<ComboBoxItem>(container) != null;

            var itemType = GetContentTypeFromBindableContentControl(item) ?? item.GetType();

            // The first match wins, so mapping order matters: a mapping for a base type or
            // interface listed earlier shadows a more specific one. Mappings with a null
            // TargetType are skipped.
            ComboBoxItemTemplateMapping mapping = (isDropDown ? DropDownTemplates : SelectedTemplates)?.FirstOrDefault(m => m.TargetType?.IsAssignableFrom(itemType) == true);

            if (mapping != null) return mapping.Template;

            return isDropDown ? DropDownTemplate : SelectedTemplate;
        }

        private static Type? GetContentTypeFromBindableContentControl(object item)
        {
            Type itemType = item.GetType();
            Type? interfaceType = itemType.GetInterfaces().FirstOrDefault(i => i.IsGenericType && i.GetGenericTypeDefinition() == typeof(IBindableContentControlViewModel<>));
            if (interfaceType != null)
            {
                // Content is read by reflection because the generic argument is not known here. A
                // null Content gives null, so the caller falls back to the item's own type.
                PropertyInfo? contentProperty = interfaceType.GetProperty("Content");
                object? contentValue = contentProperty?.GetValue(item);
                return contentValue?.GetType();
            }
            return null;
        }

        private T? FindAncestor<T>(DependencyObject current) where T : DependencyObject
        {
            // The walk starts from the parent, so the container itself is never returned, and it
            // stops when it reaches a null parent.
            do
            {
                current = GetParent(current);
                if (current is T ancestor)
                {
                    return ancestor;
                }
            }
            while (current != null);
            return null;
        }

        private DependencyObject? GetParent(DependencyObject? obj)
        {
            if (obj == null) return null;

            // The logical parent is preferred. Content elements always return from this branch and
            // never reach VisualTreeHelper.
            if (obj is ContentElement contentElement)
            {
                DependencyObject? parent = ContentOperations.GetParent(contentElement);
                if (parent != null) return parent;

                return (contentElement as FrameworkContentElement)?.Parent;
            }
            else if (obj is FrameworkElement frameworkElement)
            {
                DependencyObject? parent = frameworkElement.Parent;
                if (parent != null) return parent;
            }

            return VisualTreeHelper.GetParent(obj);
        }

        public Collection<ComboBoxItemTemplateMapping> SelectedTemplates { get; } = [];

        public Collection<ComboBoxItemTemplateMapping> DropDownTemplates { get; } = [];
    }
}
