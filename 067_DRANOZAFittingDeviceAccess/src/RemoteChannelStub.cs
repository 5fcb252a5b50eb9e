/*
 * Implements IRemoteChannel without a transport. SendAsync validates the text and raises
 * DeviceDataReceived with it on a thread-pool task. InvokeDataReceived raises DataReceived the
 * same way. ChannelType is the WebLink enum member's name.
 */
using DRANOZA.Fitting.DeviceAccess.Common;
using CyveZo.XPlatform.RemoteCommunication.Contracts;

namespace DRANOZA.Fitting.DeviceAccess;

internal class RemoteChannelStub : IRemoteChannel
{
    public event DeviceDataReceivedEventHandler? DeviceDataReceived; 

    public RemoteChannelStub()
    {
        ChannelType = CommunicationDeviceTypes.WebLink.ToString();
    }

    public string ChannelType { get; }
    public event EventHandler<DataReceivedEventArgs>? DataReceived;

    public Task SendAsync(string data)
    {
        if (data is null)
        {
            throw new ArgumentNullException(nameof(data));
        }
        // Texts longer than 8000 characters are rejected; exactly 8000 still passes.
        if (data.Length > 8000)
        {
            throw new InvalidOperationException("Unable to send data structures larger than 8k");
        }

        return Task.Run(() =>
        {
            DeviceDataReceived?.Invoke(this, new DataReceivedEventArgs(data));

        });
    }

    public void InvokeDataReceived(string data)
    {
        // Fire-and-forget: the task is not returned, so callers cannot await the handlers or
        // observe their exceptions.
        Task.Run(() => DataReceived?.Invoke(this, new DataReceivedEventArgs(data)));
    }

    public delegate void DeviceDataReceivedEventHandler(object sender, DataReceivedEventArgs e);
}
