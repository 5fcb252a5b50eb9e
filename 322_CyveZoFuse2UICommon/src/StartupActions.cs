namespace CyveZo.Fuse2.UICommon;

using System;
using System.Collections.Generic;
using System.Linq;

/// <summary>
/// Holds startup steps until their phase runs.
/// </summary>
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

        // Clearing drops every registered action, including Phase2 ones, so Phase2 actions must be
        // registered after Phase1 runs.
        _StartupActions.Clear();
    }

    public static void ExecutePhase2()
    {
        foreach (var a in _StartupActions.Where(x => x.Phase == StartupPhase.Phase2)) { a.Action(); }

        // Each phase runs once; actions registered later for a finished phase never run.
        _StartupActions.Clear();
    }

    record StartupAction(Action Action, StartupPhase Phase);
}
