/*
 * Thin entry point that starts reconfiguration by handing off to the injected
 * IReconfigurationContext, so callers such as the menu provider depend only on the invoker.
 */
using CyveZo.Fuse2.ContextClient;
using System.Threading.Tasks;
using CyveZo.Fuse2.Reconfiguration;

namespace CyveZo.Fuse2.Reconfiguration
{
    public class ReconfigurationInvoker : IReconfigurationInvoker
    {
        #region Private Fields

        private IReconfigurationContext _ReconfigurationContext;

        #endregion

        #region Public Methods

        public ReconfigurationInvoker(IReconfigurationContext reconfigurationContext)
        {
            _ReconfigurationContext = reconfigurationContext;
        }

        public Task BeginReconfiguration()
        {
            // InitiateReconfiguration is not async, so its InvalidOperationException for no
            // connected side reaches the caller directly rather than inside the task.
            return _ReconfigurationContext.InitiateReconfiguration();
        }

        #endregion
    }
}
