using System;
using System.Windows.Media;
using CyveZo.Fuse2.Controls.Chart.Support;
using OxyPlot;
using OxyPlot.Series;

namespace CyveZo.Fuse2.Controls.Chart.Series
{
  // --------------------------------------------------------------------------------
  /// <summary>
  ///   A bar series showing where the curve crosses the HL.
  /// </summary>
  // --------------------------------------------------------------------------------
  public class HLSimBarSeries : BarSeries
  {
    // --------------------------------------------------------------------------------
    /// <summary>
    /// Initializes a new instance of the <see cref="HLSimBarSeries" /> class.
    /// </summary>
    /// <param name="brush"> The color of the bars. </param>
    // --------------------------------------------------------------------------------
    public HLSimBarSeries(SolidColorBrush brush)
    {
      // Only the fill colour comes from the brush; the other bar settings keep the BarSeries
      // defaults.
      Initialize(brush);
    }

    private void Initialize(SolidColorBrush brush)
    {
      FillColor = OxyColor.FromArgb(brush.Color.A, brush.Color.R, brush.Color.G, brush.Color.B);
    }

    // --------------------------------------------------------------------------------
    /// <summary>
    /// Gets the actual width of the bars.
    /// </summary>
    /// <returns>System.Double.</returns>
    // --------------------------------------------------------------------------------
    public double GetBarWidth()
    {
      return GetActualBarWidth();
    }
  }
}
