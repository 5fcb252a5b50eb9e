namespace CyveZo.Fuse.Charting
{
  /// <summary>
  /// The side of its data point where a <see cref="ChartCanvas"/> child is drawn.
  /// </summary>
  public enum DrawingAlignment
  {
    Center,
    Top,
    Left,
    Right,
    Bottom,
    TopLeft,
    TopRight,
    BottomLeft,
    BottomRight
  }
}
