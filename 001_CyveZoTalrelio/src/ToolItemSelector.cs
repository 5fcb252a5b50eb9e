/*
 * Chooses a template for each entry in a tool list, using the separator and item templates
 * supplied through its two properties and deciding by NavigationType.
 */
using System.Windows;
using System.Windows.Controls;
using CyveZo.Fuse.Common;

namespace CyveZo.Talrelio
{
    public class ToolItemSelector : DataTemplateSelector
    {
        #region Properties
        public DataTemplate ToolSeperatorTemplate { get; set; }
        public DataTemplate ToolItemTemplate { get; set; }
        #endregion

        #region Public Methods
        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            TalrelioNavObject o = item as TalrelioNavObject;

            if (o != null)
            {
                // Every type except the separator gets the item template; items that are not
                // TalrelioNavObject get none.
                if (o.NavigationType != NavigationType.NavSeperator)
                    return ToolItemTemplate;
                return ToolSeperatorTemplate;
            }
            // Returning null lets WPF use its default presentation for anything that is not a
            // TalrelioNavObject.
            return null;
        }
        #endregion
    }
}
