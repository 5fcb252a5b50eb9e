/*
 * Ties the inherited RemoteChannel to one RemoteCommunication instance made in the constructor.
 * Registering passes a fitting-dongle auto authenticator built with a null argument and returns
 * that task; unregistering runs synchronously.
 */
using System.Threading.Tasks;
using CyveZo.Ratatosk.Communication;
using CyveZo.Ratatosk.FittingAuthentication;


namespace CyveZo.Fuse2.DeviceAccessLayer
{
    class AlraVikCommunicator : WeblinkCommunicator
    {
        private RemoteCommunication _RemoteCommunication;

        public AlraVikCommunicator()
        {
            _RemoteCommunication = new RemoteCommunication();
        }
        protected override Task RegisterRemoteChannel()
        {
            return _RemoteCommunication.RegisterRemoteChannel(RemoteChannel, new FittingDongleAutoFittingAuthenticator(null));
        }

        protected override Task UnregisterRemoteChannel()
        {
            _RemoteCommunication.UnregisterRemoteChannel(RemoteChannel);
            // Unregistering has already finished above, so an already completed task is returned.
            return Task.CompletedTask;
        }
    }
}
