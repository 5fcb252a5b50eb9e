/*
 * Exposes a connection-start call that simply returns the task from the injected invoker's
 * BeginConnection, for a JavaScript-facing caller.
 */
using CyveZo.Fuse2.ContextClient;
using System.Threading.Tasks;

namespace CyveZo.Fuse2.Instruments.ViewModels
{
    public class JavaScriptInteropt
    {
        private readonly IConnectionInvoker _ConnectionInvoker;

        public JavaScriptInteropt(IConnectionInvoker connectionInvoker)
        {
            _ConnectionInvoker = connectionInvoker;
        }


        public Task Connect()
        {
            return _ConnectionInvoker.BeginConnection();
        }
    }
}
