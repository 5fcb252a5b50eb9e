/*
 * Fifteen states valued 0 to 14; None is zero, so an unset value reads as None.
 */
namespace CyveZo.Fuse3.Theme;

public enum ProgressStates
{
    None,
    Waiting,
    Progress,
    Good,
    Error,
    Question,
    Warning,
    ErrorWarning,
    Information,
    Mail,
    Attention,
    Testing,
    Pair,
    JALLERIXBlue,
    JALLERIXBlueWarning,
}
