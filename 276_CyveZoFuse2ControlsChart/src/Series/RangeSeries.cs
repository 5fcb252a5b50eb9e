using System.Windows.Media;
using OxyPlot;
using OxyPlot.Series;

namespace CyveZo.Fuse2.Controls.Chart.Series
{
  // --------------------------------------------------------------------------------
  /// <summary>
  ///   A custom area serie to populate the chart with. Use this class when the visual zone is to be populated with color.
  /// </summary>
  // --------------------------------------------------------------------------------
  internal class RangeSeries : AreaSeries
  {
    #region Public Properties

    public string RangeID { get; private set; }
    public FillMode FillMode { get; private set; }

    #endregion
    // --------------------------------------------------------------------------------
    /// <summary>
    ///   Initializes a new instance of the <see cref="RangeSeries" /> class.
    /// </summary>
    /// <param name="brush"> The brush to define the src area color. </param>
    /// <param name="rangeID"> The id. </param>
    /// <param name="fillMode"> The src mode (under curve, between minmax or around curve).</param>
    // --------------------------------------------------------------------------------
    internal RangeSeries(SolidColorBrush brush, string rangeID, FillMode fillMode = FillMode.None, SolidColorBrush strokeBrush = null)
    {
      RangeID = rangeID;
      FillMode = fillMode;
      Initialize(brush, strokeBrush);
      // Second boundary drawn transparent so only the first stroke can show.
      Color2 = OxyColors.Transparent;
    }

    internal void Initialize(SolidColorBrush brush, SolidColorBrush strokeBrush = null)
    {
      Fill = OxyColor.FromArgb(brush.Color.A, brush.Color.R, brush.Color.G, brush.Color.B);
      // A stroke brush gives an outline of thickness 2; without one the area has no outline.
      if (strokeBrush != null)
      {
        Color color = strokeBrush.Color;
        Color = OxyColor.FromArgb(color.A, color.R, color.G, color.B);
        StrokeThickness = 2;
      }
      else
      {
        StrokeThickness = 0;
      }
    }
  }
}
