/*
 * None is declared last, so it equals 3 and the default is Low.
 */
namespace CyveZo.Fuse3.Theme;

public enum DirectionalityStates
{
    Low,
    Medium,
    High,
    None,
}
