/*
 * Event data carrying the WirelessNavigation page given at construction, exposed read-only through
 * Page.
 */
using System;

namespace CyveZo.Fuse.UI.CustomControls
{
    public class NavigationEventArgs : EventArgs
    {
        private WirelessNavigation _Page;

        public NavigationEventArgs(WirelessNavigation page)
        {
            _Page = page;
        }

        public WirelessNavigation Page
        {
            get { return _Page; }
        }
    }
}
