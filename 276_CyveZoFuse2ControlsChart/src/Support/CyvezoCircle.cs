/*
 * Holds one marker circle as a screen-space center and radius for CyvezoMarker's drawing.
 */
using OxyPlot;
using System;

namespace CyveZo.Fuse2.Controls.Chart.Support
{
    internal class CyvezoCircle
    {
        internal ScreenPoint Center
        {
            get;
            set;
        }

        internal Double Radius
        {
            get;
            set;
        }
    }
}
