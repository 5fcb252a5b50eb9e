namespace CyveZo.Fuse.Charting
{
  /// <summary>
  /// An element that plots on the chart's axes: their ranges, mapping modes and orientations.
  /// </summary>
  public interface IPlottable
  {
    double YMinimum { get; set; }

    double YMaximum { get; set; }

    MappingMode YMappingMode { get; set; }

    AxisOrientation YOrientation { get; set; }

    double XMinimum { get; set; }

    double XMaximum { get; set; }

    MappingMode XMappingMode { get; set; }

    AxisOrientation XOrientation { get; set; }
  }
}
