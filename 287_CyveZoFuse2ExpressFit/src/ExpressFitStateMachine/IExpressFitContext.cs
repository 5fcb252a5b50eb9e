/*
 * Declares the context that the express fit states run against. Beyond IFuseContext, it starts the
 * flow from a flag or from parameters, steps back, marks super states available or unavailable,
 * and is disposable.
 */
using CyveZo.Fuse2.StateMachineCore;
using System;
using System.Threading.Tasks;

namespace CyveZo.Fuse2.ExpressFit.ExpressFitStateMachine
{
    public interface IExpressFitContext : IFuseContext, IDisposable
    {
        Task BeginExpressFit(bool isRequestedFromInsitu);
        void SetTransitionRequestedAction(Action<Type> transitionRequestedAction);
        void MarkSuperStateAsUnavailable(Type superState);
        Task GoBack();
        void MonitorReceiverConnectionLoss();
        void MarkSuperStateAsAvailable(Type superState);
        Task BeginExpressFit(ParameterCollection parameters);
    }
}
