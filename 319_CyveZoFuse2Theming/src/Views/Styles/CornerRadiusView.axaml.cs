using System.Windows.Controls;
using CyveZo.Fuse2.Theming.ViewModels.Styles;

namespace CyveZo.Fuse2.Theming.Views.Styles;

public partial class CornerRadiusView : ContentPresenter
{
    #region Construction

    /// <summary>
    /// Initializes a new instance of the <see cref="CornerRadiusView"/> class.
    /// </summary>
    public CornerRadiusView()
        : this(null)
    {
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="CornerRadiusView"/> class.
    /// </summary>
    /// <param name="viewModel">The view model.</param>
    public CornerRadiusView(CornerRadiusViewModel viewModel)
    {
        // The parameterless constructor passes null, which leaves DataContext unset here so it is
        // inherited from the parent element.
        if (viewModel != null)
        {
            DataContext = viewModel;
        }

        InitializeComponent();
    }

    #endregion
}
