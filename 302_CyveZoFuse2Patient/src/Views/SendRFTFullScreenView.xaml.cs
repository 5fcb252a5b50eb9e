using Prism.Regions;
using CyveZo.Fuse2.Patient.ViewModels.TimeLine;

namespace CyveZo.Fuse2.Patient.Views;

/// <summary>
///     SendRFTFullScreenView interaction logic
/// </summary>
public partial class SendRFTFullScreenView : IRegionMemberLifetime
{

    /// <summary>
    /// Gets If should be kept alive.
    /// </summary>
    public bool KeepAlive => false;

    public SendRFTFullScreenView() : this(null) { }

    /// <summary>
    /// Initializes a new instance of <see cref="SendRFTFullScreenView" />
    /// </summary>
    public SendRFTFullScreenView(SendRFTViewModel viewModel)
    {
        // Full-screen mode is set before DataContext and the XAML load, so bindings read it from
        // the start.
        if (viewModel != null)
            viewModel.IsFullScreen = true;
        DataContext = viewModel;

        InitializeComponent();
    }
}
