/*
 * Hosts the FittingContent and FittingFooterContent regions under the fitting page and takes part
 * in Prism navigation. It never blocks leaving. Because IsNavigationTarget returns true, a
 * navigation to this view reuses the existing instance instead of creating another.
 */
using System;
using System.Collections.Generic;
using System.Windows.Controls;
using CyveZo.Fuse2.Fitting.ViewModels;
using CyveZo.Fuse2.UICommon;
using CyveZo.Fuse3.Presentation.Interfaces;
using Prism.Regions;

namespace CyveZo.Fuse2.Fitting.Views
{
    /// <summary>
    /// Interaction logic for FittingPageMainContent.xaml
    /// </summary>
    public partial class FittingPageMainContent : ContentPresenter, IRegionsContainer, IConfirmNavigationRequest
    {
        private IList<string> _Regions;
        public IList<string> Regions
        {
            get
            {
                // FittingFooterContent is listed even though the module registers a view there
                // only when a configuration flag is on, so it can stay empty.
                return _Regions ??= new List<string> { "FittingContent", "FittingFooterContent" };
            }
        }

        public bool NotAutoPopulate { get; set; }

        public bool IsPopulated { get; set; }

        /// <inheritdoc/>
        public FittingPageMainContent(FittingPageMainContentViewModel viewModel)
        {
            DataContext = viewModel;

            InitializeComponent();
        }

        /// <inheritdoc/>
        public void ConfirmNavigationRequest(NavigationContext navigationContext, Action<bool> continuationCallback)
        {
            // Approval is immediate and unconditional, and a null callback is tolerated.
            continuationCallback?.Invoke(true);
        }

        /// <inheritdoc/>
        public void OnNavigatedTo(NavigationContext navigationContext)
        {
        }

        /// <inheritdoc/>
        public bool IsNavigationTarget(NavigationContext navigationContext)
        {
            return true;
        }

        /// <inheritdoc/>
        public void OnNavigatedFrom(NavigationContext navigationContext)
        {
        }
    }
}
