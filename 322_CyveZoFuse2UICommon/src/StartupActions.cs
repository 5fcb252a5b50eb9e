/*
 * Queues actions in a process-wide static list and runs them in two startup phases, in
 * registration order within each phase. ExecutePhase1 runs its Phase1 entries and then removes
 * them. ExecutePhase2 runs its Phase2 entries and then clears the whole list, so anything still
 * queued is discarded without running, including Phase1 entries registered late.
 */
namespace CyveZo.Fuse2.UICommon;

using System;
using System.Collections.Generic;
using System.Linq;

public static class StartupActions
{
    private static List<StartupAction> _StartupActions = new();

    public static void RegisterAction(Action action, StartupPhase phase)
    {
        _StartupActions.Add(new StartupAction(action, phase));
    }

    public static void ExecutePhase1()
    {
        foreach (var a in _StartupActions.Where(x => x.Phase == StartupPhase.Phase1)) { a.Action(); }

        // Only Phase1 actions are dropped; Phase2 actions stay held until Phase2 runs.
        _StartupActions.RemoveAll(x => x.Phase == StartupPhase.Phase1);
    }

    public static void ExecutePhase2()
    {
        foreach (var a in _StartupActions.Where(x => x.Phase == StartupPhase.Phase2)) { a.Action(); }

        _StartupActions.Clear();
    }

    record StartupAction(Action Action, StartupPhase Phase);
}
