namespace CyveZo.Fuse2.ContextClient;

public interface ISaveInvoker
{
    /// <summary>
    /// Takes save, exit and continue callbacks, and the exit options limit which of them the user
    /// may choose.
    /// </summary>
    Task HandleSaveOnExit(Func<Task> saveTask, Func<Task> exitAction, Func<Task> continueFittingAction, ExitOptions exitOptions);

    /// <summary>
    /// Uses the given save option to save the current patient data to the database or the instrument memory.
    /// </summary>
    /// <param name="saveOption">Flags to indicate whether the save should be performed to the database, the instrument memory or both.</param>
    /// <param name="exitAction">An optional action to be executed before or after the save is completed.</param>
    Task BeginSave(SaveOptions saveOption = SaveOptions.Database | SaveOptions.Instrument, Func<Task>? exitAction = null);
}
