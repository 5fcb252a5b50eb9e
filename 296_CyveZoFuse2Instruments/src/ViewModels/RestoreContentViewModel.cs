/*
 * Builds the content of the instrument restore screen: an information panel, an ear-side combo box
 * and a hidden progress panel, all made through the presentation and bindable factories. The owner
 * reads the chosen side through GetSelectedEarSide and then pushes RestoreProgressStatus values.
 * These change the progress icon and text and lock or unlock the combo box. The side preselected
 * in the combo box comes from the connection handler at the moment Initialize runs.
 */
using CyveZo.Fuse2.FittingFrameWorkAPI.Interfaces;
using CyveZo.Fuse2.StatemachinePresentation;
using CyveZo.Fuse2.StatemachinePresentation.ViewModels;
using CyveZo.Fuse2.StringService.Interfaces;
using CyveZo.Fuse3.Bindable.Interfaces;
using CyveZo.Fuse3.Component.Interfaces;
using CyveZo.Fuse3.Presentation;
using CyveZo.Fuse3.Theme;
using CyveZo.XPlatform.Common;
using Cyvezo.Fuse2.Instruments.ViewModels.Interfaces;
using System.Collections.ObjectModel;

namespace CyveZo.Fuse2.Instruments.ViewModels
{
    public enum RestoreProgressStatus
    {
        None,
        Restoring,
        Successful,
        Failed
    }

    public class RestoreContentViewModel : BaseViewModel, IRestoreContentViewModel
    {
        private IStatemachinePresentationFactory _PresentationFactory;
        private IBindableFactory _BindableFactory;
        private IFittingAPIConnectionHandler _FittingAPIConnectionHandler;

        /// <summary>
        /// Combo box placed inside SideSelectionActionItemViewModel, kept in its own field so the
        /// selection can be read and the control enabled or disabled.
        /// </summary>
        private IBindableSimpleComboBoxViewModel<EarSide> _SideComboBoxViewModel;

        #region Public members

        public IActionItemViewModel<IBindableSimpleComboBoxViewModel<EarSide>> SideSelectionActionItemViewModel { get; set; }

        public IBindableContentControlViewModel<ILayoutViewModel> RestoreInformationViewModel { get; set; }

        /// <summary>
        /// Set through SetProperty so bound views are notified when Initialize creates the panel.
        /// </summary>
        public IBindableContentControlViewModel<ILayoutViewModel> RestoreProgress
        {
            get => _RestoreProgress;
            private set => SetProperty(ref _RestoreProgress, value);
        }
        private IBindableContentControlViewModel<ILayoutViewModel> _RestoreProgress;

        #endregion

        public RestoreContentViewModel(IStringServiceManager stringService, IStatemachinePresentationFactory presentationFactory,
            IBindableFactory bindableFactory, IFittingAPIConnectionHandler fittingAPIConnectionHandler) : base(stringService)
        {
            _PresentationFactory = presentationFactory;
            _BindableFactory = bindableFactory;
            _FittingAPIConnectionHandler = fittingAPIConnectionHandler;
        }

        /// <summary>
        /// Called when the view model is being activated.
        /// </summary>
        public override void Initialize()
        {
            // Builds the three panels. GetSelectedEarSide and SetRestoreProgressStatus throw
            // NullReferenceException if called before this runs, because the combo box and the
            // progress panel are still null.
            base.Initialize();
            InitializeRestoreInformationViewModel();
            InitializeSideSelectionViewModel();
            InitializeReStoreProgressStatus();
        }

        #region Public Methods

        /// <summary>
        /// Gets the selected ear side from UI
        /// </summary>
        public EarSide GetSelectedEarSide()
        {
            // Returns the Content of the selected option, or EarSide.None when nothing is
            // selected. With the two options built below, the result is Right, Left or None.
            return _SideComboBoxViewModel.SelectedItem?.Content ?? EarSide.None;
        }

        /// <summary>
        /// Sets the restore progress status on the UI.
        /// </summary>
        public void SetRestoreProgressStatus(RestoreProgressStatus progressStatus)
        {
            // The panel is shown for every status, including None, which has no case below and so
            // leaves the icon, text and combo box unchanged.
            RestoreProgress.IsVisible = true;
                
            switch (progressStatus)
            {
                // The combo box is disabled only during Restoring; Failed and Successful enable it
                // again.
                case RestoreProgressStatus.Restoring:
                    RestoreProgress.Content.Thumbnail.Content = ProgressStates.Waiting;
                    RestoreProgress.Content.Title.Text = GetString(RunTimeStrings.ResettingTheDevice);
                    _SideComboBoxViewModel.IsEnabled = false;
                    break;
                case RestoreProgressStatus.Failed:
                    RestoreProgress.Content.Thumbnail.Content = ProgressStates.Error;
                    RestoreProgress.Content.Title.Text = GetString(RunTimeStrings.RestoreError);
                    _SideComboBoxViewModel.IsEnabled = true;
                    break;
                case RestoreProgressStatus.Successful:
                    // The success text depends on the side selected now: Left picks the left
                    // message, and any other value, Right or None, picks the right one.
                    var selectedEarSide = GetSelectedEarSide();
                    RestoreProgress.Content.Thumbnail.Content = ProgressStates.Good;
                    RestoreProgress.Content.Title.Text = GetString(selectedEarSide == EarSide.Left ? RunTimeStrings.RestoreSuccessLeft : RunTimeStrings.RestoreSuccessRight);
                    _SideComboBoxViewModel.IsEnabled = true;
                    break;
            }
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Creates and initializes the side selection view model.
        /// </summary>
        private void InitializeSideSelectionViewModel()
        {
            SideSelectionActionItemViewModel = _PresentationFactory.CreateComboBoxActionItem<EarSide>(GetString(RunTimeStrings.EarSide), null, "");

            _SideComboBoxViewModel = _BindableFactory.CreateBindableSimpleComboBoxViewModel<EarSide>();

            // Right is added first and Left second, so indexes 0 and 1 below refer to them in that
            // order.
            var ItemsSource = new ObservableCollection<IBindableContentControlViewModel<EarSide>>();
            ItemsSource.Add(GetSideOption(EarSide.Right, RunTimeStrings.RightOnly));
            ItemsSource.Add(GetSideOption(EarSide.Left, RunTimeStrings.LeftOnly));

            _SideComboBoxViewModel.ItemsSource = ItemsSource;
            // Right (index 0) is preselected when ConnectedSide.ContainsSide(EarSide.Right) is
            // true. In every other case Left (index 1) is preselected, whatever else is connected.
            _SideComboBoxViewModel.SelectedItem = _FittingAPIConnectionHandler.ConnectedSide.ContainsSide(EarSide.Right)
                ? ItemsSource[0]
                : ItemsSource[1];

            // The combo box is hosted as the action item's Content, so it is reached through
            // SideSelectionActionItemViewModel.
            SideSelectionActionItemViewModel.Content = _SideComboBoxViewModel;
        }

        /// <summary>
        /// Creates and initializes the restore information view model.
        /// </summary>
        private void InitializeRestoreInformationViewModel()
        {
            // A static panel holding a title and a warning thumbnail; this class never changes it
            // after creation.
            var restoreInfo = _PresentationFactory.CreateLayoutViewModel(LayoutTypes.Information);
            restoreInfo.Title.Text = GetString(RunTimeStrings.Title);
            restoreInfo.Thumbnail.Content = ProgressStates.Warning;

            RestoreInformationViewModel = _PresentationFactory.CreateBindableContentControlViewModel(restoreInfo);
        }

        /// <summary>
        /// Creates and initializes the restore progress status.
        /// </summary>
        private void InitializeReStoreProgressStatus()
        {
            // Starts hidden with the resetting text and the waiting icon. SetRestoreProgressStatus
            // makes it visible and rewrites both for each handled status.
            var progress = _PresentationFactory.CreateLayoutViewModel(LayoutTypes.Information);
            progress.Title.Text = GetString(RunTimeStrings.ResettingTheDevice);
            progress.Thumbnail.Content = ProgressStates.Waiting;

            RestoreProgress = _PresentationFactory.CreateBindableContentControlViewModel(progress);
            RestoreProgress.IsVisible = false;
        }

        /// <summary>
        /// Initializes the side options for selection
        /// </summary>
        /// <param name="side">EarSide to be added as a selection</param>
        /// <param name="stringId">String Id of the ear side</param>
        private IBindableContentControlViewModel<EarSide> GetSideOption(EarSide side, string stringId)
        {
            // Each option carries the EarSide value as Content, which GetSelectedEarSide returns,
            // and the localized text as DisplayContent.
            var earSide = _BindableFactory.CreateBindableContentControlViewModel<EarSide>();
            earSide.Content = side;
            earSide.DisplayContent = GetString(stringId);
            return earSide;
        }
        #endregion

        #region Runtime string definitions

        /// <summary>
        /// String IDs passed to GetString to look up localized text.
        /// </summary>
        private static class RunTimeStrings
        {
            public const string Header = "7511";
            public const string Title = "4052";
            public const string EarSide = "4053";
            public const string RightOnly = "2905";
            public const string LeftOnly = "2906";
            public const string Close = "8888";
            public const string ResettingTheDevice = "8916";
            public const string RestoreSuccessRight = "7543";
            public const string RestoreSuccessLeft = "7544";
            public const string RestoreError = "7789";
        }
        #endregion
    }
}
