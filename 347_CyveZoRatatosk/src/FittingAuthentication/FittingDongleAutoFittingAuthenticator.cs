using System.Globalization;
using System.Threading.Tasks;
using CyveZo.Ratatosk.Communication;
using CyveZo.Ratatosk.Communication.Cpd;
using CyveZo.Ratatosk.Communication.Cpd.FittingAuthentication;
using CyveZo.XPlatform.Logging;
using Nibelung.CPD;

namespace CyveZo.Ratatosk.FittingAuthentication
{
    /// <summary>
    /// Authenticates a node with the security module of the fitting dongle listed as
    /// "FittingDongle:0", which it takes on first use and releases on Dispose.
    /// </summary>
    public sealed class FittingDongleAutoFittingAuthenticator : IFittingAuthenticator
    {
        private const string FittingDongleDeviceId = "FittingDongle:0";

        private readonly ILoggerFactory _loggerFactory;
        private NoahLinkWirelessFittingAuthenticator _authenticator;

        public FittingDongleAutoFittingAuthenticator(ILoggerFactory loggerFactory)
        {
            _loggerFactory = loggerFactory;
        }

        public Task<IGNAuthenticationResult> Authenticate(FittingNetworkNode node, FittingAuthenticationConfig fittingAuthenticationConfig)
        {
            if (_authenticator == null)
            {
                var deviceId = Channel.AvailableDevices[FittingDongleDeviceId];
                var enumerator = CommunicationReflector.Instance.GetEnumerator<FittingDongleEnumerator>();
                var enumeratedDevice = enumerator.GetEnumeratedDevice(int.Parse(deviceId.InstanceName, CultureInfo.InvariantCulture));
                _authenticator = new NoahLinkWirelessFittingAuthenticator(_loggerFactory, CPDevice.Create(enumeratedDevice, new GNCPDNibelungFactory()));
            }

            return _authenticator.Authenticate(node, fittingAuthenticationConfig);
        }

        public void Dispose()
        {
            _authenticator?.Dispose();
            _authenticator = null;
        }
    }
}
