namespace CyveZo.Fuse.Charting
{
  /// <summary>
  /// How logical values are mapped onto an axis: <see cref="LinearAxis"/> or <see cref="LogarithmicAxis"/>.
  /// </summary>
  public enum MappingMode
  {
    Linear,
    Logarithmic
  }
}
