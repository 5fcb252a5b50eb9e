using CyveZo.Fuse2.Sandbox.ViewModels.Panels;

namespace CyveZo.Fuse2.Sandbox.Views.Panels
{
  /// <summary>
  /// The view SandboxModule names for the MaterialGridLiveDemoViewModel.
  /// </summary>
  public partial class MaterialGridLiveDemoView
  {
    public MaterialGridLiveDemoView(MaterialGridLiveDemoViewModel viewModel)
    {
      DataContext = viewModel;
      InitializeComponent();
    }
  }
}
