namespace CyveZo.Fuse2.EllaTor.Support
{
  public class LegacyExitConditions
  {
    /// <summary>
    /// Together these flags describe how the legacy system was left.
    /// </summary>
    public bool ShouldShutDown { get; set; }

    public bool IsLegacyDirty { get; set; }

    public bool IsLegacyReturned { get; set; }
  }
}
