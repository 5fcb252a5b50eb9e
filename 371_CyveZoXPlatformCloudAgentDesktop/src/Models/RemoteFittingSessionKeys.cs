using System.Security;
using System.Runtime;

namespace CyveZo.XPlatform.CloudAgentDesktop.Models
{
    /// <summary>
    /// Holds the fitting block session keys of both sides
    /// </summary>
    public class RemoteFittingSessionKeys
    {
        /// <summary>
        /// Either side may be empty when only one instrument is fitted.
        /// </summary>
        public string RightFittingBlockKey { get; set; }
        public string LeftFittingBlockKey { get; set; }
    }
}
