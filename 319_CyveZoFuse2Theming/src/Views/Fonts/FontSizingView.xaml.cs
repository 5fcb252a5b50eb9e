/*
 * Font sizing view that only binds an optional FontSizingViewModel as its DataContext before
 * loading its XAML.
 */
using CyveZo.Fuse2.Theming.ViewModels.Fonts;
using CyveZo.Fuse2.UICommon;
using System.Windows.Controls;

namespace CyveZo.Fuse2.Theming.Views.Fonts
{
    public partial class FontSizingView : ContentPresenter
    {
        public FontSizingView() : this(null)
        {

        }

        public FontSizingView(FontSizingViewModel viewModel)
        {
            if (viewModel != null)
            {
                DataContext = viewModel;
            }

            InitializeComponent();
        }
    }
}
