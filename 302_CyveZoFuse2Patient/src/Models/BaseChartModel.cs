/*
 * A plain container for one chart's category axes, X and Y axes, series, chart type and title,
 * which callers fill in after construction.
 */
using CyveZo.Fuse2.Controls.Chart.Support;
using CyveZo.XPlatform.Common;

namespace CyveZo.Fuse2.Patient.Models
{
    public class BaseChartModel
    {
        #region Properties

        public CategoryAxes? Categories { get; set; }
        public ChartAxis? XAxis { get; set; }

        public ChartAxis? YAxis { get; set; }
        public ChartSeries? Series { get; set; }

        public ChartType ChartType { get; set; }
        public ObjectName Title { get; set; }

        #endregion

        #region Constructors
        /// <summary>
        /// Starts with no axes and no series, and with ChartType.None; Title is not set here.
        /// </summary>
        public BaseChartModel()
        {
            Categories = null;
            XAxis = null;
            YAxis = null;
            Series = null;
            ChartType = ChartType.None;
        }

        #endregion
    }
}
