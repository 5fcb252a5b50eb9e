using System.Windows.Media;
using CyveZo.Fuse2.Controls.Chart.Support;
using CyveZo.XPlatform.Common;
using CyveZo.XPlatform.Curves;
using OxyPlot;

namespace CyveZo.Fuse2.Controls.Chart.Series
{
  // --------------------------------------------------------------------------------
  /// <summary>
  /// A custom line series to manipulate the line and marker properties independently.
  /// LineStyle.None will still keep the same line (but it will be hidden), while setting the MarkerType to MarkerType.None will remove the marker altogether.
  /// </summary>
  // --------------------------------------------------------------------------------
  class PediatricMeasurementSeries : CyveZoLineSeries
  {
    #region Public Properties

    public CurveType CurveType { get; set; }

    #endregion

    // --------------------------------------------------------------------------------
    /// <summary>
    /// Initializes a new instance of the <see cref="PediatricMeasurementSeries" /> class.
    /// </summary>
    /// <param name="brush"> The brush to define the src color. </param>
    /// <param name="curveType"> The CyveZo.XPlatform.Curves.CurveType. </param>
    // --------------------------------------------------------------------------------
    public PediatricMeasurementSeries(SolidColorBrush brush, CurveType curveType)
      : base(brush, true, false)
    {
      // Curve type is only stored here and does not change the drawing.
      CurveType = curveType;
      MarkerType = MarkerType.Circle;
    }
  }
}
