/*
 * Picks one of four data templates for a SeriesPoint from its masked and no-response flags, with
 * the masked flag checked first; any item that is not a SeriesPoint gets null.
 */
using System.Windows;
using System.Windows.Controls;

namespace CyveZo.Fuse.Charting
{
    public class PointTemplateSelector : DataTemplateSelector
    {
        public DataTemplate UnmaskedTemplate { get; set; }
        public DataTemplate NoResponseTemplate { get; set; }
        public DataTemplate MaskedTemplate { get; set; }
        public DataTemplate MaskedNoResponseTemplate { get; set; }

        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            var point = item as SeriesPoint;
            if (point == null)
            {
                return null;
            }

            // A point with both flags set takes the combined template; a template property left
            // unset returns null, the same as a non-point item.
            if (point.IsMasked)
            {
                if (point.IsNoResponse)
                {
                    return MaskedNoResponseTemplate;
                }
                return MaskedTemplate;
            }
            if (point.IsNoResponse)
            {
                return NoResponseTemplate;
            }
            return UnmaskedTemplate;
        }
    }
}
