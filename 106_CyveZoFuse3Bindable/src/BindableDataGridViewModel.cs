/*
 * Extends the multi-selector view model with the state a data grid binds to. That state is an
 * optional sorting view model and two command-parameter pairs, one for selection changes and one
 * for selected-cell changes. All of them go through the inherited SetProperty. The constructor
 * sets none of them, so they stay null until assigned.
 */
using System.Windows.Input;
using CyveZo.Fuse3.Bindable.Interfaces;

namespace CyveZo.Fuse3.Bindable
{
    public class BindableDataGridViewModel<T> : BindableMultiSelectorViewModel<T>, IBindableDataGridViewModel<T>
    {
        #region Fields

        /// <summary>
        /// Not created here: a caller that wants sorting assigns one, for example from
        /// BindableFactory.CreateBindableListSortingViewModel.
        /// </summary>
        private IBindableListSortingViewModel _ListSortingViewModel;

        private ICommand _SelectionChangedCommand;
        private object _SelectionChangedCommandParameter;

        /// <summary>
        /// Kept apart from the selection-changed pair, so selection changes and cell changes can
        /// drive different commands.
        /// </summary>
        private ICommand _SelectedCellsChangedCommand;
        private object _SelectedCellsChangedCommandParameter;

        #endregion

        #region Properties

        public IBindableListSortingViewModel ListSortingViewModel
        {
            get { return _ListSortingViewModel; }
            set { SetProperty(ref _ListSortingViewModel, value); }
        }

        public ICommand SelectionChangedCommand
        {
            get { return _SelectionChangedCommand; }
            set { SetProperty(ref _SelectionChangedCommand, value); }
        }

        public object SelectionChangedCommandParameter
        {
            get { return _SelectionChangedCommandParameter; }
            set { SetProperty(ref _SelectionChangedCommandParameter, value); }
        }

        public ICommand SelectedCellsChangedCommand
        {
            get { return _SelectedCellsChangedCommand; }
            set { SetProperty(ref _SelectedCellsChangedCommand, value); }
        }

        public object SelectedCellsChangedCommandParameter
        {
            get { return _SelectedCellsChangedCommandParameter; }
            set { SetProperty(ref _SelectedCellsChangedCommandParameter, value); }
        }

        #endregion

        #region Constructors

        protected internal BindableDataGridViewModel() { }

        #endregion

    }
}
