/*
 * Contract for a typed channel that sends strings asynchronously and exposes a DataReceived event
 * carrying strings.
 */
using System;
using System.Threading.Tasks;

namespace CyveZo.XPlatform.RemoteCommunication.Contracts
{
  [CLSCompliant(true)]
  public interface IRemoteChannel
  {
    string ChannelType { get; }

    Task SendAsync(string data);

    event EventHandler<DataReceivedEventArgs> DataReceived;
  }
}
