/*
 * Holds the bindable state of a toggle control: content of type T from the base class, a nullable
 * IsChecked, an IsThreeState flag, and command/parameter pairs for the plain, toggle, checked,
 * unchecked and indeterminate cases. Each setter stores its value through the inherited
 * SetProperty and its own backing field. Nothing in this class invokes the commands or relates
 * them to IsChecked.
 */
using System.Windows.Input;

namespace CyveZo.Fuse3.Bindable
{
    public class BindableToggleButtonViewModel<T> :
        BindableContentControlViewModel<T>,
        Interfaces.IBindableToggleButtonViewModel<T>
    {
        #region Properties

        /// <summary>
        /// Each command here has a matching object parameter property set independently. Both are
        /// only stored, so assigning a command does not run it; a caller could run one with
        /// CommandExtensions.ExecuteIfCanExecute.
        /// </summary>
        public ICommand Command
        {
            get => this._Command;
            set => this.SetProperty(ref this._Command, value);
        }
        private ICommand _Command;

        public object CommandParameter
        {
            get => this._CommandParameter;
            set => this.SetProperty(ref this._CommandParameter, value);
        }
        private object _CommandParameter;

        public ICommand ToggleCommand
        {
            get => this._ToggleCommand;
            set => this.SetProperty(ref this._ToggleCommand, value);
        }
        private ICommand _ToggleCommand;

        public object ToggleCommandParameter
        {
            get => this._ToggleCommandParameter;
            set => this.SetProperty(ref this._ToggleCommandParameter, value);
        }
        private object _ToggleCommandParameter;

        public ICommand CheckedCommand
        {
            get => this._CheckedCommand;
            set => this.SetProperty(ref this._CheckedCommand, value);
        }
        private ICommand _CheckedCommand;

        public object CheckedCommandParameter
        {
            get => this._CheckedCommandParameter;
            set => this.SetProperty(ref this._CheckedCommandParameter, value);
        }
        private object _CheckedCommandParameter;

        public ICommand UncheckedCommand
        {
            get => this._UncheckedCommand;
            set => this.SetProperty(ref this._UncheckedCommand, value);
        }
        private ICommand _UncheckedCommand;

        public object UncheckedCommandParameter
        {
            get => this._UncheckedCommandParameter;
            set => this.SetProperty(ref this._UncheckedCommandParameter, value);
        }
        private object _UncheckedCommandParameter;

        public ICommand IndeterminateCommand
        {
            get => this._IndeterminateCommand;
            set => this.SetProperty(ref this._IndeterminateCommand, value);
        }
        private ICommand _IndeterminateCommand;

        public object IndeterminateCommandParameter
        {
            get => this._IndeterminateCommandParameter;
            set => this.SetProperty(ref this._IndeterminateCommandParameter, value);
        }
        private object _IndeterminateCommandParameter;

        /// <summary>
        /// Nullable so it can hold the third, indeterminate state that a WPF toggle represents as
        /// null, alongside true and false.
        /// </summary>
        public bool? IsChecked
        {
            get => this._IsChecked;
            set => this.SetProperty(ref this._IsChecked, value);
        }
        private bool? _IsChecked;

        /// <summary>
        /// Nothing here checks this flag against IsChecked, so IsChecked can be set to null even
        /// while this is false.
        /// </summary>
        public bool IsThreeState
        {
            get => this._IsThreeState;
            set => this.SetProperty(ref this._IsThreeState, value);
        }
        private bool _IsThreeState;

        #endregion

        #region Constructors

        protected internal BindableToggleButtonViewModel()
        {
            // Starts unchecked instead of at the bool? default of null. The assignment goes
            // through the setter, so SetProperty already runs during construction.
            this.IsChecked = false;
        }

        #endregion
    }
}
