/*
 * Holds the bindable state of a list box: its orientation, a command and parameter for selection
 * changes, and two coercion callbacks, one returning bool and one returning Task<bool>, each
 * taking the candidate item as object. Nothing in this class calls the command or the callbacks;
 * it only stores them through SetProperty so that a bound view can read them.
 */
using System;
using System.Threading.Tasks;
using System.Windows.Input;
using CyveZo.Fuse3.Bindable.Interfaces;

namespace CyveZo.Fuse3.Bindable
{
    public class BindableListBoxViewModel<T> : BindableSelectorViewModel<T>, IBindableListBoxViewModel<T>
    {
        private Orientation _Orientation;
        private ICommand _SelectionChangedCommand;
        private object _SelectionChangedCommandParameter;
        /// <summary>
        /// Both coercion callbacks start null, since the constructor sets no defaults.
        /// </summary>
        private Func<object, bool> _CoerceSelectedItemFunction;
        private Func<object, Task<bool>> _CoerceSelectedItemFunctionAsync;

        public Orientation Orientation
        {
            get { return _Orientation; }
            set { SetProperty(ref _Orientation, value); }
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

        public Func<object, bool> CoerceSelectedItemFunction
        {
            get { return _CoerceSelectedItemFunction; }
            set { SetProperty(ref _CoerceSelectedItemFunction, value); }
        }

        public Func<object, Task<bool>> CoerceSelectedItemFunctionAsync
        {
            get { return _CoerceSelectedItemFunctionAsync; }
            set { SetProperty(ref _CoerceSelectedItemFunctionAsync, value); }
        }

        protected internal BindableListBoxViewModel() { }
    }
}
