/*
 * Adds nothing to CentralSettings; every value comes from its defaults.
 */
namespace CyveZo.XPlatform.RemoteCommunication.Central
{
    public class DefaultCentralSettings : CentralSettings
    {
        public DefaultCentralSettings()
        {

        }
    }
}
