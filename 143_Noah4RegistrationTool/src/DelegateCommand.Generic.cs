using System;
using System.Windows;
using System.Windows.Input;
using System.Globalization;

namespace Noah4RegistrationTool
{
    /// <summary>
    /// This class allows delegating the commanding logic to methods
    /// passed as parameters, and enables a View to bind commands to
    /// objects that are not part of the element tree.
    /// </summary>
    public class DelegateCommand<T> : ICommand
    {
        #region Constructors

        #region Full Constructor

        /// <summary>
        /// Initializes a new instance of <see cref="DelegateCommand&lt;T> "/>.
        /// </summary>
        /// <param name="executeMethod">The execute method.</param>
        /// <param name="canExecuteMethod">The can execute method.</param>
        /// <param name="keyGesture">The keyboard gesture that triggers the command.</param>
        /// <param name="mouseGesture">The mouse gesture that triggers the command.</param>
        /// <param name="gestureParameter">The argument passed to the Execute method when the keyboard or mouse gestures cause the command to execute.</param>
        public DelegateCommand(Action<T> executeMethod, Func<T, Boolean> canExecuteMethod, KeyGesture keyGesture, MouseGesture mouseGesture, object gestureParameter)
        {
            // All constructors end here. executeMethod is required, while canExecuteMethod may be
            // null.
            if (executeMethod == null)
            {
                throw new ArgumentNullException("executeMethod", "Delegate Command Delegates Cannot Be Null");
            }
            _ExecuteMethod = executeMethod;
            _CanExecuteMethod = canExecuteMethod;
            _KeyGesture = keyGesture;
            _MouseGesture = mouseGesture;
            if (_KeyGesture != null)
            {
                // With a key gesture, Application.Current.MainWindow must already be set, or this
                // line throws. The binding is never removed, so each instance built with a gesture
                // adds one more. gestureParameter is used only by this binding, and a mouse
                // gesture is stored but never bound.
                Application.Current.MainWindow.InputBindings.Add(new InputBinding(this, _KeyGesture) { CommandParameter = gestureParameter });
            }
        }

        #endregion

        #region Construct With KeyGesture

        /// <summary>
        /// Initializes a new instance of <see cref="DelegateCommand&lt;T> "/>.
        /// </summary>
        /// <param name="executeMethod">The execute method.</param>
        /// <param name="canExecuteMethod">The can execute method.</param>
        /// <param name="keyGesture">The keyboard gesture that triggers the command.</param>
        public DelegateCommand(Action<T> executeMethod, Func<T, bool> canExecuteMethod, KeyGesture keyGesture) : this(executeMethod, canExecuteMethod, keyGesture, null, null) { }

        /// <summary>
        /// Initializes a new instance of <see cref="DelegateCommand&lt;T> "/>.
        /// </summary>
        /// <param name="executeMethod">The execute method.</param>
        /// <param name="canExecuteMethod">The can execute method.</param>
        /// <param name="keyGesture">The keyboard gesture that triggers the command.</param>
        /// <param name="gestureParameter">The argument passed to the Execute method when the keyboard or mouse gestures cause the command to execute.</param>
        public DelegateCommand(Action<T> executeMethod, Func<T, bool> canExecuteMethod, KeyGesture keyGesture, object gestureParameter) : this(executeMethod, canExecuteMethod, keyGesture, null, gestureParameter) { }

        #endregion

        #region Construct With MouseGesture

        /// <summary>
        /// Initializes a new instance of <see cref="DelegateCommand&lt;T> "/>.
        /// </summary>
        /// <param name="executeMethod">The execute method.</param>
        /// <param name="canExecuteMethod">The can execute method.</param>
        /// <param name="mouseGesture">The mouse gesture that triggers the command.</param>
        public DelegateCommand(Action<T> executeMethod, Func<T, bool> canExecuteMethod, MouseGesture mouseGesture) : this(executeMethod, canExecuteMethod, null, mouseGesture, null) { }

        #endregion

        #region Construct Without Gestures

        /// <summary>
        /// Initializes a new instance of <see cref="DelegateCommand&lt;T> "/>.
        /// </summary>
        /// <param name="executeMethod">The execute method.</param>
        /// <param name="canExecuteMethod">The can execute method.</param>
        public DelegateCommand(Action<T> executeMethod, Func<T, bool> canExecuteMethod) : this(executeMethod, canExecuteMethod, null, null, null) { }

        #endregion

        #region Short Constructors

        #region Constructor With KeyGesture

        /// <summary>
        /// Initializes a new instance of <see cref="DelegateCommand&lt;T> "/>.
        /// </summary>
        /// <param name="executeMethod">The execute method.</param>
        /// <param name="keyGesture">The keyboard gesture that triggers the command.</param>
        public DelegateCommand(Action<T> executeMethod, KeyGesture keyGesture) : this(executeMethod, null, keyGesture, null, null) { }

        #endregion

        #region Constructor With MouseGesture

        /// <summary>
        /// Initializes a new instance of <see cref="DelegateCommand&lt;T> "/>.
        /// </summary>
        /// <param name="executeMethod">The execute method.</param>
        /// <param name="mouseGesture">The mouse gesture that triggers the command.</param>
        public DelegateCommand(Action<T> executeMethod, MouseGesture mouseGesture) : this(executeMethod, null, null, mouseGesture, null) { }

        #endregion

        #region Constructor With Neither Gesture

        /// <summary>
        /// Initializes a new instance of <see cref="DelegateCommand&lt;T> "/>.
        /// </summary>
        /// <param name="executeMethod">The execute method.</param>
        public DelegateCommand(Action<T> executeMethod) : this(executeMethod, null, null, null, null) { }

        #endregion

        #endregion

        #endregion

        #region KeyGesture and MouseGesture Properties

        /// <summary>
        /// The KeyGesture object for this command (if any was specified).
        /// </summary>
        public KeyGesture KeyGesture
        {
            get { return _KeyGesture; }
        }

        /// <summary>
        /// The MouseGesture object for this command (if any was specified).
        /// </summary>
        public MouseGesture MouseGesture
        {
            get { return _MouseGesture; }
        }

        /// <summary>
        /// A convenient getter to provide the text of the KeyGesture, if any.
        /// </summary>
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

        #endregion

        #region CanExecute

        /// <summary>
        /// Returns whether the Execute method can be fired.
        /// </summary>
        /// <param name="parameter">Data used by the command.</param>
        /// <returns>
        /// True if the command can execute,
        /// False otherwise.
        /// </returns>
        public bool CanExecute(T parameter)
        {
            // A null predicate means the command is always executable.
            if (_CanExecuteMethod == null)
            {
                return true;
            }
            return _CanExecuteMethod(parameter);
        }

        #endregion

        #region Execute

        /// <summary>
        /// Executes the method delegate.
        /// </summary>
        /// <param name="parameter">Data used by the command.</param>
        public void Execute(T parameter)
        {
            if (_ExecuteMethod == null)
            {
                return;
            }
            // Does not check CanExecute, so the caller must.
            _ExecuteMethod(parameter);
        }

        #endregion

        /// <summary>
        /// Interface Methods
        /// </summary>

        #region ICommand

        bool ICommand.CanExecute(object parameter)
        {
            // Without a predicate the command is always executable. For a non-nullable value-type T,
            // a null parameter (such as an unset CommandParameter) reports false until it is set,
            // and a parameter of another type throws InvalidCastException.
            if (_CanExecuteMethod == null)
            {
                return true;
            }
            if (parameter == null && default(T) != null)
            {
                return false;
            }
            return CanExecute((T)parameter);
        }

        public event EventHandler CanExecuteChanged
        {
            // WPF's CommandManager holds these handlers by weak reference, so a subscriber must
            // keep its own delegate alive to keep receiving requeries.
            add { System.Windows.Input.CommandManager.RequerySuggested += value; }
            remove { System.Windows.Input.CommandManager.RequerySuggested -= value; }
        }

        void ICommand.Execute(object parameter)
        {
            // The same cast rules as ICommand.CanExecute apply here.
            Execute((T)parameter);
        }

        #endregion

        #region Private Values

        private readonly Action<T> _ExecuteMethod = null;
        private readonly Func<T, Boolean> _CanExecuteMethod = null;
        private readonly KeyGesture _KeyGesture = null;
        private readonly MouseGesture _MouseGesture = null;

        #endregion
    }
}
