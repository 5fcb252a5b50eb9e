/*
 * Extension helpers that run an ICommand only when it is non-null and CanExecute returns true for
 * the given parameter; the second variant also reports whether Execute ran.
 */
using System.Windows.Input;

namespace CyveZo.Fuse3.Bindable
{
    public static class CommandExtensions
    {
        public static void ExecuteIfCanExecute(this ICommand command, object commandParameter = null)
        {
            // Short-circuit && means CanExecute is never called on a null command.
            if (command is not null &&
                command.CanExecute(commandParameter))
            {
                command.Execute(commandParameter);
            }
        }

        public static bool ExecuteIfCanExecuteIsExecuted(this ICommand command, object commandParameter = null)
        {
            bool canExecuteAndExecute =
                command is not null &&
                command.CanExecute(commandParameter);

            if (canExecuteAndExecute)
            {
                command.Execute(commandParameter);
            }

            return canExecuteAndExecute;
        }
    }
}
