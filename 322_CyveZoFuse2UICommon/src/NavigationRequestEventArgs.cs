/*
 * Wraps one NavigationRequest as event data for the Navigating and Navigated events raised around
 * region navigation.
 */
using System;
using Prism.Regions;

namespace CyveZo.Fuse2.UICommon
{
    public class NavigationRequestEventArgs : EventArgs
    {
        public NavigationRequest NavigationRequest { get; }

        public NavigationRequestEventArgs(NavigationRequest navigationRequest) => 
            NavigationRequest = navigationRequest;
    }
}
