using CyveZo.Fuse2.Sandbox.ViewModels.Components;

namespace CyveZo.Fuse2.Sandbox.Views.Components
{
  /// <summary>
  /// The view SandboxModule names for the ComponentsDemoViewModel.
  /// </summary>
  public partial class ComponentsDemoView
  {
    public ComponentsDemoView(ComponentsDemoViewModel viewModel)
    {
      DataContext = viewModel;
      InitializeComponent();
    }
  }
}
