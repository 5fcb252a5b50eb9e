/*
 * Pairs a target Type with the DataTemplate that should be used for it.
 */
using System;
using System.Windows;

namespace CyveZo.Fuse3.Bindable.WPF.TemplateSelector
{
    public class ComboBoxItemTemplateMapping
    {
        public Type TargetType { get; set; }
        public DataTemplate Template { get; set; }
    }
}
