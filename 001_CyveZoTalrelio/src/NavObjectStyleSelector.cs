using System.Windows;
using System.Windows.Controls;
using CyveZo.Fuse.UI.Support;
using CyveZo.Fuse.Common;

namespace CyveZo.Talrelio
{
    /// <summary>
    /// Maps each navigation step to one of three styles; any item that is not a NavigationObject,
    /// or has an unlisted ID, gets StartStyle.
    /// </summary>
    public class NavObjectStyleSelector : StyleSelector
    {
        // this style will be applied if name is "Start"
        public Style StartStyle { get; set; }

        // this style will be applied if name is "StdSelectF" or "SelectFForT"
        public Style SelectFitStyle { get; set; }

        // this style will be applied if name is "Summary"
        public Style SummaryStyle { get; set; }

        public override Style SelectStyle(object item, DependencyObject container)
        {
            if (item != null && item is NavigationObject)
            {
                var navObj = item as NavigationObject;
                if (navObj != null)
                {
                    switch (navObj.NavigationID)
                    {
                        // The start step is keyed by ChooseProduct.
                        case NavigationIDs.ChooseProduct:
                            return StartStyle;
                        case NavigationIDs.StdSelectF:
                        case NavigationIDs.SelectFForT:
                            return SelectFitStyle;
                        case NavigationIDs.Summary:
                            return SummaryStyle;
                        
                    }
                }
                
            }

            // Fallback, so SelectStyle never returns null unless StartStyle is unset.
            return StartStyle;
        }

        

    }
}
