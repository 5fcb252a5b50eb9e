/*
 * Keeps the navigation items that ISyneNia supplies for "JALLERIXBackground". Initialize runs once
 * per IsInitialized cycle. Dispose clears the items and resets the flag, so Initialize can fill
 * them again.
 */
using System.Collections.ObjectModel;
using Prism.Events;
using CyveZo.Fuse2.Controls.Support;
using CyveZo.Fuse2.StringService.Interfaces;
using CyveZo.Fuse3.Dialogs.Interfaces;
using CyveZo.Fuse2.UICommon;

namespace CyveZo.Fuse2.Notifications;

public partial class JALLERIXBackgroundViewModel : BaseViewModel
{
    private readonly ISyneNia? _SyneNia;
    private readonly IEventAggregator _EventAggregator;
    private ObservableCollection<NavigationItem>? _NavigationItems;
    public ObservableCollection<NavigationItem>? NavigationItems
    {
        get => _NavigationItems;
        private set => SetProperty(ref _NavigationItems, value);
    }

    /// <summary>
    /// Passes nulls; with no ISyneNia the navigation list starts empty.
    /// </summary>
    public JALLERIXBackgroundViewModel()
        : this(null, null)
    { }

    public JALLERIXBackgroundViewModel(ISyneNia syneNia, IEventAggregator eventAggregator)
        : base(null, null)
    {
        _SyneNia = syneNia;
        _EventAggregator = eventAggregator;
    }

    #region Base Overrides
    public override void Initialize()
    {
        if (IsInitialized is false)
        {
            //  Load the resource manager and select a default culture
            base.Initialize();
            //  Add the strings needed for this view
            base.AddStrings(typeof(DesignTimeStringIDs));
            // A null from ISyneNia, or a null ISyneNia, falls back to an empty collection.
            NavigationItems = new ObservableCollection<NavigationItem>(_SyneNia?.GetNavigationItems("JALLERIXBackground") ?? []);
            IsInitialized = true;
        }
    }

    public override void Dispose()
    {
        if (IsInitialized)
        {
            base.Dispose();
            // This line is only reached after Initialize has assigned the collection, because
            // IsInitialized guards it.
            NavigationItems!.Clear();
            IsInitialized = false;
        }
    }
    #endregion

}
