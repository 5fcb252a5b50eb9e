/*
 * Picks one of two data templates by reading the bound item as a boolean: true selects
 * ActiveTemplate and false selects PassiveTemplate.
 */
namespace CyveZo.Fuse.InSitu
{
    using System.Windows;
    using System.Windows.Controls;

    public class ActivePassiveTemplateSelector : DataTemplateSelector
    {
        public DataTemplate PassiveTemplate { get; set; }

        public DataTemplate ActiveTemplate { get; set; }

        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            // The item must be a boxed bool; any other value, including null, makes this cast
            // throw.
            bool isActive = (bool)item;

            if (isActive)
            {
                return this.ActiveTemplate;
            }

            return this.PassiveTemplate;
        }
    }
}
