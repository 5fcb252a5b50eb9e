/*
 * Implements ICommand over an object-typed execute delegate and an optional can-execute predicate,
 * carrying an optional key or mouse gesture and a gesture parameter for callers to read. The
 * constructors chain into the last one, which rejects a null execute delegate and stores
 * everything in readonly fields. CanExecuteChanged subscribers are registered with
 * CommandManager.RequerySuggested and also in a weak-reference list, so they hear WPF's global
 * requery as well as explicit RaiseCanExecuteChanged calls. IsActive is separate state that raises
 * IsActiveChanged only when its value changes.
 */
using System;
using System.Windows.Input;
using System.Collections.Generic;
using System.Globalization;
using System.Linq.Expressions;
using Microsoft.Practices.Prism.Commands;

namespace CyveZo.Fuse.UI.Support
{
    public abstract class DelegateCommandBase : ICommand
    {
        readonly Func<object, bool> _CanExecuteMethod;
        readonly Action<object> _ExecuteMethod;
        readonly object _GestureParameter;
        readonly KeyGesture _KeyGesture;
        readonly MouseGesture _MouseGesture;
        /// <summary>
        /// Holds weak references to CanExecuteChanged handlers. It starts null and is passed by ref
        /// to WeakEventHandlerManager on the first subscription.
        /// </summary>
        List<WeakReference> _CanExecuteChangedHandlers;
        bool _IsActive;

        public virtual event EventHandler IsActiveChanged;

        protected DelegateCommandBase(Action<object> executeMethod)
            : this(executeMethod, parameter => true, (KeyGesture)null, (MouseGesture)null)
        { }

        protected DelegateCommandBase(Action<object> executeMethod, KeyGesture keyGesture, object gestureParameter)
            : this(executeMethod, parameter => true, keyGesture, (MouseGesture)null, gestureParameter)
        { }

        protected DelegateCommandBase(Action<object> executeMethod, Func<object, bool> canExecuteMethod, MouseGesture mouseGesture)
            : this(executeMethod, canExecuteMethod, (KeyGesture)null, mouseGesture, (object)null)
        { }

        protected DelegateCommandBase(Action<object> executeMethod, Func<object, bool> canExecuteMethod, KeyGesture keyGesture, object gestureParameter)
            : this(executeMethod, canExecuteMethod, keyGesture, (MouseGesture)null, gestureParameter)
        { }

        protected DelegateCommandBase(Action<object> executeMethod, Func<object, bool> canExecuteMethod, KeyGesture keyGesture = null, MouseGesture mouseGesture = null, object gestureParameter = null)
        {
            if (executeMethod == null)
                throw new ArgumentNullException("executeMethod", "Delegate Command Delegates Cannot Be Null");

            _ExecuteMethod = executeMethod;
            _CanExecuteMethod = canExecuteMethod;
            _KeyGesture = keyGesture;
            _MouseGesture = mouseGesture;
            _GestureParameter = gestureParameter;            
        }        

        public KeyGesture KeyGesture
        {
            get { return _KeyGesture; }
        }

        public MouseGesture MouseGesture
        {
            get { return _MouseGesture; }
        }

        public string KeyGestureText
        {
            get
            {
                // With no key gesture this yields an empty string rather than null; otherwise it
                // yields the gesture's display text for the current culture.
                if (_KeyGesture != null)
                    return _KeyGesture.GetDisplayStringForCulture(CultureInfo.CurrentCulture);
                return string.Empty;
            }
        }

        public object GestureParameter
        {
            get { return _GestureParameter; }
        }

        public bool IsActive
        {
            get
            {
                return _IsActive;
            }
            set
            {
                // Assigning the current value again does nothing and raises no event.
                if(_IsActive != value)
                {
                    _IsActive = value;
                    this.OnIsActiveChanged();
                }
            }
        }

        protected bool CanExecute(object parameter)
        {
            var check = _CanExecuteMethod;
            // A null predicate means the command can always execute.
            return check == null || check(parameter);
        }

        protected void Execute(object parameter)
        {
            _ExecuteMethod(parameter);
        }

        public void RaiseCanExecuteChanged()
        {
            OnCanExecuteChanged();
        }

        /// <summary>
        /// The explicit ICommand members route to the protected methods, so WPF calls go through
        /// the delegates given to the constructor, not through overloads a subclass adds.
        /// </summary>
        void ICommand.Execute(object parameter)
        {
            Execute(parameter);
        }

        bool ICommand.CanExecute(object parameter)
        {
            return CanExecute(parameter);
        }

        public event EventHandler CanExecuteChanged
        {
            add
            {
                CommandManager.RequerySuggested += value;
                // The 2 is the initial capacity of the weak handler list when it is first created.
                WeakEventHandlerManager.AddWeakReferenceHandler(ref _CanExecuteChangedHandlers, value, 2);
            }

            remove
            {
                // Removal mirrors add. Both registrations must be dropped, or the handler still
                // hears one of the two sources.
                CommandManager.RequerySuggested -= value;
                WeakEventHandlerManager.RemoveWeakReferenceHandler(_CanExecuteChangedHandlers, value);
            }
        }

        protected virtual void OnCanExecuteChanged()
        {
            // Only handlers in the weak list are called here, so RaiseCanExecuteChanged does not
            // raise CommandManager.RequerySuggested.
            WeakEventHandlerManager.CallWeakReferenceHandlers(this, this._CanExecuteChangedHandlers);
        }

        protected virtual void OnIsActiveChanged()
        {
            // Copying the event to a local before the null check means a concurrent unsubscribe
            // cannot leave a null delegate to invoke.
            var handler = this.IsActiveChanged;
            if(handler != null)
            {
                handler(this, EventArgs.Empty);
            }
        }
    }
}
