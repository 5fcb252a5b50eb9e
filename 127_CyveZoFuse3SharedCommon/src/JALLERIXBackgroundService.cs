using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace CyveZo.Fuse3.Shared.Common;

/// <summary>
/// Runs the program's start-up work in the background, phase by phase: actions are registered by
/// name into a phase, phase 1 runs first and the later phases run in order after it. Anyone can
/// wait for a named action or for a phase, before or after it has run.
/// </summary>
public static class JALLERIXBackgroundService
{
    private static readonly object _Lock = new object();
    private static readonly Dictionary<string, TaskCompletionSource<bool>> _Tasks = new Dictionary<string, TaskCompletionSource<bool>>();
    private static readonly Dictionary<Phase, List<(string Name, Func<Task> Action)>> _Pending = new Dictionary<Phase, List<(string, Func<Task>)>>();
    private static readonly Dictionary<Phase, TaskCompletionSource<bool>> _Phases = new Dictionary<Phase, TaskCompletionSource<bool>>();
    private static readonly HashSet<Phase> _StartedPhases = new HashSet<Phase>();
    private static Action<string> _Log;

    static JALLERIXBackgroundService()
    {
        Initialize(null);
    }

    public static Task Phase1 => GetPhaseTask(Phase.Phase1);

    public static Task Phase2 => GetPhaseTask(Phase.Phase2);

    public static Task Phase3 => GetPhaseTask(Phase.Phase3);

    public static Task Phase4 => GetPhaseTask(Phase.Phase4);

    /// <summary>
    /// Starts afresh: no action registered, no phase run; messages go to the log given.
    /// </summary>
    public static void Initialize(Action<string> log)
    {
        lock (_Lock)
        {
            _Log = log;
            _Tasks.Clear();
            _Pending.Clear();
            _Phases.Clear();
            _StartedPhases.Clear();
            foreach (Phase phase in Enum.GetValues(typeof(Phase)))
            {
                _Pending[phase] = new List<(string, Func<Task>)>();
                _Phases[phase] = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
            }
        }
    }

    /// <summary>
    /// Queues the action into its phase; when that phase has already started, it runs at once.
    /// </summary>
    public static void RegisterAction(Func<Task> action, string name, Phase phase = Phase.Phase1)
    {
        bool runNow;
        lock (_Lock)
        {
            GetCompletionSource(name);
            runNow = _StartedPhases.Contains(phase);
            if (!runNow)
            {
                _Pending[phase].Add((name, action));
            }
        }

        if (runNow)
        {
            _ = Run(name, action);
        }
    }

    /// <summary>
    /// The task of the action registered under that name: it completes when the action has run,
    /// also when the action registers later than this call.
    /// </summary>
    public static Task GetTask(string name)
    {
        lock (_Lock)
        {
            return GetCompletionSource(name).Task;
        }
    }

    public static Task ExecutePhase1()
    {
        return ExecutePhase(Phase.Phase1);
    }

    /// <summary>
    /// Runs the phases still pending: phase 1 first when nothing has run it, then the later phases in order, each
    /// started once the one before it has started its actions, as an action may wait for a later phase's; a phase
    /// completes once its actions and the phases before it have.
    /// </summary>
    public static async Task ExecutePendingPhases()
    {
        _ = ExecutePhase1();
        await Phase1.ConfigureAwait(false);
        await Task.WhenAll(Enum.GetValues(typeof(Phase)).Cast<Phase>().Where(phase => phase != Phase.Phase1).Select(ExecutePhase).ToList()).ConfigureAwait(false);
    }

    private static async Task ExecutePhase(Phase phase)
    {
        List<(string Name, Func<Task> Action)> actions;
        lock (_Lock)
        {
            if (!_StartedPhases.Add(phase))
            {
                return;
            }

            actions = _Pending[phase].ToList();
            _Pending[phase].Clear();
        }

        _Log?.Invoke($"{nameof(JALLERIXBackgroundService)}: {phase} runs {actions.Count} actions");
        var before = phase == Phase.Phase1 ? Task.CompletedTask : GetPhaseTask(phase - 1);
        await Task.WhenAll(actions.Select(x => Run(x.Name, x.Action)).Append(before)).ConfigureAwait(false);
        GetPhaseCompletionSource(phase).TrySetResult(true);
    }

    private static async Task Run(string name, Func<Task> action)
    {
        var completion = GetTaskCompletionSource(name);
        try
        {
            var task = action?.Invoke();
            if (task != null)
            {
                await task.ConfigureAwait(false);
            }

            completion.TrySetResult(true);
        }
        catch (Exception ex)
        {
            _Log?.Invoke($"{nameof(JALLERIXBackgroundService)}: {name} failed: {ex}");
            completion.TrySetException(ex);
        }
    }

    private static Task GetPhaseTask(Phase phase)
    {
        return GetPhaseCompletionSource(phase).Task;
    }

    private static TaskCompletionSource<bool> GetPhaseCompletionSource(Phase phase)
    {
        lock (_Lock)
        {
            return _Phases[phase];
        }
    }

    private static TaskCompletionSource<bool> GetTaskCompletionSource(string name)
    {
        lock (_Lock)
        {
            return GetCompletionSource(name);
        }
    }

    private static TaskCompletionSource<bool> GetCompletionSource(string name)
    {
        if (!_Tasks.TryGetValue(name, out var completion))
        {
            completion = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
            _Tasks[name] = completion;
        }

        return completion;
    }
}
