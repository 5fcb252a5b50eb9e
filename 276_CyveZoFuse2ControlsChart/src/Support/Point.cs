namespace CyveZo.Fuse2.Controls.Chart.Support
{
  /// <summary>
  /// One value of a chart series: X is the position along the categories, Y the value.
  /// </summary>
  public class Point
  {
    public double X { get; set; }
    public double Y { get; set; }

    public Point(double x, double y)
    {
      X = x;
      Y = y;
    }
  }
}
