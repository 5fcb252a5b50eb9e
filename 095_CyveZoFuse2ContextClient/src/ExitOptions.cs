namespace CyveZo.Fuse2.ContextClient;

/// <summary>
/// Define options to use when the application is about to exit.
/// </summary>
[Flags]
public enum ExitOptions
{
    /// <summary>
    /// None has no bits set, so it offers no exit choice at all.
    /// </summary>
    None = 0,
    ExitWithoutSaving = 1,
    SaveAndExit = 2,
    ContinueFitting = 4,
    /// <summary>
    /// All equals 7, combining the three single-bit choices.
    /// </summary>
    All = ExitWithoutSaving | SaveAndExit | ContinueFitting,
    /// <summary>
    /// Where exit is offered: the ribbon, the system top bar, the exit command.
    /// </summary>
    Ribbon = 8,
    SystemTop = 16,
    Exit = 32,
}
