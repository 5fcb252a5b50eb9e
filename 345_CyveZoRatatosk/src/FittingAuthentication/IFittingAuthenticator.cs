using System;
using System.Threading.Tasks;

namespace CyveZo.Ratatosk.FittingAuthentication
{
    /// <summary>
    /// Authenticates the fitting connection to one node.
    /// </summary>
    public interface IFittingAuthenticator : IDisposable
    {
        Task<IGNAuthenticationResult> Authenticate(FittingNetworkNode node, FittingAuthenticationConfig fittingAuthenticationConfig);
    }
}
