using System.Threading.Tasks;
using CyveZo.Fuse2.ContextClient;
using CyveZo.Fuse2.ExpressFit.ExpressFitStateMachine;
using CyveZo.Fuse2.StateMachineCore;

namespace CyveZo.Fuse2.ExpressFit
{
    /// <summary>
    /// Starts the express fit flow on a fresh context (the context is registered transient) and hands that
    /// context back, as the web connection handler keeps it as the flow it runs.
    /// </summary>
    public class ExpressFitInvoker : IExpressFitInvoker
    {
        private readonly IExpressFitContext _ExpressFitContext;

        public ExpressFitInvoker(IExpressFitContext expressFitContext)
        {
            _ExpressFitContext = expressFitContext;
        }

        public async Task<dynamic> BeginExpressFit(bool isRequestedFromInsitu = false)
        {
            await _ExpressFitContext.BeginExpressFit(isRequestedFromInsitu).ConfigureAwait(false);
            return _ExpressFitContext;
        }

        public async Task<dynamic> BeginExpressFit<TParameters>(TParameters parameters)
        {
            await _ExpressFitContext.BeginExpressFit(parameters as ParameterCollection).ConfigureAwait(false);
            return _ExpressFitContext;
        }
    }
}
