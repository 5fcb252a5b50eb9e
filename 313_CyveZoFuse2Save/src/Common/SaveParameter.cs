/*
 * Holds the string keys the save flow uses in the context's parameter collection; the remote
 * service state reads Mode, UserConsented, CloudUnavailable, IXDETORCountryCode and
 * RemoteFinetuningId, and stores the Save constant as the Mode value.
 */
namespace CyveZo.Fuse2.Save.Common
{
  public static class SaveParameter
  {
    public const string IsUserSignedIn = "IsUserSignedIn";
    public const string Mode = "Mode";
    public const string Save = "Save";
    public const string UserConsented = "UserConsented";
    public const string CanSaveToCloud = "CanSaveToCloud";
    public const string SaveOptions = "SaveOptions";
    public const string RemoteFinetuningId = "RemoteFinetuningId";
    public const string CloudUnavailable = "CloudUnavailable";
    public const string WillExit = "WillExit";
    public const string IXDETORCountryCode = "IXDETORCountryCode";
  }
}
