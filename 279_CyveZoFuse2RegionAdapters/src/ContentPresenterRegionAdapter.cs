using System.Collections.Specialized;
using System.Linq;
using System.Windows.Controls;
using CyveZo.Fuse2.Controls.Support;
using Prism.Regions;

namespace CyveZo.Fuse2.RegionAdapters;

/// <summary>
/// Adapter that sets the content of a <see cref="ContentPresenter"/> to the active view of the <see cref="IRegion"/>.
/// </summary>
public class ContentPresenterRegionAdapter : RegionAdapterBase<ContentPresenter>
{
    /// <summary>
    /// Initializes a new instance of <see cref="ContentPresenterRegionAdapter"/>.
    /// </summary>
    /// <param name="regionBehaviorFactory">The factory used to create the region behaviors to attach to the created regions.</param>
    public ContentPresenterRegionAdapter(IRegionBehaviorFactory regionBehaviorFactory) : base(regionBehaviorFactory)
    {
    }

    /// <summary>
    /// Shows the active view of the region in the presenter and activates the first view added
    /// while none is active.
    /// </summary>
    protected override void Adapt(IRegion region, ContentPresenter regionTarget)
    {
        // Only additions to the active views change the content; a deactivation leaves the last
        // content shown.
        region.ActiveViews.CollectionChanged += delegate(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.Action == NotifyCollectionChangedAction.Add)
            {
                if (region.ActiveViews.Any())
                {
                    // The region is single-active, so the first active view is the only one.
                    regionTarget.Content = region.ActiveViews.FirstOrDefault();
                }
            }
        };

        // Activating only when nothing is active means later views stay inactive until activated
        // elsewhere.
        region.Views.CollectionChanged += delegate(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.Action == NotifyCollectionChangedAction.Add)
            {
                if (!region.ActiveViews.Any())
                {
                    // Only the first of several views added in one change is activated.
                    region.Activate(e.NewItems[0]);
                }
            }
        };
    }

    protected override IRegion CreateRegion()
    {
        // A single-active region keeps at most one view active at a time.
        return new SingleActiveRegion();
    }
}
