/*
 * Holds one pie slice as computed by PieChart.Draw: its share of the total, its data point, and
 * points relative to the pie centre for the arc start and end, the pop-out offset and the label
 * position.
 */
#region Imports

using System.Collections.Generic;
using System.Windows;
using System.Windows.Shapes;
using CyveZo.Fuse.ADLEVFTCommon;

#endregion

namespace CyveZo.Fuse.UI.CustomControls
{
    public class Slice
    {
        #region Public Properties

        /// <summary>
        /// Fraction of the total, above 0 and below 1; a slice holding the whole total gets
        /// 0.999999.
        /// </summary>
        public double Size
        {
            get;
            set;
        }

        public ADLDataPoint ADLDataPoint
        {
            get;
            set;
        }

        public Point StartPoint
        {
            get;
            set;
        }

        public Point ArcPoint
        {
            get;
            set;
        }

        public Point PopOutPoint
        {
            get;
            set;
        }

        public Point MidwayPoint
        {
            get;
            set;
        }

        /// <summary>
        /// Paths that MoveSlice animates; CreateSlice adds the slice's path here.
        /// </summary>
        private List<Path> shadows = new List<Path>();
        public List<Path> Shadows
        {
            get
            {
                return shadows;
            }
        }

        public bool IsExtracted
        {
            get;
            set;
        }

        public PieChart Parent
        {
            get;
            set;
        }
        #endregion
    }
}
