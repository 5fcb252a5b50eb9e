namespace CyveZo.Fuse.Charting
{
  /// <summary>
  /// Converts values between logical space and physical space (pixels) along one orientation.
  /// </summary>
  public interface IAxis
  {
    AxisOrientation Orientation { get; set; }

    double LogicalToPhysical( double value );

    double PhysicalToLogical( double value );
  }
}
