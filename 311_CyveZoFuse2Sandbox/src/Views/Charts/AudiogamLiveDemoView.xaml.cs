using CyveZo.Fuse2.Sandbox.ViewModels.Charts;

namespace CyveZo.Fuse2.Sandbox.Views.Charts
{
  /// <summary>
  /// The view SandboxModule names for the AudiogamLiveDemoViewModel.
  /// </summary>
  public partial class AudiogamLiveDemoView
  {
    public AudiogamLiveDemoView(AudiogamLiveDemoViewModel viewModel)
    {
      DataContext = viewModel;
      InitializeComponent();
    }
  }
}
