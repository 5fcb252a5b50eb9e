using System;
using System.Windows;
using System.Windows.Input;
using System.Globalization;

namespace Noah4RegistrationTool
{
    /// <summary>
    /// This class allows delegating the commanding logic to methods passed as parameters,
    /// and enables a View to bind commands to objects that are not part of the element tree.
    /// </summary>
    public class DelegateCommand : ICommand
    {
        #region Constructors

        // Delegates to execute and to query whether the command can execute
        private readonly Action<Object> _Execute = null;
        private readonly Predicate<Object> _CanExecute = null;
        // KeyGesture to store the keyboard shortcut for the command.
        private readonly KeyGesture _KeyGesture = null;
        // MouseGesture to store the mouse gesture for the command.
        private readonly MouseGesture _MouseGesture = null;

        /// <summary>
        /// Every overload funnels into the four-argument constructor.
        /// </summary>
        public DelegateCommand(Action<Object> execute)
            : this(execute, null, null, null) { }
        public DelegateCommand(Action<Object> execute, Predicate<Object> canExecute)
            : this(execute, canExecute, null, null) { }
        public DelegateCommand(Action<Object> execute, KeyGesture keyGesture)
            : this(execute, null, keyGesture, null) { }
        public DelegateCommand(Action<Object> execute, MouseGesture mouseGesture)
            : this(execute, null, null, mouseGesture) { }
        public DelegateCommand(Action<Object> execute, Predicate<Object> canExecute, KeyGesture keyGesture)
            : this(execute, canExecute, keyGesture, null) { }
        public DelegateCommand(Action<object> execute, Predicate<object> canExecute, KeyGesture keyGesture, MouseGesture mouseGesture)
        {
            // Don't allow null delegate to execute.
            if (execute == null) throw new Exception("You must provide a delegate for the 'execute' parameter.");
            // The null check above runs first, so Execute never invokes a null delegate.
            _Execute = execute;
            _CanExecute = canExecute;
            _KeyGesture = keyGesture;
            // Gestures are only stored and exposed. Unlike DelegateCommand<T>, this class adds no
            // input binding for them.
            _MouseGesture = mouseGesture;
        }
        #endregion

        // The KeyGesture object for this command (if any was specified).
        public KeyGesture KeyGesture
        {
            get { return _KeyGesture; }
        }

        // The MouseGesture object for this command (if any was specified).
        public MouseGesture MouseGesture
        {
            get { return _MouseGesture; }
        }

        // A convenient getter to provide the text of the KeyGesture, if any.
        public string KeyGestureText
        {
            get
            {
                // Empty when no key gesture was given; otherwise the gesture's text in the current
                // culture.
                return (_KeyGesture != null)
                    ? _KeyGesture.GetDisplayStringForCulture(CultureInfo.CurrentCulture)
                    : String.Empty;
            }
        }


        /// <summary>
        /// Returns whether the Execute method can be fired.
        /// </summary>
        /// <param name="parameter">the passed in object</param>
        /// <returns>true if a delegate to evaluate CanExecute is defined; invokes it. otherwise true</returns>
        public bool CanExecute(object parameter)
        {
            // Without a predicate, the command is always executable.
            if (_CanExecute == null) { return true; }
            return _CanExecute(parameter);
        }


        /// <summary>
        /// Wired to the CommandManager.RequerySuggested event. In previous implementations, RequerySuggested both

        /// doesn't work in Win x64 (at least in Win7), and it fires more often than necessary. Using CommandManager

        /// to suppress this issue is not without cost, as it then forces the heavy CommandManager logic to fire on

        /// every event (and on every generic KeyDown!), when those events do not even relate to this command.  So

        /// use this at your own discretion, and only if you need to bind to key events.
        /// </summary>
        public event EventHandler CanExecuteChanged
        {
            // WPF's CommandManager holds RequerySuggested handlers by weak reference. Bound
            // controls re-query CanExecute only when it is raised, not when ExePath or
            // SelectedBrand change in code.
            add { CommandManager.RequerySuggested += value; }
            remove { CommandManager.RequerySuggested -= value; }
        }


        /// <summary>
        /// Executes the delegate, or throws an exception if the delegate is null (which should never be),
        /// and should be caught by CanExecute anyway.
        /// </summary>
        /// <param name="parameter">the passed in object</param>
        public void Execute(object parameter)
        {
            // Does not consult CanExecute, so callers such as App.OnStartup check it first.
            _Execute(parameter);
        }
    }
}
