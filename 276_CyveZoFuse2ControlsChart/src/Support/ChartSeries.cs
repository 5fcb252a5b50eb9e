/*
 * Holds chart data as nested lists: a ChartSeries lists Points curves, and each Points is a list
 * of WPF points with its own drawing style.
 */
using System.Windows.Media;

namespace CyveZo.Fuse2.Controls.Chart.Support
{
  public class ChartSeries : System.Collections.Generic.List<Points>
  {
    public ChartSeries()
    {
    }
  }

  public class Points : System.Collections.Generic.List<Point>
  {
    public Color Color { get; set; }
    public double MarkerSize { get; set; }
    public double MarkerStrokeThickness { get; set; }
    public double StrokeThickness { get; set; }
    public string LabelFormatString { get; set; }

    public Direction Direction { get; set; }

    public Points()
    {
      Color = Color.FromRgb(0, 0, 0);

      MarkerSize = 5;
      MarkerStrokeThickness = 3;
      StrokeThickness = 3;

      // In a composite format string, {1} selects the second argument passed to string.Format.
      LabelFormatString = "{1}";
    }
  }
}
