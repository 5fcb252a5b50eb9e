namespace CyveZo.Fuse.Charting
{
  /// <summary>
  /// The direction in which logical values grow on an axis.
  /// </summary>
  public enum AxisOrientation
  {
    LeftToRight,
    RightToLeft,
    TopToBottom,
    BottomToTop
  }
}
