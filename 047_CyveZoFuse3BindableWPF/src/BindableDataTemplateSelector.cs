/*
 * Picks a DataTemplate for a bindable view model from the simple name of its runtime type. Each
 * supported generic view model family maps to one of the template properties set on the selector,
 * and anything unmapped falls back to DefaultTemplate.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace CyveZo.Fuse3.Bindable.WPF
{
    public class BindableDataTemplateSelector
    : DataTemplateSelector
    {
        /// <summary>
        /// Keys are generic type definition names as typeof(X&lt;&gt;).Name returns them, including
        /// the arity suffix. Values are getters, so each lookup reads the template property's
        /// current value.
        /// </summary>
        private     Dictionary<string, Func<DataTemplate>>  _DataTemplates;

        public      DataTemplate                            ButtonTemplate { get; set; }
        public      DataTemplate                            ComboBoxTemplate { get; set; }
        public      DataTemplate                            ContextMenuTemplate { get; set; }
        public      DataTemplate                            CheckBoxTemplate { get; set; }
        public      DataTemplate                            ContentControlTemplate { get; set; }
        public      DataTemplate                            DefaultTemplate { get; set; }
        public      DataTemplate                            ItemsControlTemplate { get; set; }
        public      DataTemplate                            ListBoxTemplate { get; set; }
        public      DataTemplate                            ListBoxItemTemplate { get; set; }
        public      DataTemplate                            MenuItemTemplate { get; set; }
        public      DataTemplate                            MenuTemplate { get; set; }
        public      DataTemplate                            ToggleButtonTemplate { get; set; }
        public      DataTemplate                            RadioButtonTemplate { get; set; }
        public      DataTemplate                            ScrollViewerTemplate { get; set; }

        /// <summary>
        /// Builds the map in the constructor, before any XAML property setters run. The getter
        /// delegates make templates assigned afterwards visible to SelectTemplate.
        /// </summary>
        public                                          BindableDataTemplateSelector()
        {
            InitializeTemplateDictionary();
        }

        /// <summary>
        /// GetType().Name drops type arguments and namespace, so
        /// BindableButtonViewModel&lt;string&gt; yields the same key as the generic definition and
        /// maps to ButtonTemplate. A derived class has its own name and gets DefaultTemplate, as
        /// does a null item. Matching ignores the container.
        /// </summary>
        public override DataTemplate                    SelectTemplate(object item, DependencyObject container)
        {
            var key = item?.GetType().Name;
            if (key == null || !_DataTemplates.ContainsKey(key))
                return DefaultTemplate;
            // Returns null if the mapped template property was never set, and DefaultTemplate is
            // not used in that case.
            return _DataTemplates[key].Invoke();
        }

        private         void                            InitializeTemplateDictionary()
        {
            // Several families share a template. The four content control and content presenter
            // models all use ContentControlTemplate, and each Simple variant uses the same
            // template as its non-Simple counterpart.
            _DataTemplates = new Dictionary<string, Func<DataTemplate>>
            {
                { typeof(BindableButtonViewModel<>).Name,                  () => ButtonTemplate },
                { typeof(BindableCheckBoxViewModel<>).Name,                () => CheckBoxTemplate },
                { typeof(BindableComboBoxViewModel<>).Name,                () => ComboBoxTemplate },
                { typeof(BindableListBoxViewModel<>).Name,                 () => ListBoxTemplate },
                { typeof(BindableListBoxItemViewModel<>).Name,             () => ListBoxItemTemplate },
                { typeof(BindableContentControlSelectionViewModel<>).Name, () => ContentControlTemplate },
                { typeof(BindableContentControlViewModel<>).Name,          () => ContentControlTemplate },
                { typeof(BindableContentPresenterSelectionViewModel<>).Name, () => ContentControlTemplate },
                { typeof(BindableContentPresenterViewModel<>).Name,        () => ContentControlTemplate },
                { typeof(BindableContextMenuViewModel<>).Name,             () => ContextMenuTemplate },
                { typeof(BindableItemsControlViewModel<>).Name,          () => ItemsControlTemplate },
                { typeof(BindableMenuItemViewModel<>).Name,                () => MenuItemTemplate },
                { typeof(BindableMenuViewModel<>).Name,                    () => MenuTemplate },
                { typeof(BindableRadioButtonViewModel<>).Name,             () => RadioButtonTemplate },
                { typeof(BindableScrollViewerViewModel<>).Name,            () => ScrollViewerTemplate },

                { typeof(BindableSimpleButtonViewModel<>).Name,            () => ButtonTemplate },
                { typeof(BindableSimpleCheckBoxViewModel<>).Name,          () => CheckBoxTemplate },
                { typeof(BindableSimpleComboBoxViewModel<>).Name,          () => ComboBoxTemplate },
                { typeof(BindableSimpleListBoxViewModel<>).Name,           () => ListBoxTemplate },
                { typeof(BindableSimpleRadioButtonViewModel<>).Name,       () => RadioButtonTemplate },
                { typeof(BindableSimpleToggleButtonViewModel<>).Name,      () => ToggleButtonTemplate },
                { typeof(BindableToggleButtonViewModel<>).Name,            () => ToggleButtonTemplate },
            };
        }
    }
}
