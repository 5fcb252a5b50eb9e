/*
 * Exposes one integer capability, MaxBatchSize, with no range enforced here.
 */
namespace CyveZo.XPlatform.RemoteCommunication.Contracts
{
  public interface IRemoteChannelCapabilities
  {
    int MaxBatchSize { get; }
  }
}
