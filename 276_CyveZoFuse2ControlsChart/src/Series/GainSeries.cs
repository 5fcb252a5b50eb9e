using System.Windows.Media;
using CyveZo.Fuse2.Controls.Chart.Support;
using CyveZo.XPlatform.Common;
using CyveZo.XPlatform.Curves;
using OxyPlot;

namespace CyveZo.Fuse2.Controls.Chart.Series
{
  // --------------------------------------------------------------------------------
  /// <summary>
  ///  A spline series for gain curves, no masking symbols, but coloring of lines below 0dB is possible.
  /// </summary>
  // --------------------------------------------------------------------------------
  class GainSeries : CyveZoLineSeries
  {
    #region Public Properties

    public CurveType CurveType { get; set; }

    public InputLevel InputLevel { get; set; }

    #endregion

    // --------------------------------------------------------------------------------
    /// <summary>
    /// Initializes a new instance of the <see cref="GainSeries" /> class.
    /// </summary>
    /// <param name="brush"> The color of the graph. </param>
    /// <param name="displayMarker"> If the Symbols (Markers) are to be displayed. </param>
    // --------------------------------------------------------------------------------
    internal GainSeries(SolidColorBrush brush, bool displayMarker = true)
      : base(brush, displayMarker, false)
    {
      Initialize();
    }

    /// <summary>
    /// With markers enabled they are drawn hollow: fully transparent fill, stroke in the line
    /// colour.
    /// </summary>
    private void Initialize()
    {
      LineStyle = LineStyle.Solid;
      StrokeThickness = 1.5;
      if (DisplayMarker)
      {
        //these properties affect the markers
        MarkerStrokeThickness = 1.5;
        MarkerSize = 5;
        MarkerFill = OxyColor.FromArgb(0, 255, 255, 255);
        MarkerStroke = Color;
        // MarkerType None hides OxyPlot's own markers while the marker properties stay set.
        MarkerType = MarkerType.None;
      }
    }
  }
}
