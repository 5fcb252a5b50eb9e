/*
 * Builds a navigation menu in a Prism region from header/visual pairs and scrolls an ancestor
 * ScrollViewer to the chosen visual. The constructor stores its inputs and at once adds one
 * NavigationItem to the named region for each non-null entry. Each item's action captures its own
 * visual. When an item is invoked, Navigate checks the first behavior attached to the ancestor. It
 * goes ahead only if that behavior is a ScrollViewerBehavior that is not ignoring user navigation.
 * It then finds the target's offset inside the ancestor and animates the vertical scroll over 750
 * ms.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using Microsoft.Xaml.Behaviors;
using Prism.Regions;
using CyveZo.Fuse2.Controls.Extended.WPF;
using CyveZo.Fuse2.Controls.Support;
using CyveZo.Fuse2.Patient.Behaviors;
using CyveZo.XPlatform.Common;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;

namespace CyveZo.Fuse2.Patient.Support;

public class NavigationController
{

    private readonly IRegionManager _RegionManager;
    private readonly List<NavigationControllerItem> _NavigationControls;
    private readonly Visual _ScrollViewer;
    private readonly string _RegionName;

    public NavigationController(IRegionManager regionManager, List<NavigationControllerItem> navigationTargets, Visual targetsAncesstor, string regionName)
    {
        _RegionManager = regionManager;
        _NavigationControls = navigationTargets;
        _ScrollViewer = targetsAncesstor;
        _RegionName = regionName;

        // Items are added here only once, so the region must already be usable and later changes
        // to the list are not picked up.
        BuildNavigation();
    }

    private void BuildNavigation()
    {
        if (_NavigationControls != null)
        {
            for (int i = 0; i < _NavigationControls.Count; i++)
            {
                NavigationControllerItem item = _NavigationControls[i];
                if (item != null)
                {
                    // The index is the list position counting null entries, so skipped nulls leave
                    // gaps in the numbering.
                    NavigationItem navigationComponent = new NavigationItem(i) { Header = new ObjectName(-1, item.Header) };
                    navigationComponent.NavigateAction = () => Navigate(item.Visual);
                    _RegionManager.AddToRegion(_RegionName, navigationComponent);
                }
            }
        }
    }

    private ScrollViewerBehavior GetScrollViewerBehavior()
    {
        // Only the first attached behavior is checked; if another behavior comes first, the cast
        // yields null and navigation does nothing.
        BehaviorCollection behaviors = Interaction.GetBehaviors(_ScrollViewer);
        if (behaviors.Count > 0)
            return behaviors[0] as ScrollViewerBehavior;
        else
            return null;
    }

    private void Navigate(Visual scrollTarget)
    {
        if (scrollTarget != null)
        {
            ScrollViewerBehavior scrollViewerBehavior = GetScrollViewerBehavior();
            if (scrollViewerBehavior != null)
            {
                if (scrollViewerBehavior.IsIgnoreingUserNavigate == false)
                {
                    // The target's top-left in the ancestor's coordinates, so Y is its distance
                    // from the current top of the viewport.
                    System.Windows.Point m = scrollTarget.TransformToAncestor(_ScrollViewer).Transform(new System.Windows.Point(0, 0));
                    ScrollTo(m, TimeSpan.FromMilliseconds(750));
                }
            }
        }
    }

    private void ScrollTo(System.Windows.Point relativePoint, TimeSpan timeSpan)
    {
        // Assumes the ancestor is a ScrollViewer; otherwise this is null and the next lines throw.
        ScrollViewer scrollViewer = _ScrollViewer as ScrollViewer;

        DoubleAnimation scrollAnimation = new DoubleAnimation();
        scrollAnimation.From = scrollViewer.VerticalOffset;
        // Example: target at Y = 200 with current offset 300 gives an end offset of 500.
        scrollAnimation.To = relativePoint.Y + scrollViewer.VerticalOffset;
        scrollAnimation.Duration = new Duration(timeSpan);
        scrollAnimation.DecelerationRatio = 0.8;

        Storyboard scrollStoryboard = new Storyboard();
        scrollStoryboard.Children.Add(scrollAnimation);

        Storyboard.SetTarget(scrollAnimation, scrollViewer);
        // ScrollViewer.VerticalOffset is read-only, so the animation drives this attached property
        // instead.
        Storyboard.SetTargetProperty(scrollAnimation, new PropertyPath(ExtendedScrollViewer.CurrentVerticalOffsetProperty));
        scrollStoryboard.Begin();
    }

}
