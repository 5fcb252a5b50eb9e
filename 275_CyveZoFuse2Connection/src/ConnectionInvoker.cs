using System.Threading.Tasks;
using CyveZo.Fuse2.Connection.ConnectionStateMachine;
using CyveZo.Fuse2.ContextClient;

namespace CyveZo.Fuse2.Connection
{
    /// <summary>
    /// Starts the connection flow on a fresh context (the context is registered transient) and hands that
    /// context back, as the web connection handler keeps it as the flow it runs.
    /// </summary>
    public class ConnectionInvoker : IConnectionInvoker
    {
        private readonly IConnectionContext _ConnectionContext;

        public ConnectionInvoker(IConnectionContext connectionContext)
        {
            _ConnectionContext = connectionContext;
        }

        public async Task<dynamic> BeginConnection()
        {
            await _ConnectionContext.InitiateConnection().ConfigureAwait(false);
            return _ConnectionContext;
        }

        public async Task<dynamic> BeginLiveAssistanceConnection()
        {
            await _ConnectionContext.InitiateLiveAssistanceConnection().ConfigureAwait(false);
            return _ConnectionContext;
        }

        public Task BeginChangeFittingType(bool isRequestedFromMenu) => _ConnectionContext.BeginChangeFittingType(isRequestedFromMenu);

        public Task BeginChangeTechnologyLevel() => _ConnectionContext.BeginChangeTechnologyLevel();
    }
}
