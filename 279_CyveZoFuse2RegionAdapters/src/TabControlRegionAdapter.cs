using System;
using System.Windows.Controls;
using System.Windows.Data;
using Prism.Regions;

namespace CyveZo.Fuse2.RegionAdapters;

/// <summary>
/// Adapter that moves the items of a <see cref="TabControl"/> into the <see cref="IRegion"/> and shows the region's views as its items.
/// </summary>
public class TabControlRegionAdapter : RegionAdapterBase<TabControl>
{
    private IRegionBehaviorFactory _Factory;

    /// <summary>
    /// Initializes a new instance of <see cref="TabControlRegionAdapter"/>.
    /// </summary>
    /// <param name="regionBehaviorFactory">The factory used to create the region behaviors to attach to the created regions.</param>
    public TabControlRegionAdapter(IRegionBehaviorFactory regionBehaviorFactory) : base(regionBehaviorFactory)
    {
        _Factory = regionBehaviorFactory;
    }

    /// <summary>
    /// Moves items declared on the TabControl into the region, then shows the region's views as the
    /// tab items.
    /// </summary>
    protected override void Adapt(IRegion region, TabControl regionTarget)
    {
        if (region is null)
            throw new ArgumentNullException("region");
        if (regionTarget is null)
            throw new ArgumentNullException("regionTarget");
        bool hasItemsSource = regionTarget.ItemsSource != null;
        // A binding counts too, since it would set ItemsSource later and take over the tab items.
        hasItemsSource |= BindingOperations.GetBinding(regionTarget, ItemsControl.ItemsSourceProperty) != null;
        if (hasItemsSource)
            throw new InvalidOperationException("Itemsource should not be set when TabControl is marked as a region");

        if (regionTarget.Items.Count > 0)
        {
            foreach (object item in regionTarget.Items)
            {
                region.Add(item);
            }
            // Items must be cleared before ItemsSource is set, because WPF does not allow both at
            // once.
            regionTarget.Items.Clear();
        }
        regionTarget.ItemsSource = region.Views;
    }

    protected override IRegion CreateRegion()
    {
        // All views stay active, so every tab is a live view rather than only the selected one.
        return new AllActiveRegion();
    }
}
