namespace CyveZo.Fuse3.Shared.Common;

/// <summary>
/// Names of the start-up actions of <see cref="JALLERIXBackgroundService"/> that others wait for.
/// </summary>
public static class Tasks
{
    public const string LoadPreferences = nameof(LoadPreferences);
}
