namespace CyveZo.Fuse.Charting
{
  /// <summary>
  /// An <see cref="IAxis"/> whose conversion runs between a logical and a physical range.
  /// </summary>
  public interface IRangeAxis : IAxis
  {
    double LogicalMinimum { get; set; }

    double LogicalMaximum { get; set; }

    double PhysicalMinimum { get; set; }

    double PhysicalMaximum { get; set; }
  }
}
