/*
 * Binds a web-link communicator, reported as device "WebLink:0", to one RemoteCommunication
 * created in the constructor. It registers the remote channel with a fitting-dongle auto
 * authenticator and unregisters it synchronously.
 */
using System.Threading.Tasks;
using CyveZo.Ratatosk;
using CyveZo.Ratatosk.Communication;
using CyveZo.Ratatosk.FittingAuthentication;
using CyveZo.XPlatform.Logging;

namespace DRANOZA.Fitting.DeviceAccess
{
	internal class AlraVikCommunicator : WeblinkCommunicator
	{
		private RemoteCommunication _RemoteCommunication;

		public override string DeviceId => "WebLink:0";

		public AlraVikCommunicator()
		{
			_RemoteCommunication = new RemoteCommunication();
		}

		protected override Task RegisterRemoteChannel()
		{
			return _RemoteCommunication.RegisterRemoteChannel(RemoteChannel, new FittingDongleAutoFittingAuthenticator((ILoggerFactory)null));
		}

		protected override Task UnregisterRemoteChannel()
		{
			_RemoteCommunication.UnregisterRemoteChannel(RemoteChannel);
			// Unregistering happens inline, so an already completed task is returned.
			return Task.CompletedTask;
		}
	}
}
