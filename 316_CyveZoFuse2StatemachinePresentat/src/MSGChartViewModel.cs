/*
 * Gain chart view model whose y axis runs from -10 to 90 after initialization.
 */
using System;
using System.Threading.Tasks;
using CyveZo.Fuse2.StringService.Interfaces;
using CyveZo.Fuse2.UICommon;

namespace CyveZo.Fuse2.StatemachinePresentation.ViewModels;

public sealed class MSGChartViewModel : GainChartViewModel, IMSGChartViewModel
{
    /// <summary>
    /// Passes null as the string service to the other constructor.
    /// </summary>
    public MSGChartViewModel()
        : this(null)
    {
    }

    public MSGChartViewModel(IStringServiceManager stringServiceManager)
        : base(stringServiceManager)
    {
    }

    public override async Task InitializeAsync()
    {
        await base.InitializeAsync();
        // Set after the base initialization has finished so these bounds are applied last.
        MinimumYAxis = -10;
        MaximumYAxis = 90;
    }

    public override void Dispose()
    {
        base.Dispose();
        // Stops the finalizer from running for an object already disposed.
        GC.SuppressFinalize(this);
    }
}
