using CyveZo.XPlatform.Common;

namespace CyveZo.Fuse2.Controls.Chart.Support
{
  /// <summary>
  /// Collection of axis definitions.
  /// </summary>
  public class CategoryAxes : System.Collections.Generic.List<ChartAxis>
  {
    public CategoryAxes()
    {
    }
  }

  public class ChartAxis
  {
    public ObjectName Label { get; set; }

    public double Min { get; set; }
    public double Max { get; set; }

    public double MinorStep { get; set; }
    public double MajorStep { get; set; }

    public ChartAxis()
    {
      Min = 0;
      Max = 100;

      // Steps start as NaN, meaning not set.
      MajorStep = MinorStep = double.NaN;
    }

    /// <summary>
    /// This constructor sets the label; Min, Max and the steps take the same defaults as the
    /// parameterless constructor.
    /// </summary>
    public ChartAxis(ObjectName label)
      : this()
    {
      Label = label;
    }
  }
}
