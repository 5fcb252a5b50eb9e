using System.Threading.Tasks;
using System.Diagnostics.CodeAnalysis;
using CyveZo.Fuse2.Connection.ViewModels.Interfaces;
using CyveZo.Fuse2.FittingFrameWorkAPI.Interfaces;
using CyveZo.Fuse2.StateMachineCore;
using CyveZo.Fuse2.StatemachinePresentation.ViewModels;
using CyveZo.Fuse2.StringService.Interfaces;
using CyveZo.Fuse3.Bindable.Interfaces;
using CyveZo.Fuse3.Dialogs.Interfaces;
using CyveZo.Fuse3.DomainSupport;
using CyveZo.Fuse3.Logging.Interfaces;
using CyveZo.XPlatform.Common;
using Prism.Events;
using CyveZo.Fuse3.FittingFrameworkAPI.Interfaces;

namespace CyveZo.Fuse2.Connection.ViewModels;

/// <summary>
/// View Model class to handle ui on gain adjustment properties.
/// </summary>
public class GainAdjustmentPropertiesViewModel : GainAdjustmentPropertiesBaseViewModel, IGainAdjustmentPropertiesViewModel
{
    private static class RuntimeStrings
    {
        public const string GainAdjustmentProperties = "10663";
        public const string Title = "9536";
    }

    private readonly ICyveZoLogger _Logger;

    /// <summary>
    /// Initializes a new instance of the <see cref="GainAdjustmentPropertiesViewModel"/> class.
    /// </summary>
    /// <param name="stringService">Service that handles string service function.</param>
    /// <param name="eventAggregator">The Prism EventAggregator.</param>
    /// <param name="sideContentProvider">The side content provider.</param>
    /// <param name="physicalPropertiesHandler">API Handler for physical properties.</param>
    /// <param name="bindableFactory">The bindable factory.</param>
    /// <param name="logger">The cyveZo logger.</param>
    [SuppressMessage("Style", "IDE0060:Remove unused parameter", Justification = "Needed for further development.")]
    public GainAdjustmentPropertiesViewModel(
        IStringServiceManager stringService,
        ICyveZoDialogService cyvezoDialogService,
        IStateMachineScreenLayout screenLayout,
        IEventAggregator eventAggregator,
        IAudiogramChartAndInstrumentContentProvider sideContentProvider,
        IFittingAPIPhysicalPropertiesHandler physicalPropertiesHandler,
        IStatemachinePresentationFactory presentationFactory,
        IBindableFactory bindableFactory,
        ICyveZoLogger logger)
        : base(stringService, cyvezoDialogService, screenLayout, eventAggregator, sideContentProvider, physicalPropertiesHandler, presentationFactory, bindableFactory)
    {
        _Logger = logger;
    }

    /// <summary>
    /// Sets the concerned side as per requirement.
    /// </summary>
    protected override void SetConcernedSide()
    {
        // The side comes from a context parameter, so this screen is only valid where a previous
        // state supplied it.
        ConcernedSide = Context.Parameters["GainAdjustmentPropertiesSide"]
            .GetValueAs<EarSide>();
    }

    /// <summary>
    /// Override to provide a module specific locString id. Used for back link text.
    /// </summary>
    /// <returns>The overridden header title id or the built in header title id if this method has not been overridden.</returns>
    protected override ObjectName GetHeaderTitle()
    {
        return GetString(RuntimeStrings.GainAdjustmentProperties);
    }

    /// <summary>
    /// Context method for going back.
    /// </summary>
    /// <returns>Task.</returns>
    protected override async Task OnExit()
    {
        // Back click.
        await Context.RaiseActionPerformed(new ParameterCollection { { "Back", true } });
        await base.OnExit();
    }

    /// <summary>
    /// Context method for moving foward.
    /// </summary>
    /// <returns>Task.</returns>
    protected override async Task OnContinue()
    {
        var parameters = new ParameterCollection();

        // Right is processed before left; each selected side is applied and stored under its own
        // parameter name, and a side not in the concerned side gets no entry.
        if (ConcernedSide.ContainsSide(EarSide.Right))
        {
            await ProcessGainAdjustmentPropertiesForSide(EarSide.Right, parameters, "RightGainAdjustmentProperties");
        }

        if (ConcernedSide.ContainsSide(EarSide.Left))
        {
            await ProcessGainAdjustmentPropertiesForSide(EarSide.Left, parameters, "LeftGainAdjustmentProperties");
        }

        await Context.RaiseActionPerformed(parameters);
    }

    private async Task ProcessGainAdjustmentPropertiesForSide(EarSide side, ParameterCollection parameters, string parameterName)
    {
        var gainAdjustmentProperties = GetGainAdjustmentProperties(side);
        // Properties are applied to the instrument before being handed on, so the next state
        // receives values already set.
        await ApplySelectedGainAdjustmentPropertiesForSide(side, gainAdjustmentProperties, false);
        parameters.Add(parameterName, gainAdjustmentProperties);
    }
}
