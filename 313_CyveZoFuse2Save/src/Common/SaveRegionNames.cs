/*
 * Names the UI regions for the save views; the remote service state navigates within
 * SaveMainRegion.
 */
namespace CyveZo.Fuse2.Save.Common
{
  public static class SaveRegionNames
  {
    public const string SaveMainRegion = "SaveMainRegion";
    public const string SaveRemoteServiceRegion = "SaveRemoteServiceRegion";
    public const string SaveSignInRegion = "SaveSignInRegion";
  }
}
