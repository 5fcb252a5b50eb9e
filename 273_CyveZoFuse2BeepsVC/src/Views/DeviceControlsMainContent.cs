/*
 * Container view that hosts the content and footer regions and takes part in Prism navigation. It
 * accepts every request to navigate away and reports itself as a navigation target for any
 * context, so Prism reuses the existing instance instead of creating a new one.
 */
using System;
using System.Collections.Generic;
using CyveZo.Fuse2.BeepsVC.ViewModels;
using CyveZo.Fuse3.Presentation.Interfaces;
using System.Windows.Controls;
using Prism.Regions;


namespace CyveZo.Fuse2.BeepsVC.Views
{
    public partial class DeviceControlsMainContent : ContentPresenter, IRegionsContainer, IConfirmNavigationRequest
    {
        private IList<string> _Regions;
        /// <summary>
        /// The list is created on first access and the same instance is returned afterwards.
        /// </summary>
        public IList<string> Regions => _Regions ??= new List<string>
        {
            "DeviceControlsContentRegion",
            "DeviceControlsFooterRegion"
        };

        public bool NotAutoPopulate { get; set; }
        public bool IsPopulated { get; set; }

        public DeviceControlsMainContent(DeviceControlsMainContentViewModel viewModel)
        {
            DataContext = viewModel;
            InitializeComponent();
        }

        public void ConfirmNavigationRequest(NavigationContext navigationContext,
            Action<bool> continuationCallback)
        {
            // Passing true lets the pending navigation proceed; a null callback is skipped.
            if (continuationCallback is not null)
                continuationCallback(true);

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
