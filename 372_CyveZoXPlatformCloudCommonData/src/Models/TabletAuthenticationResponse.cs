/*
 * Response carrying a tablet certificate, Ble master and slave session keys, token and offline
 * base keys, and tablet authentication data, all as strings.
 */
namespace CyveZo.XPlatform.CloudCommonData.Models
{
    public class TabletAuthenticationResponse
    {
        public string TabletCertificate { get; set; }

        public string BleMasterSessionKey { get; set; }

        public string BleSlaveSessionKey { get; set; }

        public string TokenBaseKey { get; set; }

        public string OfflineBaseKey { get; set; }

        public string TabletAuthenticationData { get; set; }
    }
}
