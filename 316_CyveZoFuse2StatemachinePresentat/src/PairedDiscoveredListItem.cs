/*
 * Presents a discovered left/right device pair as one list entry with a link toggle and an
 * assign-both command. Initialize hooks each side's push-selection interception to
 * IsPushSelectIntercepted. While the pair is linked, that handler assigns both items to their
 * default sides. Dispose removes the hooks. AssignBothCommand is enabled only while
 * NoEarsIsConnected is true and is re-queried whenever that property changes.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using CyveZo.Fuse2.FittingFrameWorkAPI.Interfaces;
using CyveZo.Fuse2.StringService.Interfaces;
using CyveZo.Fuse3.Bindable;
using CyveZo.Fuse3.Component.Interfaces;
using CyveZo.Fuse3.DomainSupport.Interfaces;
using CyveZo.Fuse3.Logging.Interfaces;
using CyveZo.Fuse3.Presentation.Commands;
using CyveZo.Fuse3.Theme;
using CyveZo.XPlatform.Common;
using CyveZo.XPlatform.Logging.Interfaces;
using CyveZo.Fuse3.Automation.Connection;
using static CyveZo.Fuse2.StatemachinePresentation.ViewModels.DiscoveredListItem;


namespace CyveZo.Fuse2.StatemachinePresentation.ViewModels;

public class PairedDiscoveredListItem : DiscoveredListItem
{
    #region Private Fields
    private bool _IsLinked = true;
    private DiscoveredItem _LeftItem;
    private DiscoveredItem _RightItem;
    private bool _NoEarsIsConnected;

    #endregion

    public ICommand LinkToggleCommand { get; }
    public ICommand AssignBothCommand { get; }
    public bool IsLinked
    {
        get => _IsLinked;
        set => SetProperty(ref _IsLinked, value);
    }
    public DiscoveredItem LeftItem
    {
        get => _LeftItem;
        set => SetProperty(ref _LeftItem, value);
    }
    public DiscoveredItem RightItem
    {
        get => _RightItem;
        set => SetProperty(ref _RightItem, value);
    }

    public bool NoEarsIsConnected
    {
        get => _NoEarsIsConnected;
        set => SetProperty(ref _NoEarsIsConnected, value);
    }

    /// <summary>
    /// Either side supporting push-to-select is enough. A missing side counts as not supported.
    /// </summary>
    public bool IsPushToSelectSupported => (RightItem?.IsPushToSelectSupported ?? false) || (LeftItem?.IsPushToSelectSupported ?? false);

    public PairedDiscoveredListItem(IStringServiceManager stringService) : base(stringService)
    {
        LinkToggleCommand = new AnalyticsDelegateCommand(
            OnToggleLink,
            WirelessAutomationIds.ToggleAction);

        AssignBothCommand = new AnalyticsDelegateCommand(
            OnAssignBoth,
            CanAssignBoth,
            WirelessAutomationIds.AssignBothAction,
            Category.UserInteraction,
            null,
            null).ObservesProperty(() => NoEarsIsConnected);

        AddStrings(typeof(RuntimeStrings));
    }

    /// <summary>
    /// Returns only the sides that are set, left first, or an empty list if neither is set.
    /// </summary>
    public IEnumerable<DiscoveredItem> GetItems()
    {
        var items = new List<DiscoveredItem>();

        if (LeftItem is not null)
            items.Add(LeftItem);
        if (RightItem is not null)
            items.Add(RightItem);

        return items;
    }

    /// <summary>
    /// Hooks only the items present when it runs, so LeftItem and RightItem must be set beforehand.
    /// </summary>
    public override void Initialize()
    {
        if (LeftItem is not null)
            LeftItem.IsPushSelectionIntercepted = IsPushSelectIntercepted;
        if (RightItem is not null)
            RightItem.IsPushSelectionIntercepted = IsPushSelectIntercepted;
    }

    protected override void Dispose(bool disposing)
    {
        base.Dispose(disposing);

        if (disposing)
        {
            if (LeftItem is not null)
                LeftItem.IsPushSelectionIntercepted = null;

            if (RightItem is not null)
                RightItem.IsPushSelectionIntercepted = null;
        }
    }

    /// <summary>
    /// Dereferences both items, so both must be set. Side options become visible only while the
    /// pair is unlinked.
    /// </summary>
    private void OnToggleLink()
    {
        LeftItem.SideOptions.IsVisible = RightItem.SideOptions.IsVisible = !IsLinked;
    }
    private void OnAssignBoth()
    {
        GetItems().ToList().ForEach(item =>
        {
            item.AssignToDefaultSide();
        });
    }

    private bool CanAssignBoth()
    {
        return NoEarsIsConnected;
    }

    /// <summary>
    /// Returns IsLinked so the caller knows whether the push was handled here by assigning both
    /// sides.
    /// </summary>
    private bool IsPushSelectIntercepted()
    {
        if (IsLinked)
            OnAssignBoth();

        return IsLinked;
    }

    #region strings

    private static class RuntimeStrings
    {
        public const string LinkToolTip = "8966";
        public const string UnlinkTooltip = "8965";
        public const string AssignBoth = "10891";
    }
    #endregion
}
