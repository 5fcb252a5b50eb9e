using System;

using System.Windows.Input;


namespace CyveZo.Fuse.UI.Support
{
    #region class members

    /// <summary>
    /// Adapts parameterless and parameterized delegates to the Action&lt;object&gt; and
    /// Func&lt;object, bool&gt; pair that DelegateCommandBase takes. Overloads without
    /// canExecuteMethod always report that they can execute. Parameterless delegates ignore the
    /// command parameter.
    /// </summary>
    public class DelegateCommand : DelegateCommandBase
    {
        /// <summary>
        /// DelegateCommand that executes a parameterless delegate
        /// </summary>
        /// <param name="executeMethod">Delegate function to be executed (must match expected Execute signature of ()</param>
        public DelegateCommand(Action executeMethod)
            : this(executeMethod, () => { return true; }, null, null, null)
        {

        }

        /// <summary>
        /// DelegateCommand that executes a parameterless delegate
        /// </summary>
        /// <param name="executeMethod">Delegate function to be executed (must match expected Execute signature of ()</param>
        /// <param name="keyGesture">Gesture to be associated with the delegate command (Used in designer)</param>
        public DelegateCommand(Action executeMethod, KeyGesture keyGesture)
            : this(executeMethod, () => { return true; }, keyGesture, null, null)
        {

        }

        /// <summary>
        /// DelegateCommand that executes a parameterless delegate
        /// </summary>
        /// <param name="executeMethod">Delegate function to be executed (must match expected Execute signature of ()</param>
        /// <param name="mouseGesture">Gesture to be associated with the delegate command (Used in designer)</param>
        public DelegateCommand(Action executeMethod, MouseGesture mouseGesture)
            : this(executeMethod, () => { return true; }, null, mouseGesture, null)
        {

        }

        public DelegateCommand(Action executeMethod, KeyGesture keyGesture, object gestureParameter)
            : this(executeMethod, () => { return true; }, keyGesture, null, gestureParameter)
        {

        }

        public DelegateCommand(Action executeMethod, Func<bool> canExecuteMethod, MouseGesture mouseGesture)
            : this(executeMethod, canExecuteMethod, null, mouseGesture, null)
        {

        }

        public DelegateCommand(Action executeMethod, Func<bool> canExecuteMethod, KeyGesture keyGesture, object gestureParameter)
            : this(executeMethod, canExecuteMethod, keyGesture, null, gestureParameter)
        {

        }

        /// <summary>
        /// The base arguments are built before this body runs, but the wrappers only capture
        /// executeMethod, so a null one is still rejected here before the command can be used.
        /// canExecuteMethod is not checked and must not be null, since the wrapper calls it on
        /// every CanExecute.
        /// </summary>
        public DelegateCommand(
            Action executeMethod,
            Func<bool> canExecuteMethod,
            KeyGesture keyGesture = null,
            MouseGesture mouseGesture = null,
            object gestureParameter = null)

            : base(new Action<object>(parameter => { executeMethod(); }),
                    new Func<object, bool>(parameter => { return canExecuteMethod(); }),
                    keyGesture,
                    mouseGesture,
                    gestureParameter)
        {
            if (executeMethod == null)
            {
                throw new ArgumentNullException("executeMethod", "Delegate Command Delegates Cannot Be Null");
            }
        }

        /// <summary>
        /// The command parameter is passed to executeMethod and canExecuteMethod unchanged.
        /// </summary>
        public DelegateCommand(Action<object> executeMethod)
            : this(executeMethod, parameter => { return true; }, null, null, null)
        {

        }

        public DelegateCommand(Action<object> executeMethod, KeyGesture keyGesture)
            : this(executeMethod, parameter => { return true; }, keyGesture, null, null)
        {

        }

        public DelegateCommand(Action<object> executeMethod, MouseGesture mouseGesture)
            : this(executeMethod, parameter => { return true; }, null, mouseGesture, null)
        {

        }

        public DelegateCommand(Action<object> executeMethod, KeyGesture keyGesture, object gestureParameter)
            : this(executeMethod, parameter => { return true; }, keyGesture, null, gestureParameter)
        {

        }

        public DelegateCommand(Action<object> executeMethod,
            Func<object, bool> canExecuteMethod,
            MouseGesture mouseGesture)

            : this(executeMethod, canExecuteMethod, null, mouseGesture, null)
        {

        }

        public DelegateCommand(Action<object> executeMethod,
            Func<object, bool> canExecuteMethod,
            KeyGesture keyGesture,
            object gestureParameter)

            : this(executeMethod, canExecuteMethod, keyGesture, null, gestureParameter)
        {

        }

        /// <summary>
        /// The same null rule applies as in the parameterless form: executeMethod is checked in the
        /// body, and canExecuteMethod is called as given.
        /// </summary>
        public DelegateCommand(
            Action<object> executeMethod,
            Func<object, bool> canExecuteMethod,
            KeyGesture keyGesture = null,
            MouseGesture mouseGesture = null,
            object gestureParameter = null)

            : base(new Action<object>(parameter => { executeMethod(parameter); }),
                    new Func<object, bool>(parameter => { return canExecuteMethod(parameter); }),
                    keyGesture,
                    mouseGesture,
                    gestureParameter)
        {
            if (executeMethod == null)
            {
                throw new ArgumentNullException("executeMethod", "Delegate Command Delegates Cannot Be Null");
            }
        }


        /// <summary>
        /// Registered methods are called with the specified parameter
        /// </summary>
        /// <param name="parameter"></param>
        public void Execute(object parameter = null)
        {
            // The default of null lets code call Execute() with no argument. The parameterless
            // overloads discard the value anyway.
            base.Execute(parameter);
        }

        /// <summary>
        /// Determine if an associated handler can execute (Used in designer)
        /// </summary>
        /// <param name="parameter"></param>
        /// <returns></returns>
        public bool CanExecute(object parameter = null)
        {
            // CanExecute() with no argument passes null, which a parameterless canExecuteMethod
            // ignores.
            return base.CanExecute(parameter);
        }

        #endregion class members
    }
}
