using Prism.Commands;
using Prism.Events;
using Prism.Regions;
using CyveZo.Fuse2.ExpressFit.ViewModels.Interfaces;
using CyveZo.Fuse2.Controls.Support;
using CyveZo.Fuse2.StringService.Interfaces;
using CyveZo.Fuse2.UICommon;
using System.Collections.ObjectModel;
using System.Windows.Input;
using CyveZo.Fuse3.Dialogs.Interfaces;

namespace CyveZo.Fuse2.ExpressFit.ViewModels
{
    /// <summary>
    /// The ViewModel the ExpressFit navigation layout.
    /// </summary>
    public class ExpressFitViewModel : BaseViewModel
    {
        private readonly IRegionManager _RegionManager;
        private IEventAggregator _EventAggregator;
        private string _ExpressFitTitle;
        /// <summary>
        /// Cancelling is allowed until a save completes.
        /// </summary>
        private bool _CanCancel = true;

        public string ExpressFitTitle 
        {
            get => _ExpressFitTitle; 
            set => SetProperty(ref _ExpressFitTitle, value);
        }

        /// <summary>
        /// If the user can continue clicking on the cancel express fit button.
        /// </summary>
        public bool CanCancel
        {
            get { return _CanCancel; }
            set { SetProperty(ref _CanCancel, value); }
        }

        /// <summary>
        /// The collection of navigation items for the express fit layout.
        /// </summary>
        public ObservableCollection<NavigationItem> NavigationItems { get; set; }

        /// <summary>
        /// The command bound to the cancel express fit button.
        /// </summary>
        public ICommand CancelExpressFitCommand { get; set; }

        public ExpressFitViewModel(IRegionManager regionManager, 
                                   IEventAggregator eventAggregator, 
                                   IStringServiceManager stringService,
                                   ISyneNia syneNia):base(stringService, null)
        {
            _RegionManager = regionManager;
            _EventAggregator = eventAggregator;
            
            AddStrings(typeof(RuntimeStrings));
            
            // Passing a null source to the collection constructor throws, so a missing navigation
            // service fails here.
            NavigationItems = new ObservableCollection<NavigationItem>(syneNia?.GetNavigationItems("ExpressFitNavigation"));

            // ObservesCanExecute re-queries the button state whenever CanCancel changes.
            CancelExpressFitCommand = new DelegateCommand(OnCancelExpressFit, () => CanCancel)
                                          .ObservesCanExecute(() => CanCancel);
        }

        /// <summary>
        /// The hanlder for the cancel express fit button.
        /// </summary>
        private void OnCancelExpressFit()
        {
        }

        #region BaseViewModel Overrides

        /// <summary>
        /// Handle post save completed event actions.
        /// </summary>
        /// <param name="obj"></param>
        private void OnSaveCompleted(System.EventArgs obj)
        {
            // After saving, cancelling is blocked so the saved session is not discarded.
            CanCancel = false;
        }

        /// <summary>
        /// Initialize the view model and subscribe to events.
        /// </summary>
        public override void Initialize()
        {
            base.Initialize();
            // Subscribed here and removed in Dispose; the two must stay paired or the handler
            // outlives the view model.
            _EventAggregator.GetEvent<SaveCompletedEvent>().Subscribe(OnSaveCompleted);
            IsInitialized = true;
        }

        /// <summary>
        /// Cleanup the view model and unsubscribe from events.
        /// </summary>
        public override void Dispose()
        {
            base.Dispose();
            _EventAggregator.GetEvent<SaveCompletedEvent>().Unsubscribe(OnSaveCompleted);
            IsInitialized = false;
        }

        /// <summary>
        /// Localized strings to be used by the view model.
        /// </summary>
        private static class RuntimeStrings
        {
            /// <summary>
            /// Key for the string service, not display text.
            /// </summary>
            public const string AutoFit = "2165";
        }
        #endregion
    }
}
