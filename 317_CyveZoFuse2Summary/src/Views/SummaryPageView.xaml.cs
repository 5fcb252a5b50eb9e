/*
 * Remembers which navigation item the summary page was showing and how far it was scrolled. When
 * navigated away from, it records the selected item's target and the vertical offset of the first
 * ScrollViewer in the matching active view of SummaryMainContent. It then deactivates the current
 * view in SummaryContent. When navigated to again, it requests navigation to that target and
 * restores the offset once the view raises Loaded. A default ViewInfo means nothing was captured,
 * so nothing is restored.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using Prism.Regions;
using CyveZo.Fuse2.Controls.Support;
using CyveZo.Fuse2.Summary.ViewModels;
using CyveZo.Fuse2.UICommon;
using System.Windows.Input;
using CyveZo.Fuse3.Presentation.Interfaces;
using CyveZo.Fuse2.Controls.Chart;

namespace CyveZo.Fuse2.Summary.Views
{
    public partial class SummaryPageView : IRegionsContainer, INavigationAware
    {
        /// <summary>
        /// Used for region lookup, deactivation and navigation requests in the helpers below.
        /// </summary>
        private readonly IRegionManager _RegionManager;

        public SummaryPageView() 
            : this(viewModel:null, regionManager:null)
        {
        }

        public SummaryPageView(
            SummaryPageViewModel viewModel,
            IRegionManager regionManager)
        {
            DataContext = viewModel;
            _RegionManager = regionManager;

            InitializeComponent();
        }
        
        public bool NotAutoPopulate { get; set; }
        public bool IsPopulated { get; set; }

        /// <summary>
        /// A new list is built on each read.
        /// </summary>
        public IList<string> Regions => new List<string> { "SummaryMainContent" };
        public bool IsNavigationTarget(NavigationContext navigationContext) => true;

        public void OnNavigatedFrom(NavigationContext navigationContext)
        {
            // Captured first, while the selected view is still active and its scroll position can
            // be read.
            _LastViewInfo = GetCurrentViewInfo();

            RemoveCurrentView("SummaryContent");
        }

        public void OnNavigatedTo(NavigationContext navigationContext)
        {
            ApplyViewInfo(_LastViewInfo);
        }


        /// <summary>
        /// Pairs a target, compared against view type names, with a vertical offset; the default
        /// value (null target, offset 0) stands for nothing recorded.
        /// </summary>
        struct ViewInfo
        {
            public string Target;
            public double VerticalScrollOffset;
            public ViewInfo(string target, double verticalScrollOffset)
            {
                Target = target;
                VerticalScrollOffset = verticalScrollOffset;
            }
        }
        /// <summary>
        /// Starts as the default value, so the first OnNavigatedTo restores nothing.
        /// </summary>
        ViewInfo _LastViewInfo;

        void RemoveCurrentView(string regionName)
        {
            _RegionManager.DeactivateCurrentViewInRegion(regionName);
        }

        void Navigate(string target)
        {
            Mouse.SetCursor(Cursors.Wait);
            // The target becomes a relative Uri that Prism resolves to a view for the
            // SummaryMainContent region.
            _RegionManager.RequestNavigate("SummaryMainContent", new Uri(target, UriKind.Relative));
        }



        /// <summary>
        /// Returns the default unless DataContext is a SummaryPageViewModel whose selected
        /// navigation item matches an active view in SummaryMainContent.
        /// </summary>
        ViewInfo GetCurrentViewInfo()
        {
            ViewInfo result = new ViewInfo();
            if (DataContext is SummaryPageViewModel viewModel)
            {
                var selection = viewModel?.NavigationItems.FirstOrDefault(n => n.IsSelected);
                if (selection != null)
                {
                    if (_RegionManager.Regions.ContainsRegionWithName("SummaryMainContent"))
                    {
                        var sumaryMainContentRegion = _RegionManager.Regions["SummaryMainContent"];
                        if (sumaryMainContentRegion != null)
                        {
                            // Matches by type name, ignoring case; a target of "summaryreportview"
                            // matches a view of type SummaryReportView.
                            var view = sumaryMainContentRegion.ActiveViews.FirstOrDefault(v => v.GetType().Name.Equals(selection.Target, StringComparison.OrdinalIgnoreCase)) as FrameworkElement;
                            if (view != null)
                            {
                                var scroller = VisualTreeHelpers.FindChild<System.Windows.Controls.ScrollViewer>(view);
                                // A view without a ScrollViewer records offset 0.
                                double verticalScrollOffset = scroller?.VerticalOffset ?? 0;
                                result = new ViewInfo(selection.Target, verticalScrollOffset);
                            }
                        }
                    }
                }
            }
            return result;
        }

        void ApplyViewInfo(ViewInfo viewInfo) 
        {
            // ValueType.Equals compares both fields; captured info always has a non-null Target,
            // so it differs from the default even when the offset is 0.
            if (!viewInfo.Equals(new ViewInfo()))
            {
                var target = viewInfo.Target;
                // The view is looked up after the navigation request, among the region's active
                // views.
                Navigate(target);

                // Find selected view and scroll to correct vertical position after content is loaded
                if (_RegionManager.Regions.ContainsRegionWithName("SummaryMainContent"))
                {
                    var sumaryMainContentRegion = _RegionManager.Regions["SummaryMainContent"];
                    if (sumaryMainContentRegion != null)
                    {
                        var selectedView = sumaryMainContentRegion.ActiveViews.FirstOrDefault(v => v.GetType().Name.Equals(target, StringComparison.OrdinalIgnoreCase)) as FrameworkElement;
                        double verticalScrollOffset = viewInfo.VerticalScrollOffset;
                        // Declared as null first so the lambda can refer to itself and
                        // unsubscribe, which limits the scroll restore to the first Loaded.
                        RoutedEventHandler onLoaded = null;
                        onLoaded = (s, e) =>
                        {
                            selectedView.Loaded -= onLoaded;
                            var scroller = VisualTreeHelpers.FindChild<System.Windows.Controls.ScrollViewer>(selectedView);
                            scroller?.ScrollToVerticalOffset(verticalScrollOffset);
                        };
                        // Waiting for Loaded defers the scroll until the view's visual tree,
                        // including its ScrollViewer, has been built.
                        selectedView.Loaded += onLoaded;
                    }
                }
            }
        }
    }
}
