/*
 * Holds one navigation target, a region name and a view name, with Prism navigation parameters
 * that stay null unless set.
 */
using Prism.Regions;

namespace CyveZo.Fuse2.UICommon
{
    public class NavigationRequest
    {
        public NavigationRequest(string regionName, string viewName)
        {
            RegionName = regionName;
            ViewName = viewName;
        }
        public string RegionName { get; set; }
        public string ViewName { get; set; }
        public NavigationParameters Parameters { get; set; } = default;
    }
}
