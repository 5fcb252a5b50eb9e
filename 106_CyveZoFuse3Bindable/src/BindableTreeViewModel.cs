/*
 * Tree view model built on the items-control base with object items. It adds the selected item,
 * its parent, and a command/parameter pair for selection changes. All four are plain stored
 * properties: nothing here keeps SelectedItem and SelectedItemParent consistent or runs the
 * command when the selection changes.
 */
using System.Windows.Input;

namespace CyveZo.Fuse3.Bindable
{
    public class BindableTreeViewModel :
        BindableItemsControlViewModel<object>,
        Interfaces.IBindableTreeViewModel
    {
        #region Properties

        public object SelectedItem
        {
            get => this._SelectedItem;
            set => this.SetProperty(ref this._SelectedItem, value);
        }
        private object _SelectedItem;

        /// <summary>
        /// Set separately from SelectedItem, so a caller that changes the selection must update
        /// both to keep them matched.
        /// </summary>
        public object SelectedItemParent
        {
            get => this._SelectedItemParent;
            set => this.SetProperty(ref this._SelectedItemParent, value);
        }
        private object _SelectedItemParent;

        public ICommand SelectedItemChangedCommand
        {
            get => this._SelectedItemChangedCommand;
            set => this.SetProperty(ref this._SelectedItemChangedCommand, value);
        }
        private ICommand _SelectedItemChangedCommand;

        public object SelectedItemChangedCommandParameter
        {
            get => this._SelectedItemChangedCommandParameter;
            set => this.SetProperty(ref this._SelectedItemChangedCommandParameter, value);
        }
        private object _SelectedItemChangedCommandParameter;

        #endregion

        #region Constructors

        protected internal BindableTreeViewModel() { }

        #endregion
    }
}
