/*
 * Backs the sandbox view: Initialize subscribes to ShowDialogViewEvent and loads the "Sandbox"
 * navigation items from ISyneNia, and Dispose reverses both. One dialog is shown at a time: an
 * incoming dialog view model gets a close command, becomes DialogViewModel and is initialized, and
 * that command disposes it and clears the property. IsInitialized guards Initialize and Dispose,
 * so a second call in the same state does nothing.
 */
using System.Collections.ObjectModel;
using CyveZo.Fuse2.Controls.Support;
using CyveZo.Fuse2.Sandbox.Common;
using CyveZo.Fuse2.Sandbox.ViewModels.Dialogs;
using CyveZo.Fuse2.StringService.Interfaces;
using CyveZo.Fuse2.UICommon;
using CyveZo.Fuse3.Dialogs.Interfaces;
using Prism.Commands;
using Prism.Events;

namespace CyveZo.Fuse2.Sandbox.ViewModels;

public partial class SandboxViewModel : BaseViewModel
{
    #region Fields

    /// <summary>
    /// Null when built through the design-time constructor, so it is only used through
    /// null-conditional access.
    /// </summary>
    private readonly ISyneNia? _SyneNia;
    private readonly IEventAggregator _EventAggregator;

    // This collection that holds the navigation items
    private ObservableCollection<NavigationItem> _NavigationItems;
    private DialogViewModel? _DialogViewModel;


    #endregion
    #region Properties

    public ObservableCollection<NavigationItem> NavigationItems
    {
        get => _NavigationItems;
        private set => SetProperty(ref _NavigationItems, value);
    }

    public DialogViewModel? DialogViewModel
    {
        get => _DialogViewModel;
        set => SetProperty(ref _DialogViewModel, value);
    }

    #endregion

    #region Constructor
    // Design-time constructor
    public SandboxViewModel()
        : this(null, null)
    {

    }

    public SandboxViewModel(ISyneNia? syneNia, IEventAggregator eventAggregator)
        : base(null, null)
    {
        _SyneNia = syneNia;
        _EventAggregator = eventAggregator;
    }



    #endregion Constructor

    #region Methods

    public override void Initialize()
    {
        if (!IsInitialized)
        {
            base.Initialize();

            // Add the ID for the design-time constructor
            AddStrings(typeof(DesignTimeStringIDs));

            // A null aggregator (design time) skips the subscription, and the matching unsubscribe
            // in Dispose is skipped too.
            _EventAggregator?.GetEvent<ShowDialogViewEvent>().Subscribe(ShowDialogViewEvent);

            // Fetch here the items to show in the navigation
            NavigationItems = new ObservableCollection<NavigationItem>(_SyneNia?.GetNavigationItems("Sandbox"));

            IsInitialized = true;
        }
    }

    public override void Dispose()
    {
        if (IsInitialized)
        {
            base.Dispose();

            _EventAggregator?.GetEvent<ShowDialogViewEvent>().Unsubscribe(ShowDialogViewEvent);

            NavigationItems.Clear();

            IsInitialized = false;
        }
    }

    /// <summary>
    /// The result argument is ignored, so any button result closes the dialog the same way.
    /// </summary>
    private void CloseDialog(MessageBoxResults? messageBoxResult)
    {
        if (DialogViewModel is not null)
        { 
            DialogViewModel.Dispose();
            // Clearing the property lets ShowDialogViewEvent accept the next dialog.
            DialogViewModel = null;
        }
    }

    private void ShowDialogViewEvent(DialogViewModel viewModel)
    {
        // Events arriving while a dialog is open are dropped, not queued, and null view models are
        // ignored.
        if (DialogViewModel is null && viewModel is not null)
        {
            viewModel.AddCommand(new DelegateCommand<MessageBoxResults?>(CloseDialog));

            DialogViewModel = viewModel;
            DialogViewModel.Initialize();
        }
    }
    #endregion

    /// <summary>
    /// The sandbox shows no strings of its own.
    /// </summary>
    internal static class DesignTimeStringIDs
    {
    }
}
