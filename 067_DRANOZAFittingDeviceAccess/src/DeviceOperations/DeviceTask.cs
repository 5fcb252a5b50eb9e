using CyveZo.XPlatform.Common;

namespace DRANOZA.Fitting.DeviceAccess.DeviceOperations;

/// <summary>
/// Runs the device operations one after another, so that no two operations talk to the
/// communication device at the same time.
/// </summary>
internal static class DeviceTask
{
    private static readonly object _Lock = new object();
    private static IFittingSession? _FittingSession;

    /// <summary>
    /// The last operation queued; it is completed when the queue is empty.
    /// </summary>
    public static Task CurrentTask { get; private set; } = Task.CompletedTask;

    public static bool IsCancelRequested { get; set; }

    public static void Initialize(IFittingSession fittingSession)
    {
        _FittingSession = fittingSession;
        IsCancelRequested = false;
    }

    /// <summary>
    /// Queues the action after the operations already queued; the task faults when the action
    /// throws, and a faulted operation does not stop the ones after it.
    /// </summary>
    public static Task Run(Action action, string commandName, EarSide side = EarSide.Both)
    {
        lock (_Lock)
        {
            CurrentTask = CurrentTask.ContinueWith(_ => action(), CancellationToken.None,
                TaskContinuationOptions.None, TaskScheduler.Default);
            return CurrentTask;
        }
    }

    public static async Task CleanUp()
    {
        try
        {
            await CurrentTask.ConfigureAwait(false);
        }
        catch (Exception)
        {
            // The caller of the operation has seen its fault already.
        }

        _FittingSession = null;
    }
}
