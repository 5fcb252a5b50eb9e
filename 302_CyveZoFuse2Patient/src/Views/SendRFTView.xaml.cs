using Prism.Regions;
using CyveZo.Fuse2.Patient.ViewModels.TimeLine;

namespace CyveZo.Fuse2.Patient.Views;

/// <summary>
/// Interaction logic for SendRFTView.xaml
/// </summary>
public partial class SendRFTView : IRegionMemberLifetime
{

    /// <summary>
    /// Gets If should be kept alive.
    /// </summary>
    public bool KeepAlive => false;

    /// <summary>
    /// The parameterless constructor leaves DataContext null, so the view shows with no data.
    /// </summary>
    public SendRFTView() : this(null) { }

    /// <summary>
    /// Initializes a new instance of <see cref="SendRFTView" />
    /// </summary>
    public SendRFTView(SendRFTViewModel viewModel)
    {
        // The view model is set as DataContext before InitializeComponent runs.
        DataContext = viewModel;

        InitializeComponent();
    }
}
