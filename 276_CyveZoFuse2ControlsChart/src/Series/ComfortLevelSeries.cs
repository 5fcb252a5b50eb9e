/*
 * Configures an audiogram series for a comfort-level curve type that always uses the right
 * direction.
 */
using CyveZo.Fuse2.Controls.Chart.Support;
using CyveZo.XPlatform.Curves;
using System.Windows.Media;
using OxyPlot;

namespace CyveZo.Fuse2.Controls.Chart.Series
{
  internal class ComfortLevelSeries : AudiogramSeries
  {
    internal ComfortLevelSeries(SolidColorBrush brush, AudiogramCurveType curveType)
      : base(brush, Direction.Right)
    {
      CurveType = curveType;
      // Only UCL is joined by a solid line; all other types show their markers alone.
      LineStyle = CurveType.Equals(AudiogramCurveType.UCL) ? LineStyle.Solid : LineStyle.None;
    }
  }
}
