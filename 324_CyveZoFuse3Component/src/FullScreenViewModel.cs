namespace CyveZo.Fuse3.Component;
using Interfaces;
using Presentation.Interfaces;
using Presentation;
using Dialogs.Interfaces;
using Fuse2.StringService.Interfaces;

/// <summary>
/// Defines the <see cref="FullScreenViewModel" />
/// </summary>
public class FullScreenViewModel : BaseViewModel, IFullScreenViewModel
{
    /// <summary>
    /// Gets the ScreenLayout
    /// </summary>
    public IFullScreenLayout ScreenLayout { get; }

    /// <summary>
    /// Initializes a new instance of the <see cref="FullScreenViewModel"/> class.
    /// </summary>
    /// <param name="stringServiceViewModel">The stringServiceViewModel<see cref="IStringServiceViewModel"/></param>
    /// <param name="cyvezoDialogService">The cyvezoDialogService<see cref="ICyveZoDialogService"/></param>
    /// <param name="screenLayout">The screenLayout<see cref="IFullScreenLayout"/></param>
    protected internal FullScreenViewModel(IStringServiceViewModel stringServiceViewModel, ICyveZoDialogService cyvezoDialogService, IFullScreenLayout screenLayout)
        : base(stringServiceViewModel, cyvezoDialogService)
    {
        this.ScreenLayout = screenLayout;
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="FullScreenViewModel"/> class.
    /// </summary>
    /// <param name="stringServiceManager">The stringServiceManager<see cref="IStringServiceManager"/></param>
    /// <param name="cyvezoDialogService">The cyvezoDialogService<see cref="ICyveZoDialogService"/></param>
    /// <param name="screenLayout">The screenLayout<see cref="IFullScreenLayout"/></param>
    protected internal FullScreenViewModel(IStringServiceManager stringServiceManager, ICyveZoDialogService cyvezoDialogService, IFullScreenLayout screenLayout)
        : base(stringServiceManager, cyvezoDialogService)
    {
        this.ScreenLayout = screenLayout;
    }

    /// <summary>
    /// The Dispose
    /// </summary>
    /// <param name="disposing">The disposing<see cref="bool"/></param>
    protected override void Dispose(bool disposing)
    {
        // The layout is disposed before the base class, so it is released even if the base dispose
        // throws. It is disposed whatever the value of disposing.
        ScreenLayout?.Dispose();
        base.Dispose(disposing);
    }
}
