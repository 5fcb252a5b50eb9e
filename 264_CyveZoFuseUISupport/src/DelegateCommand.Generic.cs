/*
 * Wraps a typed execute delegate and an optional typed can-execute delegate as an ICommand by
 * handing object-typed lambdas to DelegateCommandBase, which casts each parameter to T. Every
 * public constructor funnels into the last one, filling in an always-true predicate and null
 * gestures where none are given. Calls through ICommand get null and cast handling before the
 * typed predicate runs, while the typed CanExecute overload calls the stored predicate directly.
 */
using System;
using System.Windows.Input;

namespace CyveZo.Fuse.UI.Support
{
    public class DelegateCommand<T> : DelegateCommandBase
    {
        readonly Func<T, bool> _CanExecuteMethod;

        public DelegateCommand(Action<T> executeMethod)
            : this(executeMethod, parameter => true, (KeyGesture)null, (MouseGesture)null)
        { }

        public DelegateCommand(Action<T> executeMethod, KeyGesture keyGesture)
            : this(executeMethod, parameter => true, keyGesture, null)
        { }

        public DelegateCommand(Action<T> executeMethod, MouseGesture mouseGesture)
            : this(executeMethod, parameter => true, (KeyGesture)null, mouseGesture)
        { }

        public DelegateCommand(Action<T> executeMethod, KeyGesture keyGesture, object gestureParameter)
            : this(executeMethod, parameter => true, keyGesture, (MouseGesture)null, gestureParameter)
        { }

        public DelegateCommand(Action<T> executeMethod, Func<T, bool> canExecuteMethod, MouseGesture mouseGesture)
            : this(executeMethod, canExecuteMethod, (KeyGesture)null, mouseGesture, (object)null)
        { }

        public DelegateCommand(Action<T> executeMethod, Func<T, bool> canExecuteMethod, KeyGesture keyGesture, object gestureParameter)
            : this(executeMethod, canExecuteMethod, keyGesture, (MouseGesture)null, gestureParameter)
        { }

        public DelegateCommand(Action<T> executeMethod, Func<T, bool> canExecuteMethod, KeyGesture keyGesture = null, MouseGesture mouseGesture = null, object gestureParameter = null)
            : base(
                obj => executeMethod((T) obj),
                obj =>
                {
                    // a missing parameter is executable unless T is a Nullable<>,
                    // in which case the CanExecute delegate decides
                    if (obj == null)
                    {
                        Type paramType = typeof(T);
                        // Example: for T = List<int> a null argument returns true here. For T =
                        // int? it falls through to the predicate, and for T = int the value-type
                        // branch returns true.
                        if (paramType.IsGenericType && paramType.GetGenericTypeDefinition() != typeof (Nullable<>))
                            return true;
                        else if (paramType.IsValueType)
                        {
                            if (!paramType.IsGenericType || !typeof(Nullable<>).IsAssignableFrom(paramType.GetGenericTypeDefinition()))
                                return true;
                        }
                    }

                    try
                    {
                        // A null predicate counts as executable, and a non-T argument makes the
                        // cast throw, which the handlers below turn into true.
                        return canExecuteMethod == null || canExecuteMethod((T)obj);
                    }
                    catch (InvalidCastException)
                    {
                        return true;
                    }
                    catch (ArgumentNullException)
                    {
                        return true;
                    }
                },
                keyGesture,
                mouseGesture,
                gestureParameter)
        {
            // This check runs after the base constructor, which receives the non-null wrapper
            // lambda and so never rejects it. Without this check, a null executeMethod would only
            // fail on the first execution.
            if (executeMethod == null)
                throw new ArgumentNullException("executeMethod", "Delegate Command Delegates Cannot Be Null");
            
            _CanExecuteMethod = canExecuteMethod;
        }
        
        public void Execute(T parameter)
        {
            base.Execute(parameter);
        }

        /// <summary>
        /// Calls the stored predicate directly, skipping the null-type checks and exception
        /// handling that the ICommand path applies.
        /// </summary>
        public bool CanExecute(T parameter)
        {
            return _CanExecuteMethod == null || _CanExecuteMethod(parameter);
        }
    }
}
