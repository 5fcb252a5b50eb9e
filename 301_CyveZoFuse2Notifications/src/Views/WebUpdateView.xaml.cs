using System.Windows.Controls;
using Prism.Regions;

using CyveZo.Fuse2.Notifications.ViewModels;

namespace CyveZo.Fuse2.Notifications.Views
{
  /// <summary>
  /// Interaction logic for WebUpdateView.xaml.cs
  /// </summary>
  public partial class WebUpdateView : ContentPresenter, IRegionMemberLifetime
  {
    #region Properties

    /// <summary>
    /// This will force the view to be discarded every time.
    /// </summary>
    public bool KeepAlive => false;

    #endregion

    #region Constructors

    /// <summary>
    /// Initializes a new instance of the <see cref="WebUpdateView"/> class.
    /// </summary>
    public WebUpdateView() : this(null)
    {
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="WebUpdateView"/> class.
    /// </summary>
    /// <param name="viewModel"></param>
    public WebUpdateView(WebUpdateViewModel viewModel)
    {
      // KeepAlive is false, so Prism drops this view on navigating away, and this constructor runs
      // again for every display.
      if (viewModel != null)
      {
        DataContext = viewModel;
      }
      // This runs after DataContext is set, as in EmptyView.
      InitializeComponent();
    }

    #endregion
  }
}
