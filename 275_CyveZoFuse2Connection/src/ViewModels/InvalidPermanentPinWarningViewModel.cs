/*
 * Warning screen for an invalid permanent pin that shows one information panel and, on continue,
 * updates instrument status and passes the fit side on. InitializeParametersAsync copies
 * "ClientDataMismatchSide" and "ReadSide" from the context into fields, and OnContinue uses those
 * fields. On continue, each ear that is in both sides is marked ClientMismatch. "ReadSide" is then
 * removed from the context, and "InitialFitSide" is sent on after Include is applied with the read
 * side.
 */
using System.Threading.Tasks;
using Prism.Ioc;
using CyveZo.Fuse2.Connection.ViewModels.Interfaces;
using CyveZo.Fuse2.ContextClient;
using CyveZo.Fuse2.StateMachineCore;
using CyveZo.Fuse3.Bindable.Interfaces;
using CyveZo.Fuse3.Component.Interfaces;
using CyveZo.Fuse2.StatemachinePresentation;
using CyveZo.Fuse2.StatemachinePresentation.ViewModels;
using CyveZo.Fuse2.StringService.Interfaces;
using CyveZo.Fuse3.Logging;
using CyveZo.Fuse3.Theme;
using CyveZo.Fuse3.Dialogs.Interfaces;
using CyveZo.Fuse3.FittingFrameworkAPI.Interfaces;
using CyveZo.XPlatform.Common;
using CyveZo.XPlatform.Logging.Interfaces;
using CyveZo.Fuse3.Shared.Common;

namespace CyveZo.Fuse2.Connection.ViewModels;
public class InvalidPermanentPinWarningViewModel : ConnectionBaseViewModel, IInvalidPermanentPinWarningViewModel
{
    #region Private Variables

    private readonly IFittingAPISessionPropertiesHandler _SessionHandler;
    /// <summary>
    /// Copied from the context on initialization; it stays usable in OnContinue even after the
    /// context entry is removed.
    /// </summary>
    private EarSide _ReadSide;
    /// <summary>
    /// Ears whose client data did not match; only ears also in the read side are marked.
    /// </summary>
    private EarSide _ClientDataMismatchSide;
    #endregion
    #region ctor.....................................
    public InvalidPermanentPinWarningViewModel(IStringServiceManager stringService, ICyveZoDialogService cyvezoDialogService,
                                        IStateMachineScreenLayout screenLayout,
                                        IInstrumentSideContentProvider sideContentProvider,
                                        ISystemStateService systemStateService,
                                        IStatemachinePresentationFactory presentationFactory,
                                        IFittingAPISessionPropertiesHandler sessionHandler) :
        base(stringService, cyvezoDialogService, screenLayout, sideContentProvider, presentationFactory, systemStateService)
    {
        _SessionHandler = sessionHandler;
    }

    #endregion
    #region Private Methods
    private void AddInteractionContents(IObjectItemsViewModel itemsViewModel)
    {
        // A null target leaves the screen without the information panel.
        if (itemsViewModel != null)
        {
            var contentsViewModel = PresentationFactory.CreateLayoutViewModel(LayoutTypes.Information);
            contentsViewModel.Title.Text = GetString(RuntimeStrings.Title);

            contentsViewModel.Thumbnail.Content = ProgressStates.Good;

            // Wraps the layout so it can be added as a single content item.
            var content = PresentationFactory.CreateBindableContentControlViewModel(contentsViewModel, true);

            itemsViewModel.AddContent(content);
        }
    }
    #endregion
    #region implement base class functionality

    protected override async Task InitializeParametersAsync()
    {
        await base.InitializeParametersAsync();
        _ClientDataMismatchSide = Context.Parameters["ClientDataMismatchSide"].GetValueAs<EarSide>();
        _ReadSide = Context.Parameters["ReadSide"].GetValueAs<EarSide>();
    }

    protected sealed override Task AddInteractionContentsForConcernedSide(IInteractionContentPerSide interactionContentsPerSide)
    {
        if (interactionContentsPerSide != null)
        {
            var itemsViewModel = PresentationFactory.CreateObjectItemsViewModel();
            itemsViewModel.Orientation = ItemOrientation.Vertical;
            AddInteractionContents(itemsViewModel);

            // Registered under EarSide.None, so the warning is not tied to one ear.
            interactionContentsPerSide.Add(EarSide.None, itemsViewModel);
        }

        return Task.CompletedTask;
    }

    protected override Task OnContinue()
    {
        CyveZoLogger.Instance.Log($@"Workflow:: Continue from Invalid permanent pin code screen", Category.Info);
        // With no read side, no instrument status is changed at all.
        if (_ReadSide != EarSide.None)
        {
            // Each ear is checked on its own; for example, mismatch on both ears with only Left
            // read marks only Left.
            if (_ClientDataMismatchSide.ContainsSide(EarSide.Left) && _ReadSide.ContainsSide(EarSide.Left))
            {
                _SessionHandler.SetInstrumentStatus(EarSide.Left, InstrumentStatus.ClientMismatch);
            }
            if (_ClientDataMismatchSide.ContainsSide(EarSide.Right) && _ReadSide.ContainsSide(EarSide.Right))
            {
                _SessionHandler.SetInstrumentStatus(EarSide.Right, InstrumentStatus.ClientMismatch);
            }
        }
        // Removed from the context after use; the field copy still feeds Include below.
        Context.Parameters.Remove("ReadSide");
        var fittedSide = Context.Parameters["InitialFitSide"].GetValueAs<EarSide>();
        // Include is applied with the read side before the value is sent on under the same
        // "InitialFitSide" name.
        fittedSide.Include(_ReadSide);
        var actionParameters = new ParameterCollection { { "InitialFitSide", fittedSide } };
        // Raising the action carries only the InitialFitSide parameter forward.
        return Context.RaiseActionPerformed(actionParameters);
    }
    #endregion

    /// <summary>
    /// Identifier resolved through GetString for the panel title.
    /// </summary>
    private static class RuntimeStrings
    {
        public const string Title = "8922";
    }
}
