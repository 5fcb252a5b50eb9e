/*
 * ScreenItem pairs a screen name with image bytes and counts as equal when the names match and the
 * bytes match element by element. ScreensEmitter sends a screen name as ASCII over UDP to a fixed
 * local endpoint. It creates its shared client on first use, on a thread-pool task.
 */
using System;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;

namespace CyveZo.Fuse2.Prism.PrismExtension
{
	public class ScreenItem
	{
		public string ScreenName
		{
			get; set;
		}
		public byte[] ImageBytes
		{
			get; set;
		}

		public override bool Equals(object obj)
		{
			ScreenItem screenItem = obj as ScreenItem;
			return screenItem != null
				&& screenItem.ScreenName == ScreenName
				&& screenItem.ImageBytes.SequenceEqual(ImageBytes);
		}

		public override int GetHashCode()
		{
			return 31 * (ScreenName.GetHashCode() + ImageBytes.GetHashCode());
		}

		public override string ToString()
		{
			return ScreenName ?? "";
		}
	}

	public static class ScreensEmitter
	{
		static UdpClient _UdpClient;

		public static Task EmitScreenData(string screenName)
		{
			return Emit(screenName);
		}

		private static Task InitializeUdpClient()
		{
			var task = Task.CompletedTask;
			if (_UdpClient == null)
			{
				task = Task.Run(() =>
				{
					IPEndPoint localIpEndPoint = new IPEndPoint(IPAddress.Parse("127.0.0.1"), 4933);
					try
					{
						_UdpClient = new UdpClient();
						_UdpClient.Connect(localIpEndPoint);
						_UdpClient.EnableBroadcast = true;
					}
					catch (Exception)
					{
						// A failed setup leaves the client null, so the send is skipped and the
						// next emit tries to create the client again.
						_UdpClient = null;
					}
				});
			}

			return task;
		}

		private static async Task Emit(string data)
		{
			await InitializeUdpClient().ConfigureAwait(false);
			await SendData(data).ConfigureAwait(false);
		}

		private static Task SendData(string data)
		{
			var task = Task.CompletedTask;
			if(_UdpClient != null)
			{
				var package = Encoding.ASCII.GetBytes(data);
				try
				{
					// Reading the exception in the continuation marks a failed send as observed;
					// the returned task completes either way.
					task = _UdpClient.SendAsync(package, package.Length).ContinueWith(t => { var ignored = t.Exception; }, TaskScheduler.Default);
				}
				catch (Exception)
				{ }
			}
			return task;
		}
	}
		
}
