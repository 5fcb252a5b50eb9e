namespace CyveZo.Fuse.Charting
{
  /// <summary>
  /// The chart edge a <see cref="ShadedSeries"/> closes its area against.
  /// </summary>
  public enum ShadeDirection
  {
    YMinimum,
    YMaximum,
    XMinimum,
    XMaximum
  }
}
