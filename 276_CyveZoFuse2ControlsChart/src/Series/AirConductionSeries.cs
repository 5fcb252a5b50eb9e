/*
 * Sets up an audiogram series for the given air-conduction curve type, with its curve-level
 * masking mode starting as none.
 */
using CyveZo.Fuse2.Controls.Chart.Support;
using CyveZo.XPlatform.Curves;
using System.Windows.Media;

namespace CyveZo.Fuse2.Controls.Chart.Series
{
  internal class AirConductionSeries : AudiogramSeries
  {
    internal AirConductionSeries(SolidColorBrush brush, Direction direction, AudiogramCurveType curveType)
      : base(brush, direction)
    {
      CurveType = curveType;
      CurveMode = MaskingMode.None;
    }
  }
}
