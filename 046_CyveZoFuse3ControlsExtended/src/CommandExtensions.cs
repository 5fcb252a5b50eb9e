/*
 * Extension helpers that run an ICommand only when its CanExecute accepts the given parameter. A
 * null command is skipped rather than called.
 */
namespace CyveZo.Fuse3.Controls.Extended;

using System.Windows.Input;

public static class CommandExtensions
{
    public static void ExecuteIfCanExecute( this ICommand command, object? commandParameter = null )
    {
        // Extension methods can be called on a null receiver, so this check is reached instead of
        // a call on null.
        if ( command != null && command.CanExecute( commandParameter ) )
        {
            command.Execute( commandParameter );
        }
    }

    /// <summary>
    /// Same check as ExecuteIfCanExecute, but it reports whether Execute ran: false for a null
    /// command or when CanExecute refuses.
    /// </summary>
    public static bool ExecuteIfCanExecuteIsExecuted( this ICommand command, object? commandParameter = null )
    {
        var isExecuted = command != null && command.CanExecute( commandParameter );

        if ( isExecuted )
        {
            command.Execute( commandParameter );
        }

        return isExecuted;
    }
}
