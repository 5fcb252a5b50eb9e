/*
 * Hosts the inner setup regions: the content region for property pages and DetailsView, and a
 * footer region. Its navigation hooks accept every request and mark the instance as a navigation
 * target, so Prism reuses the existing instance in InstrumentSetupWholeRegion on each NavigateTo
 * instead of creating a new view.
 */
using System;
using System.Collections.Generic;
using System.Windows.Controls;

using Prism.Regions;

using CyveZo.Fuse2.Instruments.ViewModels;
using CyveZo.Fuse3.Presentation.Interfaces;

namespace CyveZo.Fuse2.Instruments.Views
{
    public partial class InstrumentSetupMainContent : ContentPresenter, IRegionsContainer, IConfirmNavigationRequest, INavigationAware
    {
        public InstrumentSetupMainContent(InstrumentSetupMainContentViewModel viewModel)
        {
            DataContext = viewModel;
            InitializeComponent();
        }

        /// <summary>
        /// Built on first read and cached, so every read returns the same list.
        /// </summary>
        public IList<string> Regions => _Regions ??= new List<string>
        {
            "InstrumentSetupContentRegion",
            "InstrumentSetupFooterRegion"
        };

        public bool IsPopulated
        {
            get;
            set;
        }

        /// <summary>
        /// Defaults to true here, while the other views leave it false.
        /// </summary>
        public bool NotAutoPopulate
        {
            get;
            set;
        } = true;
        private IList<string>? _Regions;

        public void ConfirmNavigationRequest(NavigationContext navigationContext, Action<bool> continuationCallback)
        {
            continuationCallback?.Invoke(true);
        }

        public void OnNavigatedTo(NavigationContext navigationContext)
        {
        }

        public bool IsNavigationTarget(NavigationContext navigationContext)
        {
            return true;
        }

        public void OnNavigatedFrom(NavigationContext navigationContext)
        {
        }
    }
}
