/*
 * Combo box view model built on the generic selector view model. It adds three command and
 * parameter pairs, for selection changed, drop-down opened and drop-down closed, plus a
 * synchronous and an asynchronous selection-coercion callback. Every member is plain storage
 * passed through SetProperty, and nothing in this class invokes the commands or callbacks, so
 * their effect depends entirely on the code that reads them.
 */
using CyveZo.Fuse3.Bindable.Interfaces;

using System;
using System.Threading.Tasks;
using System.Windows.Input;

namespace CyveZo.Fuse3.Bindable
{
    public class BindableComboBoxViewModel<T> : BindableSelectorViewModel<T>, IBindableComboBoxViewModel<T>
    {
        // Constructors //

        protected internal BindableComboBoxViewModel() { }

        // End Constructors //



        // Public Properties //

        private ICommand _SelectionChangedCommand;
        /// <summary>
        /// Each command has its own parameter property, and the two are set separately, so
        /// replacing the command leaves the earlier parameter in place.
        /// </summary>
        public ICommand SelectionChangedCommand
        {
            get { return _SelectionChangedCommand; }
            set { SetProperty(ref _SelectionChangedCommand, value); }
        }

        private object _SelectionChangedCommandParameter;
        public object SelectionChangedCommandParameter
        {
            get { return _SelectionChangedCommandParameter; }
            set { SetProperty(ref _SelectionChangedCommandParameter, value); }
        }

        private ICommand _DropDownOpenedCommand;
        public ICommand DropDownOpenedCommand
        {
            get { return _DropDownOpenedCommand; }
            set { SetProperty(ref _DropDownOpenedCommand, value); }
        }

        private object _DropDownOpenedCommandParameter;
        public object DropDownOpenedCommandParameter
        {
            get { return _DropDownOpenedCommandParameter; }
            set { SetProperty(ref _DropDownOpenedCommandParameter, value); }
        }

        private ICommand _DropDownClosedCommand;
        public ICommand DropDownClosedCommand
        {
            get { return _DropDownClosedCommand; }
            set { SetProperty(ref _DropDownClosedCommand, value); }
        }

        private object _DropDownClosedCommandParameter;
        public object DropDownClosedCommandParameter
        {
            get { return _DropDownClosedCommandParameter; }
            set { SetProperty(ref _DropDownClosedCommandParameter, value); }
        }

        /// <summary>
        /// Takes the candidate item as object and returns a bool. This class only stores the
        /// delegate, so whether a false result blocks the selection is decided by whatever code
        /// reads it.
        /// </summary>
        private Func<object, bool> _CoerceSelectedItemFunction;
        public Func<object, bool> CoerceSelectedItemFunction
        {
            get { return _CoerceSelectedItemFunction; }
            set { SetProperty(ref _CoerceSelectedItemFunction, value); }
        }

        /// <summary>
        /// Asynchronous counterpart returning Task&lt;bool&gt;. Both this and the synchronous
        /// function can be set at the same time, and nothing in this class chooses between them.
        /// Both are null by default.
        /// </summary>
        private Func<object, Task<bool>> _CoerceSelectedItemFunctionAsync;
        public Func<object, Task<bool>> CoerceSelectedItemFunctionAsync
        {
            get { return _CoerceSelectedItemFunctionAsync; }
            set { SetProperty(ref _CoerceSelectedItemFunctionAsync, value); }
        }

        // End Public Properties //
    }
}
