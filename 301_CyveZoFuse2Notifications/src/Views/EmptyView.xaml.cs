using System.Collections.Generic;
using System.Windows.Controls;
using CyveZo.Fuse3.Presentation.Interfaces;
using CyveZo.Fuse2.Notifications.ViewModels;

namespace CyveZo.Fuse2.Notifications.Views
{
  /// <summary>
  /// Interaction logic for EmptyView.xaml.cs
  /// </summary>
  public partial class EmptyView : ContentPresenter, IRegionsContainer
  {
    #region Properties

    /// <summary>
    /// Indicates that the auto-population should be disabled
    /// </summary>
    public bool NotAutoPopulate { get; set; }

    /// <summary>
    /// Indicates whether the region was populated or not.
    /// </summary>
    public bool IsPopulated { get; set; }

    /// <summary>
    /// It should enumerate all the regions this view will handle.
    /// </summary>
    public IList<string> Regions { get => new List<string>() { { "JALLERIXBackgroundEmptyNavigationContentRegion" } }; }


    #endregion

    #region Constructors

    /// <summary>
    /// Initializes a new instance of the <see cref="EmptyView"/> class.
    /// </summary>
    public EmptyView() : this(null)
    {
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="EmptyView"/> class.
    /// </summary>
    /// <param name="viewModel"></param>
    public EmptyView(EmptyViewModel viewModel)
    {
      // The parameterless constructor passes null, which leaves DataContext unset so that WPF
      // inherits it from the parent element.
      if (viewModel != null)
      {
        DataContext = viewModel;
      }
      // This runs after DataContext is assigned, so the XAML loads with the view model already in
      // place.
      InitializeComponent();
    }

    #endregion
  }
}
