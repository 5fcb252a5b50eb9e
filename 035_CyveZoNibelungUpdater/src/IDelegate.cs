/*
 * Callback type that maps a PIC serial number and a credentials request to response bytes.
 */
using System.Security.Cryptography.X509Certificates;

namespace CyveZo.Nibelung.Updater
{
    public delegate byte[] CloudSecurityProvider(byte[] picSerialNumber, byte[] securityCredentialsRequest);
}
