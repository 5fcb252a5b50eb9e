/*
 * Extends Prism's view-registered event arguments with a settable ViewType, next to the region
 * name and view-creating delegate handed to the base.
 */
using Prism.Regions;
using System;

namespace CyveZo.Fuse2.UICommon
{
    public class CyveZoViewRegisteredEventArgs : ViewRegisteredEventArgs
    {
        public CyveZoViewRegisteredEventArgs(string regionName, Func<object> getViewDelegate) : base(regionName, getViewDelegate)
        {
        }

        public Type ViewType { get; set; }
    }
}
