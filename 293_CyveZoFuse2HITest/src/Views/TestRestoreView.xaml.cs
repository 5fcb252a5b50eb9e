/*
 * Hosts the restore screen, with the view model injected as its data context.
 */
using System.Windows;
using System.Windows.Controls;
using Prism.Regions;
using CyveZo.Fuse2.HITest.ViewModels.Interfaces;

namespace CyveZo.Fuse2.HITest.Views
{
    /// <summary>
    /// Interaction logic for TestRestoreView.xaml
    /// </summary>
    public partial class TestRestoreView : ContentPresenter, IRegionMemberLifetime
    {
        /// <summary>
        /// False, so the region discards this view when it is navigated away from.
        /// </summary>
        public bool KeepAlive => false;

        public TestRestoreView(ITestRestoreViewModel viewModel)
        {
            DataContext = viewModel;

            InitializeComponent();
        }
    }
}
