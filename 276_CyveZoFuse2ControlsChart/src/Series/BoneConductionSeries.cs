/*
 * Configures an audiogram series as a bone-conduction curve that is drawn with its markers only.
 */
using CyveZo.Fuse2.Controls.Chart.Support;
using CyveZo.XPlatform.Curves;
using System.Windows.Media;
using OxyPlot;

namespace CyveZo.Fuse2.Controls.Chart.Series
{
  // --------------------------------------------------------------------------------
  /// <summary>
  ///   A spline series for bone curves, with masking symbols.
  /// </summary>
  // --------------------------------------------------------------------------------
  internal class BoneConductionSeries : AudiogramSeries
  {
    internal BoneConductionSeries(SolidColorBrush brush, Direction direction)
      : base(brush, direction)
    {
      CurveType = AudiogramCurveType.BoneConduction;
      // Every marker element copies this None style, so RenderLine skips every segment and only
      // the markers appear.
      LineStyle = LineStyle.None;
    }
  }
}
