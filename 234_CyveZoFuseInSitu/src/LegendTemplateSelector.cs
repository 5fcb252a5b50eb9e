/*
 * Chooses a legend data template from a boolean item: true selects AirConductionTemplate, false
 * selects UCLTemplate, and null selects none.
 */
using System.Windows;
using System.Windows.Controls;

namespace CyveZo.Fuse.InSitu
{
    public class LegendTemplateSelector : DataTemplateSelector
    {
        public DataTemplate AirConductionTemplate { get; set; }
        public DataTemplate UCLTemplate { get; set; }
        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            if (item == null) return null;

            // A non-null item must be a boxed bool, or the cast throws.
            return (bool)item ? this.AirConductionTemplate : this.UCLTemplate;
        }
    }
}
