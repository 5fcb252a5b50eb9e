/*
 * A state with no view and no transitions. After base activation it hands the fit to the legacy
 * system: it builds a request from the left and right products and device serial numbers in the
 * context parameters, marks it as ExpressFit with a connection requested, and sends it through the
 * system state service.
 */
using System.Collections.Generic;
using System.Threading.Tasks;

using CyveZo.Fuse2.ContextClient;
using CyveZo.Fuse2.ContextClient.Support;
using CyveZo.Fuse2.StateMachineCore;
using CyveZo.Fuse3.Logging.Interfaces;

namespace CyveZo.Fuse2.ExpressFit.ExpressFitStateMachine.States
{
    public class LegacyExpressFitState : FuseState<IExpressFitContext>
    {
        private ISystemStateService _SystemStateService;

        public LegacyExpressFitState(IExpressFitContext context,
            ICyveZoLogger logger, ISystemStateService systemStateService)
            : base(context, logger) =>
            _SystemStateService = systemStateService;

        protected override SortedSet<Transition> BuildTransitions() => null;

        protected override async Task HandleStateActivation()
        {
            await base.HandleStateActivation().ConfigureAwait(false);
            // Each side is optional: a null parameter entry or null device information leaves that
            // product or serial number null instead of failing, so a one-sided fit still produces
            // a request.
            await _SystemStateService.RequestLegacySystem(new LegacyRequestArguments
            {
                LeftProduct = Context.Parameters["LeftProduct"]?.GetValueAs<Fuse3.DomainSupport.Interfaces.IProduct>(),
                RightProduct = Context.Parameters["RightProduct"]?.GetValueAs<Fuse3.DomainSupport.Interfaces.IProduct>(),
                LeftSerialNumber = Context.Parameters["LeftDeviceInformation"]?.GetValueAs<Fuse3.Shared.Common.IDeviceInformation>()?.SerialNumber,
                RightSerialNumber = Context.Parameters["RightDeviceInformation"]?.GetValueAs<Fuse3.Shared.Common.IDeviceInformation>()?.SerialNumber,
                IsConnectionRequested = true,
                IsExpressFit = true
            }).ConfigureAwait(false);
        }
    }
}
