/*
 * In-process IRemoteChannel that loops data straight back: SendAsync raises DeviceDataReceived and
 * InvokeDataReceived raises DataReceived, each inside a thread-pool task, so handlers run apart
 * from the caller's thread.
 */
using CyveZo.Fuse3.Shared.Common;
using CyveZo.XPlatform.RemoteCommunication.Contracts;

namespace CyveZo.Fuse2.DeviceAccessLayer.Common;

internal class RemoteChannelStub : IRemoteChannel
{
	public event DeviceDataReceivedEventHandler DeviceDataReceived;

	public RemoteChannelStub()
	{
		ChannelType = CommunicationDeviceTypes.HelixNfmi.ToString();
	}

	public string ChannelType { get; }

	public event EventHandler<DataReceivedEventArgs> DataReceived;

	public Task SendAsync( string data )
	{
		if ( data == null )
		{
			throw new ArgumentNullException( "data" );
		}

		// serialized size can't exceed 8k due to wcf limits
		if ( data.Length > 8000 )
		{
			throw new InvalidOperationException( "Unable to send data structures larger than 8k" );
		}

		// The returned task finishes only after the handlers have run, so awaiting SendAsync waits
		// for subscribers; InvokeDataReceived discards its task instead and returns at once.
		return Task.Run( () =>
			{
				DeviceDataReceived?.Invoke( this, new DataReceivedEventArgs( data ) );
			}
		);
	}

	public void InvokeDataReceived(string data)
	{
		_ = Task.Run( () =>
			{
				DataReceived?.Invoke( this, new DataReceivedEventArgs( data ) );
			}
		);
	}

	public delegate void DeviceDataReceivedEventHandler( object sender,
		DataReceivedEventArgs e );
}
