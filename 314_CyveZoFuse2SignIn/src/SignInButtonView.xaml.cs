/*
 * Menu-bar button view whose instance Prism keeps in its region, and which records the string form
 * of the element that receives the first left mouse press.
 */
using System.Windows.Controls;
using System.Windows.Input;
using Prism.Regions;
using CyveZo.Fuse2.Controls.Support;
using CyveZo.Fuse2.SignIn.ViewModels;

namespace CyveZo.Fuse2.SignIn
{
    [ViewSortHint("2")]
    public partial class SignInButtonView : ContentControl, IRegionMemberLifetime
    {
        public SignInButtonView()
        {
        }

        public SignInButtonView(SignInButtonViewModel viewModel)
        {
            DataContext = viewModel;
            InitializeComponent();
        }

        /// <summary>
        /// Returning true tells the Prism region to keep this view instance when it is deactivated
        /// rather than remove it.
        /// </summary>
        public bool KeepAlive => true;

        private void OnPreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs args)
        {
            NavigationItem.FirstClickNavigationID = sender.ToString();
        }
    }
}
