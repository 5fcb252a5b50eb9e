using System.Net;

namespace CyveZo.XPlatform.CloudAgentDesktop
{
    /// <summary>
    /// The proxy the cloud HTTP client goes through, with the credentials it presents.
    /// </summary>
    public class ProxySettings
    {
        public ProxySettings(string proxyURI)
        {
            ProxyURI = proxyURI;
        }

        public string ProxyURI { get; }

        public ICredentials Credentials { get; set; }
    }
}
