/*
 * View state for a troubleshooting request after a receiver connection loss. It waits for an
 * external action and maps that action's parameters either to ending this flow or to continuing
 * into ReceiverReconnectSuperState. Ending the flow is followed by reconnecting, opening in-situ
 * preparation or activating the fitting session. Continuing works through the _ShouldContinue
 * flag, which the single transition reads.
 */
using System.Diagnostics.CodeAnalysis;

using Prism.Regions;

using CyveZo.Fuse2.ContextClient;
using CyveZo.Fuse2.StateMachineCore;
using CyveZo.Fuse2.StatemachinePresentation.States;
using CyveZo.Fuse2.UICommon;
using CyveZo.Fuse3.FittingFrameworkAPI.Interfaces;
using CyveZo.Fuse3.Logging.Interfaces;
using CyveZo.XPlatform.Common;

namespace CyveZo.Fuse2.ReceiverConnectionLost.States;

public class TroubleshootRequestedState : BaseViewState<IReceiverConnectionLostContext>
{
    #region - - - - - - Constructors - - - - - -

    public TroubleshootRequestedState(IReceiverConnectionLostContext context, ICyveZoLogger logger, IRegionManager regionManager,
        ISystemStateService systemStateService, IConnectionInvoker connectionInvoker,
        IFittingAPISessionPropertiesHandler sessionHandler)
        : base(context, logger, regionManager)
    {
        _SystemStateService = systemStateService;
        _ConnectionInvoker = connectionInvoker;
        _SessionHandler = sessionHandler;
    }
    #endregion

    #region - - - - - - Methods - - - - - -

    protected override SortedSet<Transition> BuildTransitions() => new()
    {
        new Transition(1)
        {
            // The transition stays closed until an external action sets the flag, and no shown
            // code resets it to false.
            Condition = () => _ShouldContinue,
            State = typeof(ReceiverReconnectSuperState)
        }
    };

    #endregion

    #region - - - - - - BaseViewState<IReceiverConnectionLostContext> Overrides - - - - - -

    protected override string ViewName() => "TroubleshootRequestedView";

    protected override async Task OnExternalActionPerformed([NotNull] ParameterCollection? parameters)
    {
        // A null collection does nothing: there is no termination and the flag is not set.
        if (parameters is not null)
        {
            // A missing key yields null and then EarSide.None, so the checks below treat an absent
            // side and None alike.
            EarSide simulateSide = parameters["SimulateSide"]?.GetValueAs<EarSide>() ?? EarSide.None;
            EarSide replaceRequestedSide = parameters["ReplaceRequestedSide"]?.GetValueAs<EarSide>() ?? EarSide.None;
            EarSide proceedSide = parameters["ProceedSide"]?.GetValueAs<EarSide>() ?? EarSide.None;

            // This check comes first, so a connected or remove-from-fitting message wins over any
            // side values that are also present.
            if (parameters.HasAnyOfTheseParameters("ReceiversConnected", "RemoveFromFittingRequested"))
            {
                await Context.RequestTermination();
                // With no audiogram, the shell goes to in-situ preparation, with the instrument
                // view in the preparation region. Otherwise the fitting session starts.
                if (!_SessionHandler.HasAnyAudiogram)
                {
                    RegionManager
                        .NavigateTo("InSituMainPreparationView")
                        .In("ShellContent")
                        .ThenTo("InSituPrepInstrumentView")
                        .In("PreparationRegion");
                }
                else
                {
                    await _SystemStateService.ActivateFittingSession();
                }

            }
            else if (simulateSide.IsMonaural() && replaceRequestedSide.IsMonaural())
            {
                // Reached only when both the simulate and replace sides pass IsMonaural. This pair
                // is checked before the proceed side, so it wins over a set ProceedSide.
                await Context.RequestTermination();
                await _ConnectionInvoker.BeginConnection();
            }
            else if (proceedSide != EarSide.None)
            {
                // The flag is set before the base call, so transition 1 to
                // ReceiverReconnectSuperState is already open.
                _ShouldContinue = true;
                await base.OnExternalActionPerformed(parameters);
            }
            else if (replaceRequestedSide != EarSide.None)
            {
                await Context.RequestTermination();
                await _ConnectionInvoker.BeginConnection();
            }
            else if (simulateSide != EarSide.None)
            {
                await Context.RequestTermination();
                await _SystemStateService.ActivateFittingSession();
            }
            else
            {
                // Any collection that matches no branch, including one where all three sides are
                // None, also continues to the reconnect state.
                _ShouldContinue = true;
                await base.OnExternalActionPerformed(parameters);
            }
        }
    }

    #endregion

    #region - - - - - - Fields - - - - - -

    IFittingAPISessionPropertiesHandler _SessionHandler;
    ISystemStateService _SystemStateService;
    IConnectionInvoker _ConnectionInvoker;
    bool _ShouldContinue;

    #endregion
}
